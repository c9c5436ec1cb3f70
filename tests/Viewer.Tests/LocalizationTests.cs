/*
 * Tests the Localization singleton and LocalizationUtility: loading the shipped English and German
 * texts, falling back to English, checking that no text is left empty, and mapping languages to
 * two-letter codes and back. Tests that switch language reset the engine first and set English
 * again in finally, because the singleton's current language is shared with every other test in
 * the Engine collection. CollectMissing walks the text tree by reflection to find gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PelteRel.Rex.Localization;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    [Collection("Engine")]
    public class LocalizationTests
    {
        /// <summary>
        /// The property reads Localization.Instance on every access, so it always uses the instance
        /// that exists after Engine.Reset.
        /// </summary>
        private static Localization Loc => Localization.Instance;

        [Fact]
        public void LoadsShippedLanguagesAndFallsBackToEnglish()
        {
            Engine.Reset();
            int changed = 0;
            var errors = new List<string>();
            // Counts change notifications. Each of the six SetLocalization calls below must raise
            // exactly one, including those that fall back: German, English, then German plus the
            // fallback for each of French and Unknown, which makes 6.
            Localization.OnLocalizationChangedDelegate onChanged = () => changed++;
            // Collects error messages. A language that has a code but no file must report one.
            Localization.OnErrorDelegate onError = errors.Add;
            Loc.OnLocalizationChanged += onChanged;
            Loc.OnError += onError;
            try
            {
                Loc.SetLocalization(SystemLanguage.German);
                Assert.Equal(SystemLanguage.German, Loc.CurrentLanguage);
                Assert.Equal("Einstellungen", Loc.CurrentLocalization.MainMenu.ButtonSettings);
                // A lookup by section name and property name, given as strings, must reach the
                // same German texts.
                Assert.True(Loc.GetPropertyValue("SubMenuTitles", "Help", out string help));
                Assert.Equal("Hilfe", help);
                Assert.Empty(errors);

                Loc.SetLocalization(SystemLanguage.English);
                Assert.Equal(SystemLanguage.English, Loc.CurrentLanguage);
                Assert.Equal("Settings", Loc.CurrentLocalization.MainMenu.ButtonSettings);

                // French has a code but no file; Unknown has no code at all: both end up in English.
                foreach (var language in new[] { SystemLanguage.French, SystemLanguage.Unknown })
                {
                    // German is set first each time, so the check proves the app switched back to
                    // English rather than English simply staying.
                    Loc.SetLocalization(SystemLanguage.German);
                    Loc.SetLocalization(language);
                    Assert.Equal(SystemLanguage.English, Loc.CurrentLanguage);
                    Assert.Equal("Settings", Loc.CurrentLocalization.MainMenu.ButtonSettings);
                }
                Assert.Single(errors); // only French had to fall back
                Assert.Equal(6, changed);
            }
            finally
            {
                // Handlers are removed and English is restored even when an assertion fails, so
                // the shared singleton does not carry this test's state into other tests.
                Loc.OnLocalizationChanged -= onChanged;
                Loc.OnError -= onError;
                Loc.SetLocalization(SystemLanguage.English);
            }
        }

        [Fact]
        public void SupportedLocalizationsAreExactlyEnglishAndGerman()
        {
            Engine.Reset();
            // The list is sorted so the check does not depend on the order in which it is
            // returned.
            Assert.Equal(new[] { SystemLanguage.English, SystemLanguage.German },
                Loc.GetAllSupportedLocalizations().OrderBy(l => l).ToArray());
        }

        [Fact]
        public void EveryTextIsSetInBothLanguages()
        {
            Engine.Reset();
            try
            {
                foreach (var language in new[] { SystemLanguage.English, SystemLanguage.German })
                {
                    Loc.SetLocalization(language);
                    Assert.Equal(language, Loc.CurrentLanguage);
                    var missing = new List<string>();
                    // The walk starts from the declared root type, so every property path of
                    // LocalizationRepresentation is checked even where the loaded value is null.
                    CollectMissing(Loc.CurrentLocalization, typeof(LocalizationRepresentation), "", missing);
                    Assert.True(missing.Count == 0, language + " misses: " + string.Join(", ", missing));

                    // Texts the code fills in keep their placeholders.
                    var settings = Loc.CurrentLocalization.SubMenuSettings;
                    // The code fills these placeholders at run time, so a translation that drops
                    // one would show no size or no user name.
                    Assert.Contains("%SIZE%", settings.ButtonDeleteCache);
                    Assert.Contains("%USERNAME%", settings.LabelLoggedInAs);
                }
            }
            finally
            {
                Loc.SetLocalization(SystemLanguage.English);
            }
        }

        /// <summary>
        /// Recursively collects the dotted paths of texts that are null or whitespace. Properties
        /// come from the declared type and values from the runtime object. A null section is
        /// recorded and still walked with a null value, so every text under it is listed too. For
        /// example, an empty MainMenu.ButtonSettings adds "MainMenu.ButtonSettings".
        /// </summary>
        private static void CollectMissing(object value, Type type, string path, List<string> missing)
        {
            foreach (PropertyInfo property in type.GetProperties())
            {
                // The null-conditional makes child null for every property below a missing
                // section, instead of throwing.
                object child = value?.GetType().GetProperty(property.Name).GetValue(value);
                string name = path + property.Name;
                if (property.PropertyType == typeof(string))
                {
                    if (string.IsNullOrWhiteSpace((string)child)) missing.Add(name);
                }
                else
                {
                    if (child == null) missing.Add(name);
                    CollectMissing(child, property.PropertyType, name + ".", missing);
                }
            }
        }

        [Fact]
        public void LanguageCodesMapBothWays()
        {
            Assert.Equal("en", LocalizationUtility.GetLanguageInTwoLetterCode(SystemLanguage.English));
            Assert.Equal("de", LocalizationUtility.GetLanguageInTwoLetterCode(SystemLanguage.German));
            // Unknown defaults to English unless the second argument is false, in which case the
            // code is empty.
            Assert.Equal("en", LocalizationUtility.GetLanguageInTwoLetterCode(SystemLanguage.Unknown));
            Assert.Equal(string.Empty, LocalizationUtility.GetLanguageInTwoLetterCode(SystemLanguage.Unknown, false));

            Assert.Equal(SystemLanguage.German, LocalizationUtility.GetLanguageFromTwoLetterCode("de"));
            // The lookup is case-sensitive, so an upper-case code is not recognised.
            Assert.Equal(SystemLanguage.Unknown, LocalizationUtility.GetLanguageFromTwoLetterCode("EN"));
            Assert.Equal(SystemLanguage.Unknown, LocalizationUtility.GetLanguageFromTwoLetterCode("xx"));

            // Every language with a code maps back to itself, so no two languages share a code.
            foreach (SystemLanguage language in Enum.GetValues(typeof(SystemLanguage)))
            {
                // Languages without a code are skipped; every other language must map back to
                // itself.
                string code = LocalizationUtility.GetLanguageInTwoLetterCode(language, false);
                if (code.Length > 0)
                {
                    Assert.Equal(language, LocalizationUtility.GetLanguageFromTwoLetterCode(code));
                }
            }

            // Display names are given in each language's own words.
            Assert.Equal("Deutsch", LocalizationUtility.SystemLanguageToLocalization(SystemLanguage.German));
            Assert.Equal("English", LocalizationUtility.SystemLanguageToLocalization(SystemLanguage.English));
        }
    }
}
