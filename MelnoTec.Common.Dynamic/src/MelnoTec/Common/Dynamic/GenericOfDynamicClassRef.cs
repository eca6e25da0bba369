using System.Linq;

namespace MelnoTec.Common.Dynamic
{
    /// <summary>
    /// Reference to a generic type whose type arguments may be dynamic classes, such as a list of
    /// a dynamic class.
    /// </summary>
    [System.Serializable]
    public class GenericOfDynamicClassRef : DynamicTypeRef
    {
        private System.Type m_genericType;
        private DynamicTypeRef[] m_arguments;

        /// <summary>Initializes a new instance of the <see cref="GenericOfDynamicClassRef"/> class.</summary>
        /// <param name="genericType">The generic type definition, for example typeof(List&lt;&gt;).</param>
        /// <param name="arguments">The type arguments.</param>
        public GenericOfDynamicClassRef(System.Type genericType, DynamicTypeRef[] arguments)
        {
            m_genericType = genericType;
            m_arguments = arguments;
        }

        internal override System.Type ResolveType(BuildState state)
        {
            return m_genericType.MakeGenericType(m_arguments.Select(a => a.ResolveType(state)).ToArray());
        }

        internal override string GetTypeKey(StringMap processed)
        {
            return m_genericType.FullName + "<" + string.Join(",", m_arguments.Select(a => a.GetTypeKey(processed))) + ">" + AdditionalHash;
        }
    }
}
