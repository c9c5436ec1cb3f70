/*
 * Shows a localized string in a TextMeshPro text and keeps it current: Awake subscribes to the
 * localization singleton's change event and fills the text once, OnDestroy unsubscribes, and each
 * update looks the string up by category and key, optionally wraps it in a style tag, and writes
 * it to this object's text component and to the optional field.
 */
using UnityEngine;
using TMPro;

namespace PelteRel.Rex.Localization
{
    /// <summary>
    /// Should be attached to each GameObject that needs localization.
    /// </summary>
    [AddComponentMenu("PelteRel/Localization Text")]
    public class LocalizationText : MonoBehaviour
    {
        #region serialized methods

        /// <summary>
        /// Category and text name the property pair passed to GetPropertyValue.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        public string localizationCategory;
        [HideInInspector]
        [SerializeField]
        public string localizationText;
        [HideInInspector]
        [SerializeField]
        public int selectedLocalizationIndex = 0;

        [Header("Textfield Reference, can be empty")]
        [SerializeField]
        public TextMeshProUGUI optionalTextField;

        private TextMeshProUGUI textField = null;

        [HideInInspector]
        [SerializeField]
        public string textMeshProStyleName = string.Empty;
        #endregion

        #region public methods

        private void Awake()
        {
            // Reading Instance creates the singleton and loads the default file on first use;
            // subscribing before the first update lets later language changes reach this
            // component.
            Localization.Instance.OnLocalizationChanged += UpdateLocalizationText;
            UpdateLocalizationText();
        }

        private void OnDestroy()
        {
            // Without this, the singleton would keep calling into a destroyed component.
            Localization.Instance.OnLocalizationChanged -= UpdateLocalizationText;
        }
        public void UpdateLocalizationText()
        {
            if (textField == null) // use GetComponent() only when needed
            {
                textField = GetComponent<TextMeshProUGUI>();
            }
            if (textField == null && optionalTextField == null)
            {
                Debug.LogError("No TextField set on \"" + gameObject.name + "\"");
                return;
            }
            string newText = string.Empty;
            if (Localization.Instance.GetPropertyValue(localizationCategory, localizationText, out newText)) // check if Property exists
            {
                if (!string.IsNullOrEmpty(textMeshProStyleName)) // assign a STYLE in TextMeshPro, if wanted (instead of one text in different fonts)
                {
                    // For style Title and text Start this yields <style="Title">Start</style>.
                    newText = "<style=\"" + textMeshProStyleName + "\">" + newText + "</style>";
                }

                if (textField != null)
                {
                    textField.text = newText;
                }
                if (optionalTextField != null)
                {
                    optionalTextField.text = newText;
                }
                return;
            }
            // On failure the shown text stays unchanged and is logged; the earlier guard ensures
            // at least one of the two fields is non-null here.
            Debug.LogError("Cannot update text of GameObject \"" + gameObject.name + "\" with value: " + (textField != null ? textField : optionalTextField).text);
        }
        #endregion
    }
}
