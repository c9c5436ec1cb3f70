/*
 * Polls the device orientation every frame and publishes each accepted change as an int event. The
 * latest accepted orientation is kept in a static property that other code can read, and Awake
 * subscribes a listener that logs every change.
 */
using PelteRel.Rex.EventMessaging;
using System.Collections.Generic;
using UnityEngine;

public class DeviceOrientationListener : MonoBehaviour
{
    public static DeviceOrientation CurrentDeviceOrientation { get; private set; } = DeviceOrientation.Portrait;

    [SerializeField] private List<DeviceOrientation> validOrientations = new List<DeviceOrientation>() { 
        DeviceOrientation.Portrait, DeviceOrientation.LandscapeLeft, DeviceOrientation.LandscapeRight
    };

    private void Awake()
    {
        EventManager.StartListeningInt(EventDefinitions.AppStatus.DeviceOrientationChanged.GetEventID(), (orientation) =>
        {
            Debug.Log("Device Orientation changed to " + (DeviceOrientation)orientation);
        });
    }

    void Update()
    {
        DeviceOrientation deviceOrientation = Input.deviceOrientation;
        // Orientations outside validOrientations, such as face up, are ignored, so the property
        // keeps the last valid value. A device that starts in Portrait raises no event, because
        // Portrait is already the initial value.
        if (deviceOrientation == CurrentDeviceOrientation) return;
        if (validOrientations.Contains(deviceOrientation))
        {
            CurrentDeviceOrientation = deviceOrientation;
            EventManager.TriggerEventInt(EventDefinitions.AppStatus.DeviceOrientationChanged.GetEventID(), (int)CurrentDeviceOrientation);
        }
    }
}
