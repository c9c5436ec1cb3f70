using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace PelteRel.Rex.Localization
{
    /// <summary>
    /// Loads the localized texts from the yaml files and maps it to objects.
    /// Use the 'CurrentLocalization' object to get the texts after loading was completed.
    /// You can try to get an updated list of all possible properties of the YAML file via the 'GetAllPropertyKeys()' method.
    /// WARNING: there is no graceful error handling implemented, this localization system only works after all necessary texts are correctly set!
    /// </summary>
    public class Localization
    {
        public delegate void OnLocalizationChangedDelegate();
        public delegate void OnErrorDelegate(string message);

        public event OnLocalizationChangedDelegate OnLocalizationChanged;

        public static readonly string ResourcesFolderName = "Localizations";
        private const string defaultFile = "en";
        private static Localization instance = null;

        private Localization()
        {
        }

        #region public methods

        public static Localization Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Localization();
                    instance.CurrentLanguage = SystemLanguage.English;
                    instance.CurrentLocalization = instance.GetLocalization(defaultFile);
                }
                return instance;
            }
        }

        public void UseSystemLanguage()
        {
            SetLocalization(Application.systemLanguage);
        }

        public void SetLocalization(
            SystemLanguage language = SystemLanguage.English)
        {
            string newFileName = LocalizationUtility.GetLanguageInTwoLetterCode(language);
            CurrentLocalization = GetLocalization(newFileName);

            if (OnLocalizationChanged != null)
            {
                OnLocalizationChanged();
            }
        }

        public List<PropertyMapping> GetAllPropertyKeys()
        {
            // allow editor to call method
            var editorCall = true;

            // always use the default language to check for properties
            var tempLocalization = GetLocalization(
                fileName: defaultFile,
                editorCall: editorCall
            );

            var allMappings = new List<PropertyMapping>();

            if (tempLocalization == null)
            {
                return allMappings;
            }

            // get all categories: each property is a different category
            PropertyInfo[] categories = tempLocalization.GetType().GetProperties();
            foreach (var cat in categories)
            {
                try
                {
                    // get all texts within a category
                    PropertyInfo[] texts = cat.GetValue(tempLocalization, null).GetType().GetProperties();
                    var entries = new List<string>();
                    foreach (var text in texts)
                    {
                        entries.Add(text.Name);
                    }
                    allMappings.Add(new PropertyMapping(cat.Name, entries));
                }

                // YAML file does not match with representation
                catch (NullReferenceException)
                {
                    Debug.LogError(this.GetType().Name + ": Each category must have at least one text defined");
                    TriggerErrorEvent("Category without text found");
                }
            }

            return allMappings;
        }

        public bool GetPropertyValue(string parent, string child, out string text)
        {
            if (CurrentLocalization == null)
            {
                // this should never happen, since a default localization must always be present, so using the default one
                CurrentLocalization = GetLocalization(
                    fileName: defaultFile,
                    usingDefault: true
                );
            }
            text = string.Empty;

            PropertyInfo propertyRef            = CurrentLocalization.GetType().GetProperty(parent);
            object       categoryObject         = propertyRef?.GetValue(CurrentLocalization, null);
            PropertyInfo textRef                = propertyRef?.GetValue(CurrentLocalization, null)?.GetType().GetProperty(child);
            object       localizedTextObject    = textRef?.GetValue(categoryObject, null);

            // YAML file does not match with representation
            if (localizedTextObject == null)
            {
                Debug.LogError(this.GetType().Name + ": Object was not found in YAML file, does it match your representation?");
                TriggerErrorEvent("YAML and representation do not match");
                return false;
            }

            text = localizedTextObject.ToString();
            return true;
        }
        #endregion

        #region helper methods

        private void TriggerErrorEvent(string guiAlert)
        {
            if (OnError != null)
            {
                OnError(guiAlert);
            }
        }

        public SystemLanguage CurrentLanguage { get; private set; }

        public event OnErrorDelegate OnError;

        public LocalizationRepresentation CurrentLocalization { get; private set; }

        /// <summary>
        ///     Get a list of localization files corresponding to the supported languages in the system interface.
        /// </summary>
        /// <returns>All localization files available for all supported languages</returns>
        public List<SystemLanguage> GetAllSupportedLocalizations()
        {
            var ret = new List<SystemLanguage>();
            var originalValues = Enum.GetValues(typeof(SystemLanguage)).Cast<SystemLanguage>();
            foreach (var supported in originalValues)
            {
                var file = LocalizationUtility.GetLanguageInTwoLetterCode(supported, false);
                if (string.IsNullOrEmpty(file))
                {
                    continue;
                }
                var localizationFile = Resources.Load(Path.Combine(ResourcesFolderName, file)) as TextAsset;
                if (localizationFile != null)
                {
                    ret.Add(supported);
                }
            }

            return ret;
        }

        private LocalizationRepresentation GetLocalization(string fileName, bool usingDefault = false, bool editorCall = false)
        {
            var localizationFile = Resources.Load(Path.Combine(ResourcesFolderName, fileName)) as TextAsset;
            if (localizationFile == null)
            {
                if (!usingDefault)
                {
                    Debug.LogError(this.GetType().Name + ": No Localization for " + fileName + " found, using default en");
                    TriggerErrorEvent("No Localization found, using default");
                    return GetLocalization(
                        fileName: defaultFile,
                        usingDefault: true
                    );
                }
                else
                {
                    Debug.LogError(this.GetType().Name + ": No Localization for " + fileName + " (should be default) found");
                    TriggerErrorEvent("No Localization found, see console");
                    return null;
                }
            }

            if (!editorCall) CurrentLanguage = LocalizationUtility.GetLanguageFromTwoLetterCode(fileName);

            var input = new StringReader(localizationFile.text);
            var deserializerBuilder = new DeserializerBuilder();
            deserializerBuilder.WithNamingConvention(new PascalCaseNamingConvention());
            var deserializer = deserializerBuilder.Build();

            try
            {
                return deserializer.Deserialize<LocalizationRepresentation>(input);

            }
            catch (YamlException e)
            {
                // seems to be in parsing the YAML file
                if (e.InnerException == null)
                {
                    Debug.LogError(this.GetType().Name + ": YAML file cannot be parsed, is it valid?");
                    if (editorCall)
                    {
                        TriggerErrorEvent("YAML file cannot be parsed");
                    }
                }

                // probably it cannot be mapped to class with given representation
                else
                {
                    Debug.LogError(this.GetType().Name + ": " + e.InnerException.Message + " in YAML file. Does it match with your representation?");
                    if (editorCall)
                    {
                        TriggerErrorEvent("YAML and Representation might not match, see console");
                    }
                }
            }
            return null;
        }
        #endregion

        #region support classes
        /// <summary>
        /// Only used to supply methods with the possible properties in the YAML file.
        /// </summary>
        public class PropertyMapping
        {
            public PropertyMapping(string category, List<string> texts)
            {
                Category = category;
                Texts = texts;
            }
            public string Category { get; private set; }
            public List<string> Texts { get; private set; }
        }
        #endregion
    }
}
