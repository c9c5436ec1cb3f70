/*
 * Sets up the AR viewer's overlay canvases and keeps the photo button and toolbox in step with
 * selection and sidebar events. Awake activates each child canvas object and sets its starting
 * visibility; only the photo button starts shown. Selecting an object shows the toolbox and hides
 * the photo button, but without AR support the photo button is left as it is. Opening the sidebar
 * hides the photo button.
 */
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine;

public class UIARViewer : MonoBehaviour
{

    [SerializeField] private CanvasController progressIndicatorCanvas;
    [SerializeField] private CanvasController loadingIndicatorCanvas;
    [SerializeField] private CanvasController photoButtonCanvas;
    [SerializeField] private CanvasController toolboxCanvas;
    
    private CanvasController arViewerCanvasController;
    
    private void Awake()
    {
        // get canvas controller for self
        arViewerCanvasController = GetComponent<CanvasController>();

        // set progress indicator canvas to enable/disable in Unity Editor, active in inspector
        progressIndicatorCanvas.gameObject.SetActive(true);
        progressIndicatorCanvas.SetCanvasEnabled(false);
        
        loadingIndicatorCanvas.gameObject.SetActive(true);
        loadingIndicatorCanvas.SetCanvasEnabled(false);

        photoButtonCanvas.gameObject.SetActive(true);
        photoButtonCanvas.SetCanvasEnabled(true);
        
        toolboxCanvas.gameObject.SetActive(true);
        toolboxCanvas.SetCanvasEnabled(false);

        EventManager.StartListening(ARScreenEvents.OnSelectObjectContainer.GetEventID(), isObjectSelected =>
        {
            if (ARChecker.ARMode != RexARSupportMode.NoARSupport)
            {
                photoButtonCanvas.SetCanvasEnabled(!isObjectSelected);
            }
            toolboxCanvas.SetCanvasEnabled(isObjectSelected);
        });

        EventManager.StartListening(AppStatus.SidebarMenuIsEnabled.GetEventID(), (stateEnabled) =>
        {
            // Closing the sidebar shows the photo button again, whatever the AR mode.
            photoButtonCanvas.SetCanvasEnabled(!stateEnabled);    
        });
        
    }
}
