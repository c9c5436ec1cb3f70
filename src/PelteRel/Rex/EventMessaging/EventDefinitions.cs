/*
 * Declares the event identifiers used with EventManager, grouped by app area; each enum value is
 * turned into an event ID through GetEventID.
 */
using PelteRel.Rex;
using UnityEngine;

namespace PelteRel.Rex.EventMessaging
{
    public class EventDefinitions
    {
        [EventDefinition]
        public enum ARScreenEvents
        {
            ResetARScene,
            /// <summary>
            /// Raised without a payload to request a photo, and with a bool around the capture
            /// itself.
            /// </summary>
            CapturePhoto,
            ButtonPlace,
            ButtonResetPlacement,
            ButtonToggleScaleMode,
            SetResetPlacementButtonEnabled,
            NoPlaneFoundPromptEnabled,
            NoPlaneFoundPromptButtonPressed,
            SliderTransparencyChanged,
            OnSelectObjectContainer,
            OnViewableFilesLoaded,
            /// <summary>
            /// Listeners receive a bool that turns plane rendering on or off.
            /// </summary>
            TrackingStateChanged,
            SnappingPlacementActive,
            SetSaveTransformToCloudEnabled
        }

        [EventDefinition]
        public enum LoginEvents
        {
            ButtonLogin,
            ButtonFacebookLogin,
            ButtonLogout,
            LoginInProgress,
            /// <summary>
            /// Listened to with the int overload, which carries the login state as an int.
            /// </summary>
            LoginStateChanged
        }
        
        [EventDefinition]
        public enum QRScanningEvents
        {
            QRScanningSetActive,
            QRScanSuccess,
        }
        
        [EventDefinition]
        public enum AppStatus
        {
            AllScenesLoaded,
            DeviceOrientationChanged,
            SidebarMenuIsEnabled,
            OnDeeplink,
            FirstUserOverlayActive
        }
    }   
}
