using GoogleARCore;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine;
using UnityEngine.XR.iOS;

/// <summary>
/// Placed in the AR scene: raises TrackingStateChanged with a bool (true = tracking) whenever the
/// AR session starts or stops tracking, and once with the first state after all scenes are loaded.
/// </summary>
public class TrackingStateListener : MonoBehaviour
{
    private bool stateSent;
    private bool lastTracking;
    private bool arKitTracking;

    private void Awake()
    {
        UnityARSessionNativeInterface.ARSessionTrackingChangedEvent += OnARKitTrackingChanged;
    }

    private void OnDestroy()
    {
        UnityARSessionNativeInterface.ARSessionTrackingChangedEvent -= OnARKitTrackingChanged;
    }

    private void OnARKitTrackingChanged(UnityARCamera camera)
    {
        arKitTracking = camera.trackingState == ARTrackingState.ARTrackingStateNormal;
    }

    void Update()
    {
        // Listeners in other scenes subscribe when all scenes are loaded, so nothing is sent before.
        if (!SceneLoader.Instance.AllScenesLoaded) return;

        bool hasTracking = ARChecker.ARMode == RexARSupportMode.ARKitSupported
            ? arKitTracking
            : Session.Status == SessionStatus.Tracking;

        if (stateSent && hasTracking == lastTracking) return;

        stateSent = true;
        lastTracking = hasTracking;
        EventManager.TriggerEvent(ARScreenEvents.TrackingStateChanged.GetEventID(), hasTracking);
    }
}
