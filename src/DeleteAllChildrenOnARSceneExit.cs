/*
 * Destroys this object's children when the AR scene is reset, but spares any child registered
 * through ExcludeChildObject. It subscribes in Awake and unsubscribes in OnDestroy.
 */
using PelteRel.Rex.EventMessaging;
using System.Collections.Generic;
using UnityEngine;

public class DeleteAllChildrenOnARSceneExit : MonoBehaviour
{
    List<Transform> excludeChildren = new List<Transform>();

    void Awake()
    {
        EventManager.StartListening(EventDefinitions.ARScreenEvents.ResetARScene.GetEventID(), OnArSceneReset);
    }

    void OnDestroy()
    {
        EventManager.StopListening(EventDefinitions.ARScreenEvents.ResetARScene.GetEventID(), OnArSceneReset);
    }

    public void ExcludeChildObject(GameObject childObject)
    {
        excludeChildren.Add(childObject.transform);
    }

    private void OnArSceneReset()
    {
        // Destroy takes effect at the end of the frame, so childCount and the child indices stay
        // stable while this loop runs.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (!excludeChildren.Contains(transform.GetChild(i)))
            {
                Destroy(transform.GetChild(i).gameObject);
            }

        }
    }
}
