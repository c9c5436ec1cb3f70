/*
 * Hides this object as soon as it wakes and activates it once the all-scenes-loaded app event is
 * raised; enable and disable transitions are written to the log.
 */
using UnityEngine;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Utils;

public class ARViewer : InstancedMonoBehaviour<ARViewer>
{
    void Awake()
    {
        InitializeInstance();
        gameObject.SetActive(false);
        EventManager.StartListening(EventDefinitions.AppStatus.AllScenesLoaded.GetEventID(), () =>
        {
            gameObject.SetActive(true);
        });
    }

    void OnEnable()
    {
        Debug.Log("ARViewer Enable");
    }

    void OnDisable()
    {
        Debug.Log("ARViewer Disable");
    }
}
