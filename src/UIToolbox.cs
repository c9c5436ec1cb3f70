/*
 * Drives the toolbox canvas. It swaps the scale button's sprite when the scale mode event fires,
 * and toggles the per-reference models canvas on click. Once all scenes are loaded, it reshapes
 * the toolbox for devices without AR support.
 */
using PelteRel.Rex.EventMessaging;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasController))]
public class UIToolbox : MonoBehaviour
{
    [SerializeField] private CanvasController perReferenceModelCanvas;

    [Header("Scale Button")]
    [SerializeField] private Image scaleModeButtonImage = default;
    [SerializeField] private Sprite realScaleImage = default;
    [SerializeField] private Sprite freeScaleImage = default;

    [Header("NoAR Setup")]
    [SerializeField] private Image toolboxBackground;
    [SerializeField] private RectTransform buttonScale;
    [SerializeField] private RectTransform buttonLayers;
    [SerializeField] private RectTransform buttonPlacement;

    private CanvasController canvasController;

    private void Awake()
    {
        canvasController = GetComponent<CanvasController>();

        EventManager.StartListeningInt(EventDefinitions.ARScreenEvents.ButtonToggleScaleMode.GetEventID(), OnScaleModeChanged);
        EventManager.StartListening(EventDefinitions.AppStatus.AllScenesLoaded.GetEventID(), () =>
        {
            // Without AR, the background and the scale and placement buttons are hidden, and the
            // layers button takes the placement button's place.
            if (ARChecker.ARMode == RexARSupportMode.NoARSupport)
            {
                toolboxBackground.enabled = false;
                buttonScale.gameObject.SetActive(false);
                buttonPlacement.gameObject.SetActive(false);
                // Pivot and anchors are copied before anchoredPosition and sizeDelta, because
                // those two are measured relative to the pivot and anchors.
                buttonLayers.pivot = buttonPlacement.pivot;
                buttonLayers.anchorMin = buttonPlacement.anchorMin;
                buttonLayers.anchorMax = buttonPlacement.anchorMax;
                buttonLayers.anchoredPosition = buttonPlacement.anchoredPosition;
                buttonLayers.sizeDelta = buttonPlacement.sizeDelta;
            }
        });
    }

    private void OnScaleModeChanged(int newScaleModeIntValue)
    {
        // The event carries the mode as an int, which is cast back to the enum; values outside
        // both cases leave the sprite unchanged.
        FileTransformationContainer.ContainerScaleMode newScaleMode = (FileTransformationContainer.ContainerScaleMode)newScaleModeIntValue;
        switch (newScaleMode)
        {
            case FileTransformationContainer.ContainerScaleMode.FreeScale:
                // The sprite set is the other mode's: FreeScale shows realScaleImage, and
                // RealScale shows freeScaleImage.
                scaleModeButtonImage.sprite = realScaleImage;
                break;
            case FileTransformationContainer.ContainerScaleMode.RealScale:
                scaleModeButtonImage.sprite = freeScaleImage;
                break;
            default:
                break;
        }
    }

    public void OnModelsPerRefenrenceClick()
    {
        perReferenceModelCanvas.SetCanvasEnabled(!perReferenceModelCanvas.IsCanvasEnabled);
    }
}
