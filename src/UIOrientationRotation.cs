/*
 * Turns the RectTransform around z to keep the UI upright against the device orientation.
 * Landscape left uses -90, landscape right uses 90, and every other orientation uses 0. Awake sets
 * the target from the current orientation, and the DeviceOrientationChanged event sets it
 * afterwards. Update eases toward that target each frame.
 */
using UnityEngine;

using PelteRel.Rex;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;


[RequireComponent(typeof(RectTransform))]
public class UIOrientationRotation : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// The running state of SmoothDampAngle. It is reset on each change so the speed of the
        /// last turn does not carry into the new one.
        /// </summary>
        private float velocity;
        
        /// <summary>
        /// The approximate time in seconds that SmoothDampAngle takes to reach the target.
        /// </summary>
        private const float smoothTime = 0.15f;
        private const float rotationPortrait = 0.0f;
        private const float rotationLandscapeLeft = -90.0f;
        private const float rotationLandscapeRight = 90.0f;
        #endregion

        
        #region Fields And Properties

        private float rotationToApply;
        #endregion

        
        #region Unity Callbacks

        private void Awake()
        {
            rotationToApply = rotationPortrait;
            EventManager.StartListeningInt(AppStatus.DeviceOrientationChanged.GetEventID(), OnOrientationChanged);
            OnOrientationChanged((int)DeviceOrientationListener.CurrentDeviceOrientation);
        }

        private void OnDestroy()
        {
            EventManager.StopListeningInt(AppStatus.DeviceOrientationChanged.GetEventID(), OnOrientationChanged);
        }
        
        
        private void OnOrientationChanged(int orientationValue)
        {
            velocity = 0.0f;
            
            // The event sends an int, which is cast back to the DeviceOrientation enum.
            DeviceOrientation orientation = (DeviceOrientation) orientationValue;
            if (orientation == DeviceOrientation.LandscapeLeft)
            {
                rotationToApply = rotationLandscapeLeft;
            }
            else if (orientation == DeviceOrientation.LandscapeRight)
            {
                rotationToApply = rotationLandscapeRight;
            }
            else
            {
                rotationToApply = rotationPortrait;
            }
        }
        
        
        private void Update()
        {
            // eulerAngles reports -90 as 270. SmoothDampAngle treats those as the same angle, so
            // the rotation settles instead of spinning a full turn.
            float angle = Mathf.SmoothDampAngle(transform.eulerAngles.z, rotationToApply, ref velocity, smoothTime);
            transform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);
        }
        #endregion
    }
