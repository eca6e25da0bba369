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
                // Only the argument count enters the signature, not the values, so two uses of one
                // constructor with different arguments give the same hash.
                hashCodeString += "(" + string.Join(",", Params.Select(p => "Object")) + ")";
            }
            return hashCodeString;
        }
    }
}
