/*
 * Destroys its own game object once the AllScenesLoaded event fires, and unsubscribes in OnDestroy
 * so the event no longer holds the handler.
 */
using PelteRel.Rex.EventMessaging;
using UnityEngine;

public class DestroyOnAllScenesLoaded : MonoBehaviour
{
    private void Awake()
    {
        EventManager.StartListening(EventDefinitions.AppStatus.AllScenesLoaded.GetEventID(), ExistenceIsPain);
    }

    void ExistenceIsPain()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        EventManager.StopListening(EventDefinitions.AppStatus.AllScenesLoaded.GetEventID(), ExistenceIsPain);
    }
}
