/*
 * Animates a scan line image up and down the screen in a continuous back-and-forth motion, while
 * three event listeners decide whether it is visible. Each event stores one flag and recomputes
 * visibility, so the line shows only when QR scanning is active and neither the sidebar menu nor
 * the first-user overlay is open. The movement keeps running while the image is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine.Events;

[RequireComponent(typeof(Image))]
public class QRScanline : MonoBehaviour
{
    public float smoothTime = 2f;
    private int direction = 1;

    [SerializeField]
    private RectTransform canvasRectTransform;

    private Image scanlineImage;
    private RectTransform thisRectTransform;

    private Coroutine coroutine;
    private float progress;
    private float yTargetPosition;

    private bool qrScanningActive;
    private bool sidebarIsActive;
    private bool firstTimeOverlayActive;

    private CanvasScaler scaler;
    /// <summary>
    /// The lambdas are kept in fields so OnDestroy can pass the same delegate instances to
    /// StopListening.
    /// </summary>
    private UnityAction<bool> onQRScanningSetActive, onSidebarMenuIsEnabled, onFirstUserOverlayActive;

    private void Awake()
    {
        // elements
        scaler = GetComponentInParent<CanvasScaler>();
        scanlineImage = GetComponent<Image>();
        scanlineImage.enabled = false;

        // position
        thisRectTransform = GetComponent<RectTransform>();
        thisRectTransform.anchoredPosition = new Vector2(0, 0);
        EventManager.StartListening(
            QRScanningEvents.QRScanningSetActive.GetEventID(),
            onQRScanningSetActive = (bool qrScanningActive) =>
            {
                this.qrScanningActive = qrScanningActive;
                SetQRScanningLabel();
            }
        );

        EventManager.StartListening(
            AppStatus.SidebarMenuIsEnabled.GetEventID(),
            onSidebarMenuIsEnabled = (bool sidebarIsActive) =>
            {
                this.sidebarIsActive = sidebarIsActive;
                SetQRScanningLabel();
            }
        );

        EventManager.StartListening(
            AppStatus.FirstUserOverlayActive.GetEventID(),
            onFirstUserOverlayActive = (bool status) =>
            {
                firstTimeOverlayActive = status;
                SetQRScanningLabel();
            }
        );

        // The travel distance is the canvas scaler's reference height, downwards; e.g. a reference
        // height of 1920 gives a target of -1920.
        yTargetPosition = -1 * scaler.referenceResolution.y;
    }

    private void OnDestroy()
    {
        EventManager.StopListening(QRScanningEvents.QRScanningSetActive.GetEventID(), onQRScanningSetActive);
        EventManager.StopListening(AppStatus.SidebarMenuIsEnabled.GetEventID(), onSidebarMenuIsEnabled);
        EventManager.StopListening(AppStatus.FirstUserOverlayActive.GetEventID(), onFirstUserOverlayActive);
    }

    private void SetQRScanningLabel()
    {
        scanlineImage.enabled = qrScanningActive && !sidebarIsActive && !firstTimeOverlayActive;
    }

    private void Update()
    {
        // progress covers one full sweep every smoothTime seconds; with smoothTime 2 and a 0.5 s
        // frame it changes by 0.25 per frame, so one sweep takes four frames. Clamping at 0 or 1
        // before reversing keeps the lerp inside its range.
        progress += direction * (Time.deltaTime / smoothTime);
        if (progress >= 1 && direction == 1)
        {
            progress = 1f;
            direction = -1;
        }
        else if (progress <= 0 && direction == -1)
        {
            progress = 0;
            direction = 1;
        }

        float y = Mathf.Lerp(0, yTargetPosition, progress);
        thisRectTransform.anchoredPosition = new Vector2(thisRectTransform.anchoredPosition.x, y);
    }
}
