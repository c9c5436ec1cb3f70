/*
 * Receives deep links and holds the latest one until the scenes are loaded, then processes it
 * once. Processing resets the AR scene, stops QR scanning and, if the user is logged out, waits
 * for a login. Finally it either raises the OnDeeplink event with the link or re-enables scanning
 * and shows an invalid-link error.
 */
using ImaginationOverflow.UniversalDeepLinking;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Localization;
using PelteRel.Rex.Utils;
using UnityEngine;

public class UnityDeeplinkListener : InstancedMonoBehaviour<UnityDeeplinkListener>
{
    public bool StartedViaDeeplink { get; private set; }

    private LinkActivation linkActivation;
    private string deeplink = string.Empty;

    private void Start()
    {
        DeepLinkManager.Instance.LinkActivated += OnDeeplink;
    }

    private void OnDeeplink(LinkActivation linkActivation)
    {
        // Only the most recent activation is kept; a newer link replaces an unprocessed one.
        this.linkActivation = linkActivation;

        if (SceneLoader.Instance.AllScenesLoaded)
        {
            CheckIfDeeplinkAndHandleIt();
        }
        else
        {
            EventManager.StartListening(AppStatus.AllScenesLoaded.GetEventID(),
                () =>
                {
                    CheckIfDeeplinkAndHandleIt();
                }
            );
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Resuming re-checks for a pending link; the null check makes this a no-op when none is
        // stored.
        if (!pause)
        {
            CheckIfDeeplinkAndHandleIt();
        }
    }

    private void CheckIfDeeplinkAndHandleIt()
    {
        if (linkActivation == null || string.IsNullOrEmpty(linkActivation.Uri))
        {
            return;
        }

        EventManager.TriggerEvent(ARScreenEvents.ResetARScene.GetEventID());
        EventManager.TriggerEvent(QRScanningEvents.QRScanningSetActive.GetEventID(), false);

        deeplink = linkActivation.Uri;
        // Clearing the pending activation stops the scenes-loaded listener and the resume check
        // from handling the same link twice.
        linkActivation = null;
        StartedViaDeeplink = true;

        // Any state other than LoggedOut counts as logged in and is handled at once.
        if (WebApiConnection.Instance.LoginStatus
            == WebApiConnection.LoginStates.LoggedOut)
        {
            Debug.Log(name + " wait for login");
            EventManager.StartListeningInt(LoginEvents.LoginStateChanged.GetEventID(), HandleLogin);
        }
        else
        {
            Debug.Log(name + " logged in");
            HandleLogin((int) WebApiConnection.Instance.LoginStatus);
        }
    }

    private void HandleLogin(int loginStatus)
    {
        // Unsubscribing first makes the handler one-shot; the status value itself is not
        // inspected.
        EventManager.StopListeningInt(LoginEvents.LoginStateChanged.GetEventID(), HandleLogin);

        // Only links starting with the QR prefix are accepted; otherwise QR scanning is turned
        // back on and then the error toast is shown, so the scanning toast does not replace it.
        if (!deeplink.StartsWith(AppConfiguration.QRPrefix, System.StringComparison.Ordinal))
        {
            Debug.Log(name + " Invalid link " + deeplink);
            EventManager.TriggerEvent(QRScanningEvents.QRScanningSetActive.GetEventID(), true);
            Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.InvalidLink);
        }
        else
        {
            Debug.Log(name + " HandleLogin of valid link " + deeplink);
            EventManager.TriggerEvent(AppStatus.OnDeeplink.GetEventID(), deeplink);
        }
    }
}
