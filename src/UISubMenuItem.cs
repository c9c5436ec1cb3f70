/*
 * One page of the sidebar's sub menus. It shows or hides its canvas, and refreshes its localized
 * text each time it is shown. The components are fetched in Awake, so SetEnabled works only after
 * this object has been active once.
 */
using UnityEngine;
using PelteRel.Rex.Localization;


[RequireComponent(typeof(CanvasController))]
[RequireComponent(typeof(LocalizationText))]
public class UISubMenuItem : MonoBehaviour
    {
        #region Fields And Properties
        
        private CanvasController canvasController;
        private LocalizationText localization;
        #endregion

        
        #region Unity Callbacks

        private void Awake()
        {
            canvasController = GetComponent<CanvasController>();
            localization = GetComponent<LocalizationText>();
        }
        #endregion
        

        #region Public Functions
        
        public void SetEnabled(bool isEnabled)
        {
            canvasController.SetCanvasEnabled(isEnabled);
            
            // The text is refreshed only when the page is shown, so a language change made while
            // it is hidden takes effect the next time it opens.
            if (isEnabled)
            {
                localization.UpdateLocalizationText();
            }
        }
        #endregion
    }
