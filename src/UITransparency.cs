/*
 * Controls the transparency panel and its slider. Awake sets the slider to 0.95, broadcasts that
 * value, and hides both canvases. The panel appears once viewable files are loaded, and an AR
 * scene reset hides the slider and the panel again.
 */
using PelteRel.Rex.EventMessaging;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasController))]
public class UITransparency : MonoBehaviour
{
    /// <summary>
    /// The event ID is looked up once and shared by every instance.
    /// </summary>
    private static readonly string transparencyChangedEventID = EventDefinitions.ARScreenEvents.SliderTransparencyChanged.GetEventID();

    [SerializeField] private CanvasController canvasControllerSlider = null;
    [SerializeField] private Slider transparencySlider = null;

    private CanvasController canvasController;

    private void Awake()
    {
        canvasController = GetComponent<CanvasController>();
        transparencySlider.value = 0.95f;
        // Broadcasting the initial value lets listeners start with the same transparency that the
        // slider shows.
        OnTransparencyChanged(transparencySlider.value);
        canvasControllerSlider.SetCanvasEnabled(false);
        canvasController.SetCanvasEnabled(false);

        EventManager.StartListening(EventDefinitions.ARScreenEvents.ResetARScene.GetEventID(), () =>
        {
            DisableSlider();
            canvasController.SetCanvasEnabled(false);
        });

        EventManager.StartListening(EventDefinitions.ARScreenEvents.OnViewableFilesLoaded.GetEventID(), () =>
        {
            canvasController.SetCanvasEnabled(true);
        });
    }

    public void ToggleSlider()
    {
        canvasControllerSlider.SetCanvasEnabled(!canvasControllerSlider.IsCanvasEnabled);
    }

    public void OnTransparencyChanged(float value)
    {
        EventManager.TriggerEvent(transparencyChangedEventID, value);
    }

    public void DisableSlider()
    {
        if (!canvasControllerSlider.IsCanvasEnabled)
        {
            return;
        }
        canvasControllerSlider.SetCanvasEnabled(false);
    }
}
