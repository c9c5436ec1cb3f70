using System;
using YamlDotNet.Core;
using YamlDotNet.Serialization;


namespace YamlDotNet.Serialization {
    /// <summary>
    /// Only properties can carry this attribute; YamlIgnore also accepts fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class YamlMemberAttribute : Attribute {
        public YamlMemberAttribute()
        {
            // Any leaves the choice of scalar style to the emitter unless a style is set.
            ScalarStyle = ScalarStyle.Any;
            ApplyNamingConventions = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor so ScalarStyle and ApplyNamingConventions keep
        /// their defaults.
        /// </summary>
        public YamlMemberAttribute(Type serializeAs)
            : this()
        {
            SerializeAs = serializeAs;
        }

        /// <summary>
        /// Determines if this member should be serialized/deserialized as another type. 
        /// This member must be assignable from the given values.
        /// </summary>
        public Type SerializeAs { get; set; }

        /// <summary>
        /// The order in which the member is serialized. Default is 0; Lower values are serialized first.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Override member's name and don't use <see cref="INamingConvention"/> on it.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Apply <see cref="INamingConvention"/> on Alias.
        /// </summary>
        public bool ApplyNamingConventions { get; set; }

        /// <summary>
        /// Specify the style of the scalar when serializing a string value.
        /// </summary>
        public ScalarStyle ScalarStyle { get; set; }
    }
}
