using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PelteRel.Rex.Localization
{
    /// <summary>
    /// Maps between SystemLanguage values and the two-letter codes used as localization file names
    /// under the Resources folder.
    /// </summary>
    public static class LocalizationUtility
    {
        /// <summary>
        ///     Returns the two letter language code given the "SystemLanguage" value.
        ///     If useEnglishAsDefault = false, then it returns an empty string if the language is not found.
        /// </summary>
        /// <param name="language">SystemLanguage</param>
        /// <param name="useEnglishAsDefault">Use English as default two letter code</param>
        /// <returns>two letter language code, en, fr, etc.</returns>
        public static string GetLanguageInTwoLetterCode(SystemLanguage language, bool useEnglishAsDefault = true)
        {
            // Languages missing from the table, such as Unknown, map to "en" by default. Otherwise
            // they map to an empty string, which GetAllSupportedLocalizations skips.
            if (!twoLetterCodes.ContainsKey(language))
            {
                if (useEnglishAsDefault)
                {
                    language = SystemLanguage.English;
                }
                else
                {
                    return string.Empty;
                }
            }

            return twoLetterCodes[language];
        }

        /// <summary>
        ///     Returns the SystemLanguage value from the given two letter code.
        ///     It returns SystemLanguage.Unknown if it cannot find a match.
        /// </summary>
        /// <param name="twoLetterCode">two letter language code, en, fr, etc.</param>
        /// <returns>SystemLanguage</returns>
        public static SystemLanguage GetLanguageFromTwoLetterCode(string twoLetterCode)
        {
            // Matching is case sensitive, so "EN" yields Unknown.
            if (!twoLetterCodes.ContainsValue(twoLetterCode))
            {
                return SystemLanguage.Unknown;
            }

            // Every code in the table is unique, so First finds the only match.
            return twoLetterCodes.First(x => x.Value.Equals(twoLetterCode)).Key;
        }

        /// <summary>
        ///     This method adjusts difference names between unity system language and the current language
        /// </summary>
        public static string SystemLanguageToLocalization(SystemLanguage systemLanguage)
        {
            // Only German gets a native name; every other language returns its enum name, so
            // French gives "French".
            switch (systemLanguage)
            {
                case SystemLanguage.German:
                    return "Deutsch";
                default:
                    return systemLanguage.ToString();
            }
        }

        /// <summary>
        /// Codes must match the YAML file names exactly because they are passed to Resources.Load.
        /// A language without an entry can never be loaded, even if its file exists.
        /// </summary>
        private static Dictionary<SystemLanguage, string> twoLetterCodes = new Dictionary<SystemLanguage, string>
        {
            {SystemLanguage.Afrikaans, "af"}
            , {SystemLanguage.Arabic, "ar"}
            , {SystemLanguage.Basque, "eu"}
            , {SystemLanguage.Belarusian, "by"}
            , {SystemLanguage.Bulgarian, "bg"}
            , {SystemLanguage.Catalan, "ca"}
            , {SystemLanguage.Chinese, "zh"}
            , {SystemLanguage.Czech, "cs"}
            , {SystemLanguage.Danish, "da"}
            , {SystemLanguage.Dutch, "nl"}
            , {SystemLanguage.English, "en"}
            , {SystemLanguage.Estonian, "et"}
            , {SystemLanguage.Faroese, "fo"}
            , {SystemLanguage.Finnish, "fi"}
            , {SystemLanguage.French, "fr"}
            , {SystemLanguage.German, "de"}
            , {SystemLanguage.Greek, "el"}
            , {SystemLanguage.Hebrew, "iw"}
            , {SystemLanguage.Hungarian, "hu"}
            , {SystemLanguage.Icelandic, "is"}
            , {SystemLanguage.Indonesian, "in"}
            , {SystemLanguage.Italian, "it"}
            , {SystemLanguage.Japanese, "ja"}
            , {SystemLanguage.Korean, "ko"}
            , {SystemLanguage.Latvian, "lv"}
            , {SystemLanguage.Lithuanian, "lt"}
            , {SystemLanguage.Norwegian, "no"}
            , {SystemLanguage.Polish, "pl"}
            , {SystemLanguage.Portuguese, "pt"}
            , {SystemLanguage.Romanian, "ro"}
            , {SystemLanguage.Russian, "ru"}
            , {SystemLanguage.SerboCroatian, "sh"}
            , {SystemLanguage.Slovak, "sk"}
            , {SystemLanguage.Slovenian, "sl"}
            , {SystemLanguage.Spanish, "es"}
            , {SystemLanguage.Swedish, "sv"}
            , {SystemLanguage.Thai, "th"}
            , {SystemLanguage.Turkish, "tr"}
            , {SystemLanguage.Ukrainian, "uk"}
            , {SystemLanguage.Vietnamese, "vi"}
        };
    }
}
