/*
 * Shows or hides this object's mesh renderer whenever the tracking-state event fires with a bool.
 */
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(MeshRenderer))]
public class TogglePlanesOnTrackingStateChange : MonoBehaviour
{
    private MeshRenderer planeRenderer;
    private UnityAction<bool> onTrackingStateChanged;

    private void Awake()
    {
        planeRenderer = GetComponent<MeshRenderer>();

        EventManager.StartListening(ARScreenEvents.TrackingStateChanged.GetEventID(),
            onTrackingStateChanged = planeRenderingEnabled =>
            {
                planeRenderer.enabled = planeRenderingEnabled;
            }
        );
    }

    private void OnDestroy()
    {
        EventManager.StopListening(ARScreenEvents.TrackingStateChanged.GetEventID(), onTrackingStateChanged);
    }
}
