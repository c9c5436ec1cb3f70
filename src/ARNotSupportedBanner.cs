/*
 * Shows this object's canvas only when the AR support mode is NoARSupport or Unknown. The mode is
 * checked at once if all scenes have already loaded, and otherwise when the AllScenesLoaded event
 * fires, so it is read only after scene loading finishes.
 */
using UnityEngine;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Utils;

[RequireComponent(typeof(CanvasController))]
public class ARNotSupportedBanner : MonoBehaviour
{

    private CanvasController canvasController;

    private void Awake()
    {
        canvasController = GetComponent<CanvasController>();
        // The canvas starts hidden, so the banner does not show before the deferred check has run.
        canvasController.SetCanvasEnabled(false);
        if (SceneLoader.Instance.AllScenesLoaded)
        {
            canvasController.SetCanvasEnabled(ARChecker.ARMode == RexARSupportMode.NoARSupport ||
                                              ARChecker.ARMode == RexARSupportMode.Unknown);
        }
        else
        {
            EventManager.StartListening(AppStatus.AllScenesLoaded.GetEventID(), () =>
                                                                                {
                                                                                    canvasController.SetCanvasEnabled(ARChecker.ARMode == RexARSupportMode.NoARSupport ||
                                                                                                                      ARChecker.ARMode == RexARSupportMode.Unknown);
                                                                                });
        }
    }
        
    
}
