/*
 * Runs work on Unity's main thread. Callers add actions to a staging list under one lock, and each
 * frame Update moves them to a second list and invokes them. Every queued action starts a
 * coroutine, and EnqueueAction wraps a plain action in a one-step coroutine.
 */
using PelteRel.Rex.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class ExecuteOnMainThread : InstancedMonoBehaviour<ExecuteOnMainThread>
{
    private List<System.Action> actionListTemp = new List<System.Action>();
    private List<System.Action> actionList = new List<System.Action>();

    private object listLock = new object();
    private object listLockTmp = new object();

    void Awake()
    {
        InitializeInstance();
        DontDestroyOnLoad(gameObject); // allow usage during loading screens, etc
    }

    void Update()
    {
        if (Monitor.TryEnter(listLock))
        {
            lock (listLockTmp)
            {
                actionList.AddRange(actionListTemp);
                actionListTemp.Clear();
            }

            // The staging lock is already released here, so an action that enqueues more work adds
            // to the staging list, and that work runs next frame.
            foreach (System.Action action in actionList)
            {
                action.Invoke();
            }

            actionList.Clear();

            Monitor.Exit(listLock);
        }
    }

    void Enqueue(IEnumerator enumerator)
    {
        Monitor.Enter(listLockTmp);
        actionListTemp.Add(() => { StartCoroutine(enumerator); });
        Monitor.Exit(listLockTmp);
    }

    public static void EnqueueEnumerator(IEnumerator enumerator)
    {
        Instance.Enqueue(enumerator);
    }

    public static void EnqueueAction(System.Action action)
    {
        EnqueueEnumerator(ExecuteAction(action));
    }


    static IEnumerator ExecuteAction(System.Action action)
    {
        // StartCoroutine runs up to the first yield at once, so the action executes inside that
        // frame's Update.
        action();
        yield return null;
    }
}
