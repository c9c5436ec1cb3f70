/*
 * Enables the login button only while both the username and password fields hold text. It recolors
 * the button image and label to match, since this code sets those colors directly instead of
 * leaving them to the button's own transition.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Utils;

[RequireComponent(typeof(Button))]
public class RexLoginButtonInteractableChecker : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField username;

    [SerializeField]
    private TMP_InputField password;

    [SerializeField]
    private Image image;

    [SerializeField]
    private Color normalImageColor;

    [SerializeField]
    private TextMeshProUGUI text;

    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        // Runs once on wake so the button starts in the state the fields already imply.
        SetInteractability();
    }

    public void OnValueChanged()
    {
        SetInteractability();
    }

    private void SetInteractability()
    {
        if (string.IsNullOrEmpty(username.text) || string.IsNullOrEmpty(password.text))
        {
            button.interactable = false;
            image.color = button.colors.disabledColor;
            text.color = button.colors.disabledColor;
        }
        else
        {
            button.interactable = true;
            image.color = normalImageColor;
            text.color = button.colors.normalColor;
        }
    }
}
