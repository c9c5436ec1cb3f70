/*
 * Shows or hides this object in response to SetResetPlacementButtonEnabled, and starts hidden. The
 * listener is added before the object is deactivated, and deactivating does not call OnDestroy, so
 * the object still receives the event while inactive and can turn itself back on.
 */
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine;


public class UIReplaceButtonEnabler : MonoBehaviour
    {
        #region Unity Callbacks

        private void Awake()
        {
            EventManager.StartListening(ARScreenEvents.SetResetPlacementButtonEnabled.GetEventID(), OnButtonEnable);
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            EventManager.StopListening(ARScreenEvents.SetResetPlacementButtonEnabled.GetEventID(), OnButtonEnable);
        }
        #endregion


        #region Callbacks

        private void OnButtonEnable(bool setActive)
        {
            // Both true and false go straight through as the active state.
            gameObject.SetActive(setActive);
        }
        #endregion
    }
