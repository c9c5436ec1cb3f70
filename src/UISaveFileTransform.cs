/*
 * Shows a save-transformation button only for users whose auth token allows saving, only after a
 * QR scan has succeeded, and only while an object container is selected. Login state events drive
 * it: a user login subscribes to scan, scene-load, AR-reset and container-selection events, while
 * a logout or a promo login unsubscribes them and hides the button. Scene load and AR reset clear
 * the scan flag, so a new scan is needed before the button can appear again. Login changes are
 * ignored when the device's AR mode is none or unknown.
 */
using UnityEngine;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine.Events;

[RequireComponent(typeof(CanvasController))]
public class UISaveFileTransform : MonoBehaviour
{
    private CanvasController canvasController;
    /// <summary>
    /// Set by a successful scan and cleared whenever the button is disabled.
    /// </summary>
    private bool scannedQrCode;
    private bool userCanSaveFileTransform;
    private UnityAction<int> onLoginStateChanged;

    private void Awake()
    {
        canvasController = GetComponent<CanvasController>();
        // Starts hidden until the login state and the selection allow showing it.
        canvasController.SetCanvasEnabled(false);

        EventManager.StartListeningInt(
            LoginEvents.LoginStateChanged.GetEventID(),
            onLoginStateChanged = (int loginStatusInt) =>
            {
                if (ARChecker.ARMode == RexARSupportMode.NoARSupport || ARChecker.ARMode == RexARSupportMode.Unknown)
                {
                    return;
                }

                switch ((WebApiConnection.LoginStates)loginStatusInt)
                {
                    case WebApiConnection.LoginStates.LoggedOut:
                        DisableSaveFileTransformButton();
                        userCanSaveFileTransform = false;
                        StopListeningForEvents();
                        break;

                    case WebApiConnection.LoginStates.UserLoggedIn:
                        canvasController.SetCanvasEnabled(false);
                        // A missing token counts as no permission, because the null-conditional
                        // result compared with true yields false.
                        userCanSaveFileTransform = WebApiConnection.RexApi.UserAuthToken?.CanSaveFileTransform == true;

                        if (userCanSaveFileTransform)
                        {
                            StartListeningForEvents();
                        }
                        break;

                    case WebApiConnection.LoginStates.PromoLoggedIn:
                        DisableSaveFileTransformButton();
                        userCanSaveFileTransform = false;
                        StopListeningForEvents();
                        break;
                }
            }
        );
    }

    private void OnDestroy()
    {
        EventManager.StopListeningInt(LoginEvents.LoginStateChanged.GetEventID(), onLoginStateChanged);
        // Handlers are also removed here so none stay registered after the object is destroyed.
        StopListeningForEvents();
    }

    private void DisableSaveFileTransformButton()
    {
        canvasController.SetCanvasEnabled(false);
        scannedQrCode = false;
    }

    private void StartListeningForEvents()
    {
        EventManager.StartListening(
            QRScanningEvents.QRScanSuccess.GetEventID(),
            OnQRScanSuccessful
        );

        EventManager.StartListening(
            AppStatus.AllScenesLoaded.GetEventID(),
            DisableSaveFileTransformButton
        );

        EventManager.StartListening(
            ARScreenEvents.ResetARScene.GetEventID(),
            DisableSaveFileTransformButton
        );

        EventManager.StartListening(
            ARScreenEvents.OnSelectObjectContainer.GetEventID(),
            OnFileTransformContainerSelected
        );
    }

    private void OnFileTransformContainerSelected(bool selected)
    {
        // All three conditions must hold; e.g. a selection before any scan keeps the canvas
        // hidden.
        canvasController.SetCanvasEnabled(selected && userCanSaveFileTransform && scannedQrCode);
    }

    private void StopListeningForEvents()
    {
        EventManager.StopListening(
            QRScanningEvents.QRScanSuccess.GetEventID(),
            OnQRScanSuccessful
        );

        EventManager.StopListening(
            AppStatus.AllScenesLoaded.GetEventID(),
            DisableSaveFileTransformButton
        );

        EventManager.StopListening(
            ARScreenEvents.ResetARScene.GetEventID(),
            DisableSaveFileTransformButton
        );

        EventManager.StopListening(
            ARScreenEvents.OnSelectObjectContainer.GetEventID(),
            OnFileTransformContainerSelected
        );
    }


    /// <summary>
    /// Save the current FileTransformation
    /// </summary>
    public void OnSaveFileTransformationClicked()
    {
        // Saving itself is handed to the transformation controller's instance.
        ObjectTransformationController.Instance.SaveFileTransformation();
    }

    private void OnQRScanSuccessful()
    {
        scannedQrCode = true;
    }
}
