/*
 * Hides the canvas while a photo is captured: a true value in the CapturePhoto event disables the
 * canvas, and false enables it again.
 */
using PelteRel.Rex.EventMessaging;
using UnityEngine;

[RequireComponent(typeof(CanvasController))]
public class DisableCanvasDuringPhoto : MonoBehaviour
{
    private CanvasController canvasController;

    void Awake()
    {
        canvasController = GetComponent<CanvasController>();

        EventManager.StartListening(EventDefinitions.ARScreenEvents.CapturePhoto.GetEventID(), (bool active) =>
        {
            canvasController.SetCanvasEnabled(!active);
        });
    }
}
