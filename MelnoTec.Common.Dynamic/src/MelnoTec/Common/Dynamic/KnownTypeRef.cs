namespace MelnoTec.Common.Dynamic
{
    /// <summary>Reference to a type that exists already.</summary>
    [System.Serializable]
    public class KnownTypeRef : DynamicTypeRef
    {
        private System.Type m_type;

        /// <summary>Initializes a new instance of the <see cref="KnownTypeRef"/> class.</summary>
        /// <param name="type">The type.</param>
        public KnownTypeRef(System.Type type)
        {
            m_type = type;
        }

        internal override System.Type ResolveType(BuildState state)
        {
            return m_type;
        }

        internal override string GetTypeKey(StringMap processed)
        {
            return m_type.AssemblyQualifiedName + AdditionalHash;
        }
    }
}
