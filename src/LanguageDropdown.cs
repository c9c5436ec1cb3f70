/*
 * Fills a TMP dropdown with every supported language once the event that all scenes have loaded
 * fires. It sorts the entries by their shown text and preselects the current language. The option
 * objects serve as dictionary keys, so when the user picks an entry, OnLanguageChanged finds the
 * language through the chosen option, applies it and stores it in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Localization;

[RequireComponent(typeof(TMP_Dropdown))]
public class LanguageDropdown : MonoBehaviour
{
    private TMP_Dropdown dropdown;
    /// <summary>
    /// Keyed by the OptionData instance rather than its text, so the lookup still works after the
    /// options are reordered.
    /// </summary>
    private Dictionary<TMP_Dropdown.OptionData, SystemLanguage> optionToSystemLanguageMapping
        = new Dictionary<TMP_Dropdown.OptionData, SystemLanguage>();

    private void Awake()
    {
        EventManager.StartListening(
            AppStatus.AllScenesLoaded.GetEventID(),
            () =>
            {
                dropdown = GetComponent<TMP_Dropdown>();
                dropdown.options.Clear();

                TMP_Dropdown.OptionData selectedOption = null;

                // Add all available localization options to the dropdown
                foreach (SystemLanguage systemLanguage in Localization.Instance.GetAllSupportedLocalizations())
                {
                    TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(
                        LocalizationUtility.SystemLanguageToLocalization(systemLanguage)
                    );

                    if (systemLanguage.Equals(Localization.Instance.CurrentLanguage))
                    {
                        selectedOption = option;
                    }

                    optionToSystemLanguageMapping.Add(option, systemLanguage);
                    dropdown.options.Add(option);
                }

                // Sorting moves entries, so the preselected index is looked up afterwards by
                // reference; e.g. if the current language was added first but sorts third, value
                // becomes 2.
                dropdown.options = dropdown.options.OrderBy(o => o.text).ToList();

                if (selectedOption != null)
                {
                    dropdown.value = dropdown.options.IndexOf(selectedOption);
                }

                dropdown.RefreshShownValue();
            }
        );
    }

    public void OnLanguageChanged(int selected)
    {
        SystemLanguage selectedLanguage = optionToSystemLanguageMapping[dropdown.options[selected]];
        Localization.Instance.SetLocalization(selectedLanguage);

        // Store the selected language locally
        PlayerPrefs.SetInt("REXVIEW_SAVED_LANGUAGE", (int)Localization.Instance.CurrentLanguage);
        PlayerPrefs.Save();
    }
}
