/*
 * Drives sign-in against the web API. Awake creates the shared RexWebApiV2 client and registers
 * login, logout and state listeners on EventManager. Once all scenes are loaded, it also
 * subscribes to connection changes. A connection event leads to a login with saved AES-encrypted
 * credentials, a dev account or an anonymous promo session. LoginUser and PromoLogin raise the
 * in-progress event with true, then with false when done, and publish the LoginStates value as an
 * int on the state-changed event.
 */
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Localization;
using PelteRel.Rex.Web;
using PelteRel.Rex.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.USecurity;
using UnityEngine.Events;

public class WebApiConnection : InstancedMonoBehaviour<WebApiConnection>
{
    /// <summary>
    /// Values travel as ints on the state-changed event (LoggedOut 0, UserLoggedIn 1, PromoLoggedIn
    /// 2), so reordering them changes what listeners receive, including the JSON-caching check in
    /// Awake.
    /// </summary>
    public enum LoginStates { LoggedOut, UserLoggedIn, PromoLoggedIn }

    /// <summary>
    /// Built when the component is constructed; GetEventID throws ArgumentException unless the enum
    /// is an EventDefinition-marked type nested in EventDefinitions.
    /// </summary>
    private readonly string processLoginEvent = EventDefinitions.LoginEvents.LoginInProgress.GetEventID();
    private readonly string loginStateChangedEvent = EventDefinitions.LoginEvents.LoginStateChanged.GetEventID();

    /// <summary>
    /// Static and shared by all callers; Awake assigns RexApi, and RexUserDetails is set only by a
    /// successful user login.
    /// </summary>
    public static RexWebApiV2 RexApi { get; private set; }
    public static RexUserDetailsV2 RexUserDetails { get; private set; }

