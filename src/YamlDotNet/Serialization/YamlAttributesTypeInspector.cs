/*
 * Wraps another type inspector and adjusts the properties it reports: properties carrying
 * YamlIgnore are dropped, a YamlMember attribute can override each remaining one's type, order,
 * scalar style and name, and the result is sorted by order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Serialization.TypeInspectors;


namespace YamlDotNet.Serialization {

    public sealed class YamlAttributesTypeInspector : TypeInspectorSkeleton {
        private readonly ITypeInspector innerTypeDescriptor;

        public YamlAttributesTypeInspector(ITypeInspector innerTypeDescriptor) {
            this.innerTypeDescriptor = innerTypeDescriptor;
        }

        public override IEnumerable<IPropertyDescriptor> GetProperties(Type type, object container) {
            return innerTypeDescriptor.GetProperties(type, container)
                .Where(p => p.GetCustomAttribute<YamlIgnoreAttribute>() == null)
                .Select(p => {
                    var d = new PropertyDescriptor(p);
                    var yamlMember = p.GetCustomAttribute<YamlMemberAttribute>();
                    if (yamlMember != null) {
                        // A null SerializeAs or Alias keeps the inner type or name, while Order
                        // and ScalarStyle are always copied, so their defaults 0 and Any apply
                        // when unset.
                        if (yamlMember.SerializeAs != null) {
                            d.TypeOverride = yamlMember.SerializeAs;
                        }
                        d.Order = yamlMember.Order;
                        d.ScalarStyle = yamlMember.ScalarStyle;
                        if (yamlMember.Alias != null) {
                            d.Name = yamlMember.Alias;
                        }
                    }
                    return (IPropertyDescriptor)d;
                })
                .OrderBy(p => p.Order);
        }
    }
}
