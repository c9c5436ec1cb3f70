/*
 * Switches the settings screen between a login panel and a logout panel according to the login
 * state, and relays button clicks as events. Awake sets the panels from the current state, and the
 * login state event keeps them in sync after that. The username label keeps a text template whose
 * %USERNAME% placeholder is filled from PlayerPrefs on login and filled again after a language
 * change.
 */
using UnityEngine;
using TMPro;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Localization;
using static PelteRel.Rex.EventMessaging.EventDefinitions;

[RequireComponent(typeof(CanvasController))]
public class SettingsScreenLogin : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField usernameInputField;

    [SerializeField]
    private TMP_InputField passwordInputField;

    [Header("Switch Login/Logout")]
    [SerializeField]
    private CanvasController loginCanvas;
    [SerializeField]
    private CanvasController logoutCanvas;
    [SerializeField]
    private TextMeshProUGUI LabelUserName;
    [SerializeField]
    private CanvasController greyOutAndBlockOverlay;

    /// <summary>
    /// Template of the username label, captured on first use and replaced on each language change.
    /// </summary>
    private string initUserName;
    private CanvasController canvasController;

    private void Awake()
    {
        canvasController = GetComponent<CanvasController>();

        loginCanvas.SetCanvasEnabled(
            WebApiConnection.Instance.LoginStatus != WebApiConnection.LoginStates.UserLoggedIn
        );

        logoutCanvas.SetCanvasEnabled(
            WebApiConnection.Instance.LoginStatus == WebApiConnection.LoginStates.UserLoggedIn
        );

        EventManager.StartListening(
            LoginEvents.LoginInProgress.GetEventID(),
            ShowGreyOverlay
        );

        EventManager.StartListeningInt(
            LoginEvents.LoginStateChanged.GetEventID(),
            ShowLoginUI
        );
    }

    private void Start()
    {
        // Subscribed after every Awake, so the label's LocalizationText sets the new template first.
        Localization.Instance.OnLocalizationChanged += OnLocalizationChanged;

        // A screen that wakes after the login fills the name, as the state event has passed.
        if (WebApiConnection.Instance.LoginStatus == WebApiConnection.LoginStates.UserLoggedIn)
        {
            ShowLoginUI((int)WebApiConnection.LoginStates.UserLoggedIn);
        }
    }

    private void OnDestroy()
    {
        Localization.Instance.OnLocalizationChanged -= OnLocalizationChanged;
    }

    private void OnLocalizationChanged()
    {
        initUserName = LabelUserName.text;
        // The label text that the localization step has just set becomes the new template, and the
        // stored display name is put into it at once.
        LabelUserName.text = initUserName.Replace("%USERNAME%", PlayerPrefs.GetString("REXSHOW_DISPLAYED_NAME"));
    }

    private void ShowGreyOverlay(bool loggingIn)
    {
        // The blocking overlay appears only while a login runs and this screen itself is shown; a
        // false value hides it.
        greyOutAndBlockOverlay.SetCanvasEnabled(loggingIn && canvasController.IsCanvasEnabled);
    }

    private void ShowLoginUI(int loginStatusEnum)
    {
        bool userLoggedIn = ((WebApiConnection.LoginStates)loginStatusEnum) ==
            WebApiConnection.LoginStates.UserLoggedIn;

        if (initUserName == null)
        {
            // The label's first text is the template holding %USERNAME% and is reused on every
            // login; a language change takes the new language's template.
            initUserName = LabelUserName.text;
        }

        if (userLoggedIn)
        {
            LabelUserName.text = initUserName.Replace("%USERNAME%", PlayerPrefs.GetString("REXSHOW_DISPLAYED_NAME"));
        }
        else
        {
            // On any state other than a user login, the password field is emptied while the
            // username stays.
            passwordInputField.text = string.Empty;
        }

        loginCanvas.SetCanvasEnabled(!userLoggedIn);
        logoutCanvas.SetCanvasEnabled(userLoggedIn);
    }

    public void OnButtonLoginClick()
    {
        // The event receives the credentials as a two-element array, username first, then
        // password.
        string[] loginCredentials = new string[] { usernameInputField.text, passwordInputField.text };
        EventManager.TriggerEvent(LoginEvents.ButtonLogin.GetEventID(), loginCredentials);
    }

    public void OnButtonFacebookLoginClick()
    {
        EventManager.TriggerEvent(LoginEvents.ButtonFacebookLogin.GetEventID(), false);
    }

    public void OnButtonLogoutClick()
    {
        EventManager.TriggerEvent(LoginEvents.ButtonLogout.GetEventID());
        // Logging out also raises an AR scene reset event, right after the logout event.
        EventManager.TriggerEvent(ARScreenEvents.ResetARScene.GetEventID());
    }
}
