using System.Linq;

namespace MelnoTec.Common.Dynamic
{
    /// <summary>
    /// Describes an attribute to be added to a type, a field or a property.
    /// </summary>
    [System.Serializable]
    public class DynamicAttribute
    {
        public System.Collections.Generic.Dictionary<System.Reflection.PropertyInfo, object> PropertyValues { get; } = new System.Collections.Generic.Dictionary<System.Reflection.PropertyInfo, object>();

        public DynamicAttribute(System.Reflection.ConstructorInfo constructor, params object[] parameters)
        {
            Constructor = constructor;
            Params = parameters;
        }

        /// <summary>
        /// Gets the constructor.
        /// </summary>
        /// <value>The constructor.</value>
        public System.Reflection.ConstructorInfo Constructor { get; private set; }

        /// <summary>
        /// Gets the params.
        /// </summary>
        /// <value>The params.</value>
        public object[] Params { get; private set; }

        /// <summary>
        /// Builds the text for this attribute that goes into the class signature hash.
        /// </summary>
        internal string BuildSignature()
        {
            string hashCodeString = Constructor.DeclaringType.FullName;
            if (Params?.Length > 0)
            {
                // The argument types and values enter the signature, so two uses of one
                // constructor with different arguments give different hashes.
                hashCodeString += "(" + string.Join(",", Params.Select(FormatValue)) + ")";
            }
            if (PropertyValues.Count > 0)
            {
                hashCodeString += "{" + string.Join(",", PropertyValues
                    .OrderBy(kv => kv.Key.Name, System.StringComparer.Ordinal)
                    .Select(kv => kv.Key.Name + "=" + FormatValue(kv.Value))) + "}";
            }
            return hashCodeString;
        }

        private static string FormatValue(object value)
        {
            if (value == null)
                return "null";
            if (value is System.Array array)
                return "[" + string.Join(",", array.Cast<object>().Select(FormatValue)) + "]";
            return value.GetType().FullName + ":" + System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
