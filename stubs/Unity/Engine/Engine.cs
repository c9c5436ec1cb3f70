// Stand-in for Unity's player loop: the frame loop for the host and tests, life-cycle messages, coroutines, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone => done;
        /// <summary>
        /// Progress here is only ever 0 or 1 and jumps when done is set, while Unity's operations
        /// also report values in between as they load.
        /// </summary>
        public virtual float progress => done ? 1f : 0f;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int waitFrame, endOfFrame;
        internal float resumeTime;
        internal bool finished;
    }

    public static class Engine
    {
        // Raised at the start of each frame, before Start and Update (the touch stand-in feeds its fingers here).
        public static event Action FrameStarted;

        // Raised first thing in Reset, so stand-ins can drop static state (event subscribers) of the old run.
        public static event Action Resetting;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> ticking = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static int deferDepth;
        private static bool inFrame, inEndOfFrame;

        #region Frame loop

        public static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("Engine.Frame called from inside a frame");
            inFrame = true;
            try
            {
                Time.BeginFrame();
                Input.BeginFrame();
                try
                {
                    FrameStarted?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                SceneManager.ProcessPending();
                RunStarts();
                RunMessage(m => m.Update);
                RunCoroutines(false);
                RunMessage(m => m.LateUpdate);
                ProcessDestroys();
                inEndOfFrame = true;
                RunCoroutines(true);
                inEndOfFrame = false;
                ProcessDestroys();
            }
            finally
            {
                inFrame = false;
                inEndOfFrame = false;
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        // Runs frames (a few ms apart, so background requests can finish) until the condition holds or
        // timeoutSeconds of real time have passed; returns whether the condition holds.
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > timeoutSeconds) return false;
                Frame();
                Thread.Sleep(3);
            }
            return true;
        }

        // Runs frames until Time.time has advanced by the given seconds.
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            do
            {
                Frame();
                if (Time.captureDeltaTime <= 0f) Thread.Sleep(5);
            } while (Time.time < end);
        }

        // Sends OnApplicationPause(paused) to the components of active objects, as when the app goes to or
        // comes back from the background.
        public static void SendApplicationPause(bool paused)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.IsLive) continue;
                foreach (Component c in go.components.ToArray())
                {
                    MethodInfo m = Messages.For(c.GetType()).OnApplicationPause;
                    if (m != null && c.awoken && !c.destroyed) Call(c, m, new object[] { paused });
                }
            }
        }

        // Ends the run as a quitting player does (OnDisable, OnDestroy, PlayerPrefs written) and clears every
        // object, scene, input, screen, platform, clock and layer table, so the next test starts fresh.
        public static void Reset()
        {
            try
            {
                Resetting?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // Unlike a quitting Unity player, this sends no OnApplicationQuit before the OnDisable
            // and OnDestroy passes.
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
            {
                GameObject[] all = objects.ToArray();
                foreach (GameObject go in all) DisableAll(go);
                foreach (GameObject go in all) DestroyCallbacks(go);
                foreach (GameObject go in all) MarkDestroyed(go);
                objects.RemoveAll(o => o.destroyed);
            }
            PlayerPrefs.Flush();
            objects.Clear();
            ticking.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            deferDepth = 0;
            SceneManager.ResetAll();
            PlayerPrefs.ResetCache();
            Application.ResetAll();
            Input.ResetAll();
            Screen.ResetAll();
            Time.ResetAll();
            LayerMask.ResetAll();
            Handheld.ResetAll();
            Debug.unityLogger.logEnabled = true;
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (Component c in ticking.ToArray())
                {
                    if (c.started || !c.awoken || c.destroyed || !(c is Behaviour b) || !b.enabledState) continue;
                    c.started = true;
                    any = true;
                    MethodInfo start = Messages.For(c.GetType()).Start;
                    if (start == null) continue;
                    object result = Call(c, start, null);
                    if (result is IEnumerator routine && c is MonoBehaviour mb && Object.Alive(mb)) StartCoroutine(mb, routine);
                }
                if (!any) break;
            }
        }

        private static void RunMessage(Func<Messages, MethodInfo> pick)
        {
            foreach (Component c in ticking.ToArray())
            {
                if (!c.started || c.destroyed || !(c is Behaviour b) || !b.enabledState) continue;
                MethodInfo m = pick(Messages.For(c.GetType()));
                if (m != null) Call(c, m, null);
            }
        }

        #endregion

        #region Life cycle

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void RegisterComponent(Component c)
        {
            if (Messages.For(c.GetType()).Ticks) ticking.Add(c);
        }

        internal static void ReconcileTree(GameObject root)
        {
            if (deferDepth > 0) return;
            var list = new List<GameObject>();
            Collect(root.transform, list);
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components.ToArray()) ReconcileComponent(c);
            }
        }

        private static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.m_GameObject);
            foreach (Transform child in t.m_Children) Collect(child, list);
        }

        // Brings one component in line with its object's state: Awake once the object is active (outside a
        // prefab), OnEnable/OnDisable as it becomes active and enabled or stops being so, coroutines stopped
        // when the object goes inactive.
        internal static void ReconcileComponent(Component c)
        {
            if (deferDepth > 0 || c.destroyed || c.m_GameObject == null) return;
            GameObject go = c.m_GameObject;
            Messages messages = Messages.For(c.GetType());
            if (!c.awoken && go.IsLive)
            {
                c.awoken = true;
                if (messages.Awake != null) Call(c, messages.Awake, null);
                if (c.destroyed) return;
            }
            bool live = go.IsLive;
            if (c is Behaviour b)
            {
                bool wanted = live && b.enabled && c.awoken;
                if (wanted && !b.enabledState)
                {
                    b.enabledState = true;
                    if (messages.OnEnable != null) Call(c, messages.OnEnable, null);
                }
                else if (!wanted && b.enabledState)
                {
                    b.enabledState = false;
                    if (messages.OnDisable != null) Call(c, messages.OnDisable, null);
                }
            }
            if (!live && c is MonoBehaviour mb) StopCoroutines(mb, null);
        }

        internal static object Call(Component c, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        private sealed class Messages
        {
            private static readonly Dictionary<Type, Messages> Cache = new Dictionary<Type, Messages>();
            /// <summary>
            /// Only these messages are ever looked up and sent by this loop, so FixedUpdate,
            /// OnApplicationFocus, OnApplicationQuit and other Unity messages are never called,
            /// unlike in Unity.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause;
            public bool Ticks => Start != null || Update != null || LateUpdate != null;

            public static Messages For(Type type)
            {
                lock (Cache)
                {
                    if (Cache.TryGetValue(type, out var m)) return m;
                    m = new Messages
                    {
                        Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
                        Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"), OnDisable = Find(type, "OnDisable"),
                        OnDestroy = Find(type, "OnDestroy"), OnApplicationPause = Find(type, "OnApplicationPause", typeof(bool))
                    };
                    return Cache[type] = m;
                }
            }

            private static MethodInfo Find(Type type, string name, params Type[] parameters)
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                    if (m != null) return m;
                }
                return null;
            }
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!owner.m_GameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) => co.finished = true;

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == owner && (routine == null || co.routine == routine)) co.finished = true;
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.finished)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.finished = true;
                    return;
                }
                if (co.finished) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.finished = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitFor = current;
                co.waitFrame = Time.frameCount;
                if (current is WaitForSeconds wait) co.resumeTime = Time.time + wait.seconds;
                if (current is WaitForEndOfFrame) co.endOfFrame = inFrame && !inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                return;
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.waitFor)
            {
                case WaitForEndOfFrame _:
                    return false;
                case WaitForSeconds _:
                    return Time.frameCount > co.waitFrame && Time.time >= co.resumeTime;
                case AsyncOperation op:
                    try
                    {
                        return op.isDone;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        return true;
                    }
                case Coroutine other:
                    return other.finished;
                default:
                    return Time.frameCount > co.waitFrame;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished) continue;
                if (!Object.Alive(co.owner) || !co.owner.m_GameObject.IsLive)
                {
                    co.finished = true;
                    continue;
                }
                bool ready = endOfFrame ? co.waitFor is WaitForEndOfFrame && co.endOfFrame <= Time.frameCount : Ready(co);
                if (ready) Step(co);
            }
            coroutines.RemoveAll(co => co.finished);
        }

        #endregion

        #region Destroy

        internal static void QueueDestroy(Object o, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(o, delay > 0f ? Time.time + delay : float.NegativeInfinity));
        }

        private static void ProcessDestroys()
        {
            for (int pass = 0; pass < 10 && pendingDestroy.Count > 0; pass++)
            {
                var due = new List<Object>();
                for (int i = pendingDestroy.Count - 1; i >= 0; i--)
                {
                    if (pendingDestroy[i].Value <= Time.time)
                    {
                        due.Insert(0, pendingDestroy[i].Key);
                        pendingDestroy.RemoveAt(i);
                    }
                }
                if (due.Count == 0) break;
                foreach (Object o in due) DestroyNow(o);
            }
            objects.RemoveAll(o => o.destroyed);
            ticking.RemoveAll(c => c.destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                DisableAll(go);
                DestroyCallbacks(go);
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (o is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead");
                    return;
                }
                Messages messages = Messages.For(c.GetType());
                if (c is Behaviour b && b.enabledState)
                {
                    b.enabledState = false;
                    if (messages.OnDisable != null) Call(c, messages.OnDisable, null);
                }
                if (c.awoken && messages.OnDestroy != null) Call(c, messages.OnDestroy, null);
                c.destroyed = true;
                c.m_GameObject?.components.Remove(c);
                if (c is MonoBehaviour mb) StopCoroutines(mb, null);
            }
            else
            {
                o.destroyed = true;
            }
        }

        private static void DisableAll(GameObject root)
        {
            var list = new List<GameObject>();
            Collect(root.transform, list);
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Behaviour b && b.enabledState && !c.destroyed)
                    {
                        b.enabledState = false;
                        MethodInfo m = Messages.For(c.GetType()).OnDisable;
                        if (m != null) Call(c, m, null);
                    }
                }
            }
        }

        private static void DestroyCallbacks(GameObject root)
        {
            var list = new List<GameObject>();
            Collect(root.transform, list);
            foreach (GameObject go in list)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.awoken || c.destroyed) continue;
                    c.awoken = false;
                    MethodInfo m = Messages.For(c.GetType()).OnDestroy;
                    if (m != null) Call(c, m, null);
                }
            }
        }

        private static void MarkDestroyed(GameObject root)
        {
            var list = new List<GameObject>();
            Collect(root.transform, list);
            foreach (GameObject go in list)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) StopCoroutines(mb, null);
                }
            }
        }

        #endregion

        #region Find and Instantiate

        internal static IEnumerable<Object> FindAll(Type type, bool firstOnly)
        {
            bool wantObject = type.IsAssignableFrom(typeof(GameObject));
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject go = objects[i];
                if (go.destroyed || !go.activeInHierarchy || go.InPrefab) continue;
                if (wantObject)
                {
                    yield return go;
                    if (firstOnly) yield break;
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                    yield return c;
                    if (firstOnly) yield break;
                }
            }
        }

        internal static IEnumerable<GameObject> Roots(SceneData scene)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.m_Parent == null && !go.isPrefab && go.sceneData == scene) yield return go;
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy;
                try
                {
                    copy = (Object)Activator.CreateInstance(original.GetType(), true);
                }
                catch (MissingMethodException)
                {
                    copy = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(original.GetType());
                }
                Cloner.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            deferDepth++;
            try
            {
                clone = CloneTree(source, null, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component) Cloner.CopyFields(pair.Key, pair.Value, map);
                }
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform, s = source.transform;
                if (parent != null)
                {
                    t.Attach(parent);
                    if (worldPositionStays)
                    {
                        t.rotation = s.rotation;
                        t.position = s.position;
                    }
                }
                else if (s.m_Parent != null)
                {
                    t.localRotation = s.rotation;
                    t.localScale = s.lossyScale;
                    t.localPosition = s.position;
                }
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
            }
            finally
            {
                deferDepth--;
            }
            ReconcileTree(clone);
            return original is Component component ? map[component] : clone;
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.m_Active = source.m_Active;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) go.transform.Attach(parent);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.components.Add(copy);
                RegisterComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children) CloneTree(child.m_GameObject, go.transform, map);
            return go;
        }

        #endregion
    }
}
