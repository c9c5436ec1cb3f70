/*
 * Opens a fixed registration web page in the system browser when its public click handler is
 * called.
 */
using UnityEngine;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Utils;

public class OpenSignUpLinkInBrowser : MonoBehaviour
{
    public void OnOpenBrowserLinkClicked()
    {
        Application.OpenURL("https://app.example/registration/register");
    }
}
