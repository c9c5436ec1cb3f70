/*
 * Turns UI button and slider callbacks into event-manager events, and opens the AR screen. The
 * main canvas stays hidden until all scenes are loaded. Then it is shown, and QR scanning is
 * switched on unless the app was started through a deeplink. Every event ID is worked out once in
 * static fields and reused by the handlers.
 */
using UnityEngine;

using PelteRel.Rex;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Utils;


public class UIHandler : InstancedMonoBehaviour<UIHandler>
    {
        #region Constants

        /// <summary>
        /// Worked out once when the class is first used, so no click has to call GetEventID again.
        /// </summary>
        private static readonly string qrScanningSetActiveEventID = QRScanningEvents.QRScanningSetActive.GetEventID();
        private static readonly string arScreenResetARSceneEventID = ARScreenEvents.ResetARScene.GetEventID();

        private static readonly string arScreenCapturePhotoEventID = ARScreenEvents.CapturePhoto.GetEventID();
        private static readonly string arScreenButtonPlaceEventID = ARScreenEvents.ButtonPlace.GetEventID();
        private static readonly string arScreenButtonResetPlacementEventID = ARScreenEvents.ButtonResetPlacement.GetEventID();
        private static readonly string arScreenButtonScaleModeEventID = ARScreenEvents.ButtonToggleScaleMode.GetEventID();
        private static readonly string arScreenSliderTransparencyChangedEventID = ARScreenEvents.SliderTransparencyChanged.GetEventID();

        #endregion
        
        
        #region Fields And Properties

        [SerializeField] 
        private CanvasController mainCanvasController = null;
        #endregion

        
        #region Unity Callbacks

        private void Awake()
        {
            InitializeInstance();
            mainCanvasController.SetCanvasEnabled(false);
            // The listener covers scenes that finish loading later, and the check below covers
            // scenes that are already loaded when Awake runs.
            EventManager.StartListening(AppStatus.AllScenesLoaded.GetEventID(), () => InitializeAndGoToARScreen());

            if (SceneLoader.Instance.AllScenesLoaded)
            {
                InitializeAndGoToARScreen();
            }
        }

        private void InitializeAndGoToARScreen()
        {
            Debug.Log("Initializing AR Screen (from deeplink: " + UnityDeeplinkListener.Instance.StartedViaDeeplink + ")");

            mainCanvasController.SetCanvasEnabled(true);
            // A deeplink start passes false and leaves scanning off; a normal start passes true.
            EventManager.TriggerEvent(qrScanningSetActiveEventID, !UnityDeeplinkListener.Instance.StartedViaDeeplink);
        }
        #endregion


        #region Public Functions

        public void OnListEntryClick()
        {
            // ResetARScene is raised before the scanning switch in both list and scan handlers.
            // They differ only in the flag: a list entry turns scanning off, the scan button turns
            // it on.
            EventManager.TriggerEvent(arScreenResetARSceneEventID);
            EventManager.TriggerEvent(qrScanningSetActiveEventID, false);
        }
        
        public void OnScanQRClick()
        {
            EventManager.TriggerEvent(arScreenResetARSceneEventID);
            EventManager.TriggerEvent(qrScanningSetActiveEventID, true);
        }

        public void OnResetPlacementClicked()
        {
            EventManager.TriggerEvent(arScreenButtonResetPlacementEventID);
        }
        
        public void OnButtonPhotoClick()
        {
            EventManager.TriggerEvent(arScreenCapturePhotoEventID);
        }
    
        public void OnButtonPlaceClick()
        {
            EventManager.TriggerEvent(arScreenButtonPlaceEventID);
        }

        public void OnButtonToggleScaleModeClick()
        {
            EventManager.TriggerEvent(arScreenButtonScaleModeEventID);
        }

        public void OnSliderTransparencyChanged(float value)
        {
			// Passes the slider value on unchanged as the event argument.
			EventManager.TriggerEvent(arScreenSliderTransparencyChangedEventID, value);
        }
        #endregion
    }
