/*
 * Shows a watched CanvasController's visibility in two images by swapping two colors. When the
 * canvas is enabled, the background image gets foregroundColor and the overlay gets
 * backgroundColor; when disabled, the reverse. Only direct SetCanvasEnabled calls on that
 * controller raise the event, so a parent's cascade does not change the colors.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIImageColorSwitcher : MonoBehaviour
    {
        #region Fields And Properties
        
        [SerializeField] 
        private CanvasController canvasToListenAt = null;

        [SerializeField] 
        private Image backgroundImage = null;
        
        [SerializeField] 
        private Image overlayImage = null;
        
        [SerializeField] 
        private Color backgroundColor;
        
        [SerializeField] 
        private Color foregroundColor;
        #endregion
        

        #region Unity Callbacks
        
        private void Awake()
        {
            // The current state is applied before subscribing, so the colors are right before the
            // first change. IsCanvasEnabled fetches the Canvas itself, so it works even if that
            // controller's Awake has not run yet.
            OnCanvasEnabled(canvasToListenAt.IsCanvasEnabled);
            canvasToListenAt.OnCanvasEnabled += OnCanvasEnabled;
        }

        private void OnDestroy()
        {
            // Removes the handler so the watched controller no longer calls back into this
            // component once it is destroyed.
            canvasToListenAt.OnCanvasEnabled -= OnCanvasEnabled;
        }
        #endregion


        #region Callbacks
        private void OnCanvasEnabled(bool isEnabled)
        {
            if (isEnabled)
            {
                backgroundImage.color = foregroundColor;
                overlayImage.color = backgroundColor;
            }
            else
            {
                backgroundImage.color = backgroundColor;
                overlayImage.color = foregroundColor;
            }
        }
        #endregion
    }
