/*
 * Shows and hides a Canvas component while leaving the GameObject active, and passes the change
 * down to every CanvasController beneath it. Disabling turns each of those canvases off. Enabling
 * returns each one to its own saved state, so a child that was hidden before stays hidden. Only a
 * direct SetCanvasEnabled call raises OnCanvasEnabled; a parent's cascade changes the canvas
 * without raising it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(GraphicRaycaster))]
[DisallowMultipleComponent]
public class CanvasController : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Starts with an empty handler, so the call at the end of SetCanvasEnabled needs no null
    /// check.
    /// </summary>
    public event OnCanvasEnabledDelegate OnCanvasEnabled = isEnabled => { };
    
    #endregion
    
    #region Fields And Properties

    /// <summary>
    /// The visibility a parent's restore brings this canvas back to. It is set by this controller's
    /// own SetCanvasEnabled, or taken from the Canvas the first time a parent's cascade reaches
    /// this controller.
    /// </summary>
    private bool savedState;
    
    private List<CanvasController> childCanvasControllers;

    private Canvas canvas;
    
    public bool IsCanvasEnabled
    {
        get
        {
            if (canvas == null)
            {
                canvas = GetComponent<Canvas>();
            }

            return canvas.enabled;
        }
    }
    #endregion

    
    #region Functionality
    
    public void SetCanvasEnabled(bool isEnabled)
    {
        if (canvas == null)
        {
            canvas = GetComponent<Canvas>();
        }
        
        if (childCanvasControllers == null)
        {
            // GetComponentsInChildren also returns this controller, and it skips objects that are
            // inactive at this moment. The list is built once, so controllers added later are
            // never part of the cascade.
            childCanvasControllers = new List<CanvasController>(GetComponentsInChildren<CanvasController>());
        }
        
        canvas.enabled = isEnabled;
        savedState = isEnabled;

        // The list holds this controller too, so the cascade sets this canvas once more, to the
        // same isEnabled value.
        if (isEnabled)
        {
            RestoreAllCanvases();
        }
        else
        {
            DisableAllCanvases();
        }
        
        OnCanvasEnabled(isEnabled);
    }

    public void ToogleCanvasEnabled()
    {
        SetCanvasEnabled(!IsCanvasEnabled);
    }
    #endregion

    
    #region Private Functions

    private void RestoreStateInternal()
    {
        if (canvas == null)
        {
            canvas = GetComponent<Canvas>();
            // Taken only on first access. A child that was never set directly returns to the
            // visibility it had before the first cascade reached it.
            savedState = canvas.enabled;
        }

        canvas.enabled = savedState;
    }

    private void DisableInternal()
    {
        if (canvas == null)
        {
            canvas = GetComponent<Canvas>();
            // Saved before forcing false, so a later restore can bring back the child's earlier
            // visibility.
            savedState = canvas.enabled;
        }
        canvas.enabled = false;
    }

    /// <summary>
    /// Iterates the list cached by the first SetCanvasEnabled on this controller.
    /// </summary>
    public void RestoreAllCanvases()
    {
        foreach (CanvasController canvasController in childCanvasControllers)
        {
            canvasController.RestoreStateInternal();
        }
    }

    public void DisableAllCanvases()
    {
        foreach (CanvasController canvasController in childCanvasControllers)
        {
            canvasController.DisableInternal();
        }
    }
    #endregion
    
    
    #region Callbacks

    public delegate void OnCanvasEnabledDelegate(bool isEnabled);
    #endregion
}
