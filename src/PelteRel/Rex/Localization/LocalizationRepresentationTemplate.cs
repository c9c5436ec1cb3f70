using UnityEngine;

namespace PelteRel.Rex.Localization
{
    /// <summary>
    /// This class serves as a Template only and is not actively used
    /// </summary>
    public class LocalizationRepresentationTemplate
    {
        /// <summary>
        /// Mirrors the expected YAML shape: one top-level key per category, each holding string
        /// texts.
        /// </summary>
        public DummyClass1 Button { get; set; }
        public DummyClass2 TextBox { get; set; }
    }

    public class DummyClass1
    {
        public string One { get; set; }
        public string Two { get; set; }
    }

    public class DummyClass2
    {
        public string One { get; set; }
    }
}
