/*
 * Fades the attached Image out each time a CapturePhoto event arrives. It starts at full alpha and
 * reaches zero after fadeoutTime seconds, then the image is hidden. A second event during a fade
 * stops the running fade and starts again at full opacity. The listener is added in Awake and
 * removed in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;


[RequireComponent(typeof(Image))]
public class CapturePhotoFlash : MonoBehaviour
    {
        #region Fields And Properties
        
        private Image flashImage;
        
        private Coroutine coroutine;
        
        [SerializeField] 
        private float fadeoutTime = 1.0f;
        #endregion
        
        
        #region Unity Callbacks

        private void Awake()
        {
            flashImage = GetComponent<Image>();
            // The image stays hidden until the first flash.
            flashImage.enabled = false;
            
            EventManager.StartListening(ARScreenEvents.CapturePhoto.GetEventID(), Flash);
        }

        private void OnDestroy()
        {
            EventManager.StopListening(ARScreenEvents.CapturePhoto.GetEventID(), Flash);
        }
        #endregion
        
        
        #region Public Functions
        
        public void Flash()
        {
            // Stopping the old routine keeps two fades from writing alpha at the same time.
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = StartCoroutine(ScreenshotFlashRoutine());
        }
        #endregion
        
        #region Private Functions

        private IEnumerator ScreenshotFlashRoutine()
        {
            flashImage.enabled = true;
            
            float timePassed = 0.0f;

            Color color = flashImage.color;
            color.a = 1.0f;
            flashImage.color = color;
            
            // If fadeoutTime is zero or less, the loop is skipped and the image is hidden in the
            // same frame.
            while (timePassed < fadeoutTime)
            {
                // Yields before the first step, so full alpha shows for at least one frame.
                yield return null;

                timePassed += Time.deltaTime;
                // With fadeoutTime 1.0 and 0.25 s passed, alpha is 0.75. On the last frame
                // timePassed can go past fadeoutTime and make alpha negative.
                color.a = 1.0f - timePassed / fadeoutTime;
                flashImage.color = color;
            }
            // Sets exactly zero to clear any negative overshoot from the last loop step.
            color.a = 0.0f;
            flashImage.color = color;
            
            flashImage.enabled = false;
        }
        #endregion
    }
