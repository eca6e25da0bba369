/*
 * Describes a class to emit, with its name prefix, base class, interfaces, attributes, fields and
 * properties, and derives the generated class name from that description. AppendDefinition writes
 * a canonical text of the class into a shared map keyed by name prefix. The dynamic class
 * references call back into it through GetTypeKey, which adds each dynamic class it reaches.
 * ComputeSignatureHash joins those entries in key order and takes their SHA-1, so the name changes
 * whenever this class or any class it reaches changes.
 */
using System.Linq;

namespace MelnoTec.Common.Dynamic
{
    /// <summary>Describes a class to be implemented.</summary>
    [System.Serializable]
    public class DynamicClassInfo
    {
        public System.Collections.Generic.List<DynamicAttribute> Attributes { get; } = new System.Collections.Generic.List<DynamicAttribute>();

        public DynamicClassInfo(string namePrefix, DynamicTypeRef baseClass = null, params DynamicTypeRef[] interfaces)
        {
            NamePrefix = namePrefix;
            Fields = new System.Collections.Generic.List<DynamicFieldInfo>();
            Properties = new System.Collections.Generic.List<DynamicPropertyInfo>();
            BaseClassType = baseClass;
            Interfaces = interfaces;
        }

        /// <summary>A null base type means no base class.</summary>
        public DynamicClassInfo(string namePrefix, DynamicClassInfo baseType) : this(namePrefix, baseType == null ? null : new DynamicClassRef(baseType))
        {

        }

        /// <summary>Base class and interfaces given as existing types.</summary>
        public DynamicClassInfo(string namePrefix, System.Type baseClass, System.Type[] interfaces) : this(namePrefix, new KnownTypeRef(baseClass), interfaces.Select(i => new KnownTypeRef(i)).ToArray())
        {
        }

        public string NamePrefix { get; }

        /// <summary>The base class to be implemented.</summary>
        public DynamicTypeRef BaseClassType { get; }
        public DynamicTypeRef[] Interfaces { get; }

        /// <summary>List of fields to be added.</summary>
        public System.Collections.Generic.List<DynamicFieldInfo> Fields { get; }

        /// <summary>List of properties to be added.</summary>

        public System.Collections.Generic.List<DynamicPropertyInfo> Properties { get; }

        /// <summary>
        /// For example, prefix "Order" gives "Order_" followed by the hex hash, and two identical
        /// definitions get the same name.
        /// </summary>
        public string ResultingClassName => NamePrefix + "_" + ComputeSignatureHash();

        internal string ComputeSignatureHash()
        {
            var processed = new StringMap();
            AppendDefinition(processed);
            var sb = new System.Text.StringBuilder();
            // The entries are sorted so the text and hash don't depend on the order in which
            // references were visited.
            foreach (var entry in processed.OrderBy(e => e.Key))
            {
                sb.AppendLine("<" + entry.Key + ">" + entry.Value + "</" + entry.Key + ">");
            }

            return UtilityFunctions.ToHexString(System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(sb.ToString())));
        }

        internal void AppendDefinition(StringMap processed)
        {
            // An already visited prefix returns at once, which ends recursion for self-referencing
            // or mutually referencing classes. Two classes that share a prefix count as one.
            if (processed.ContainsKey(NamePrefix))
            {
                return;
            }

            // The prefix is marked before its references are walked, which is what ends cycles.
            // The placeholder is replaced at the end.
            processed[NamePrefix] = null;
            var sb = new System.Text.StringBuilder();

            foreach (var attribute in Attributes)
            {
                sb.AppendLine("[" + attribute.BuildSignature() + "]");
            }

            sb.AppendLine(NamePrefix);
            // "$" stands for no base class.
            sb.AppendLine(BaseClassType?.GetTypeKey(processed) ?? "$");
            foreach (var iface in Interfaces ?? new DynamicTypeRef[0])
            {
                sb.AppendLine(":" + iface.GetTypeKey(processed));
            }
            // Fields and properties are sorted by name so declaration order doesn't change the
            // hash. Class attributes and interfaces keep their list order.
            foreach (var field in Fields.OrderBy(f => f.FieldName))
            {
                foreach (var attribute in field.Attributes)
                {
                    sb.AppendLine("[" + attribute.BuildSignature() + "]");
                }
                sb.AppendLine(field.FieldName + " " + field.FieldType.GetTypeKey(processed));
            }
            foreach (var property in Properties.OrderBy(f => f.PropertyName))
            {
                foreach (var attribute in property.Attributes)
                {
                    sb.AppendLine("[" + attribute.BuildSignature() + "]");
                }
                sb.AppendLine(property.PropertyName + (property.Virtual ? "*" : " ") + property.PropertyType.GetTypeKey(processed));
            }

            processed[NamePrefix] = sb.ToString();
        }
    }
}
