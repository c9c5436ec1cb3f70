/*
 * Marks a field or property so YamlAttributesTypeInspector leaves it out.
 */
using System;


namespace YamlDotNet.Serialization {
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class YamlIgnoreAttribute : Attribute {}
}