    /// <summary>
    /// Removes the connection handler added after all scenes loaded, since the static RexApi would
    /// otherwise keep calling into this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        RexApi.ConnectionChecker.OnConnectionStatusChanged -= OnStartOrConnectionChanged;
        DestroyInstance();
    }

    public LoginStates LoginStatus { get; private set; }

    private void Awake()
    {
        InitializeInstance();

        RexApi = new RexWebApiV2(WebApiConfiguration.RexServerAddress);
        RexApi.SetupProjectFileCaching(WebApiConfiguration.FileCacheSize, WebApiConfiguration.FileCacheFolder, true);           // Cache project files
        RexApi.SetupJsonFileCaching(WebApiConfiguration.JSONCacheFolder,false); // Setting up json caching - enabled once a user logs in
        EventManager.StartListening(EventDefinitions.LoginEvents.ButtonLogin.GetEventID(), OnButtonLoginEvent);
        EventManager.StartListening(EventDefinitions.LoginEvents.ButtonFacebookLogin.GetEventID(), OnButtonLoginFacebookUserEvent);
        EventManager.StartListening(EventDefinitions.LoginEvents.ButtonLogout.GetEventID(), OnButtonLogOutEvent);
        // Any state other than UserLoggedIn, including promo and logged out, turns JSON caching
        // off again.
        EventManager.StartListeningInt(loginStateChangedEvent, loginStatus => RexApi.SetJsonFileCachingEnabled(loginStatus == (int)LoginStates.UserLoggedIn));

        // Setup on connection change event AFTER all scenes loaded so that they don't override the default
        EventManager.StartListening(EventDefinitions.AppStatus.AllScenesLoaded.GetEventID(), () =>
        {
            RexApi.ConnectionChecker.OnConnectionStatusChanged += OnStartOrConnectionChanged;

            // If the checker has already produced a status, the handler runs once now, since the
            // change event it would wait for may already have fired.
            if (RexApi.ConnectionChecker.CurrentStatus != RexConnectionChecker.Status.NotInitialized)
                OnStartOrConnectionChanged(RexApi.ConnectionChecker.IsConnected);
        });
    }

    /// <summary>
    /// The connection value is ignored; any start or change while logged out, or signed in offline
    /// without a token, retries saved credentials, then dev login, then anonymous login.
    /// </summary>
    private void OnStartOrConnectionChanged(bool isConnected)
    {
        if (LoginStatus == LoginStates.LoggedOut || !RexApi.IsLoggedIn)
            TryLoginUserWithSavedCredentials();
    }

    private void OnButtonLoginEvent(string[] userCredentials)
    {
        // Expects at least two entries, username then password; a shorter array throws
        // IndexOutOfRangeException.
        LoginUser(userCredentials[0], userCredentials[1]);
    }

    private void OnButtonLoginFacebookUserEvent(bool logoutFirst)
    {
        Debug.Log("FB LOGIN: Logout = " + logoutFirst);
        StartCoroutine(LoginFacebookCoroutine(logoutFirst));
    }

    // Logs out and logs in a guest account
    private void OnButtonLogOutEvent()
    {
        Debug.Log("BUTTON LOGOUT");
        // Removing the stored keys stops later connection events from logging this user back in
        // with saved credentials.
        PlayerPrefs.DeleteKey("REXSHOW_USERNAME");
        PlayerPrefs.DeleteKey("REXSHOW_PASSWORD");
        PlayerPrefs.DeleteKey("REXSHOW_DISPLAYED_NAME");
        PlayerPrefs.Save();

        RexApi.Logout();
        if (RexApi.ConnectionChecker.IsConnected)
        {
            PromoLogin();
            // The state stays LoggedOut until the anonymous login has answered; its callback raises
            // the state event again with the final result.
            LoginStatus = LoginStates.LoggedOut;
        }
        else
            LoginStatus = LoginStates.LoggedOut;

        // Both branches publish LoggedOut (0) at once, which also disables JSON caching through
        // the Awake listener.
        EventManager.TriggerEventInt(loginStateChangedEvent, (int)LoginStatus);
    }

    private void TryLoginUserWithSavedCredentials()
    {
        // Stored values are decrypted with the same key LoginUser uses to encrypt them; without
        // both keys, the dev account is used if the build setting allows, else an anonymous login.
        if (PlayerPrefs.HasKey("REXSHOW_USERNAME") && PlayerPrefs.HasKey("REXSHOW_PASSWORD"))
            LoginUser(AES.Decrypt(PlayerPrefs.GetString("REXSHOW_USERNAME"), WebApiConfiguration.AESPassword), AES.Decrypt(PlayerPrefs.GetString("REXSHOW_PASSWORD"), WebApiConfiguration.AESPassword));
        else if (BuildSettings.Instance.DevUserAutoLogin)
        {
            LoginUser("username-m", "user");
        }
        else
            PromoLogin();
    }

    public void LoginUser(string username, string password)
    {
        EventManager.TriggerEvent(processLoginEvent, true);

        // Offline with all three keys stored, the user counts as logged in and no request is sent
        // to the server.
        if (!RexApi.ConnectionChecker.IsConnected && PlayerPrefs.HasKey("REXSHOW_USERNAME") && PlayerPrefs.HasKey("REXSHOW_PASSWORD") && PlayerPrefs.HasKey("REXSHOW_DISPLAYED_NAME"))
        {
            LoginStatus = LoginStates.UserLoggedIn;
            EventManager.TriggerEventInt(loginStateChangedEvent, (int)LoginStates.UserLoggedIn);
            EventManager.TriggerEvent(processLoginEvent, false);
            Debug.Log("Login: User Credentials in Player Prefs");
            return;
        }

        RexRequestResult<RexUserDetailsV2> loginResult = (rexWebRequest, userDetails) =>
        {
            if (rexWebRequest.ResponseCode == RexApiResponseCode.OK)
            {
                RexUserDetails = userDetails;

                // If the server returns neither first nor last name, the login name is shown; with
                // only a first name the result keeps a trailing space.
                if (string.IsNullOrEmpty(RexUserDetails.FirstName) && string.IsNullOrEmpty(RexUserDetails.LastName))
                    PlayerPrefs.SetString("REXSHOW_DISPLAYED_NAME", username);
                else
                    PlayerPrefs.SetString("REXSHOW_DISPLAYED_NAME", RexUserDetails.FirstName + " " + RexUserDetails.LastName);

                // Save credentials so that user does not need to login each time
                PlayerPrefs.SetString("REXSHOW_USERNAME", AES.Encrypt(username, WebApiConfiguration.AESPassword));
                PlayerPrefs.SetString("REXSHOW_PASSWORD", AES.Encrypt(password, WebApiConfiguration.AESPassword));
                PlayerPrefs.Save();

                LoginStatus = LoginStates.UserLoggedIn;
            }
            else if (rexWebRequest.ResponseCode == RexApiResponseCode.Unauthorized || rexWebRequest.ResponseCode == RexApiResponseCode.BadRequest)
            {
                // Rejected credentials fall back to an anonymous login and return early, because
                // PromoLogin raises the in-progress and state events itself when it finishes.
                PromoLogin();
                Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.LoginFailed);
                return;
            }
            else
                Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.WebRequestError + rexWebRequest.ResponseCode);

            // Reached on OK and on other error codes; on errors LoginStatus keeps its previous
            // value, which is published again.
            Debug.Log("WebAPIConnection: LOGIN result: " + rexWebRequest.ResponseCode);
            EventManager.TriggerEventInt(loginStateChangedEvent, (int)LoginStatus);
            EventManager.TriggerEvent(processLoginEvent, false);
        };

        RexApi.UserLogin(username, password, loginResult);
    }

    private void PromoLogin()
    {
        EventManager.TriggerEvent(processLoginEvent, true);
        RexApi.AnonymousLogin((rexWebRequest, userDetails) =>
        {
            // On failure LoginStatus is left unchanged, so a logout followed by a failed anonymous
            // login publishes LoggedOut again.
            if (rexWebRequest.ResponseCode != RexApiResponseCode.OK)
                Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.WebRequestError + rexWebRequest.ResponseCode);
            else
                LoginStatus = LoginStates.PromoLoggedIn;

            EventManager.TriggerEventInt(loginStateChangedEvent, (int)LoginStatus);
            EventManager.TriggerEvent(processLoginEvent, false);
        });
    }

    /// <summary>
    /// Shows an error toast and ends at once; no login is attempted and neither login event is
    /// raised.
    /// </summary>
    private IEnumerator LoginFacebookCoroutine(bool logoutFirst)
    {
        Toast.ShowError("Facebook Login currently not supported");
        yield break;
    }
}
