namespace MelnoTec.Common.Dynamic
{
    /// <summary>Reference to a dynamic type.</summary>
    [System.Serializable]
    public class DynamicClassRef : DynamicTypeRef
    {
        private DynamicClassInfo m_info;

        /// <summary>Initializes a new instance of the <see cref="DynamicClassRef"/> class.</summary>
        /// <param name="info">The info.</param>
        public DynamicClassRef(DynamicClassInfo info)
        {
            m_info = info;
        }

        internal override System.Type ResolveType(BuildState state)
        {
            // May start building the referenced class if it is not already built or in progress.
            return state.ResolveClassType(m_info);
        }

        internal override string GetTypeKey(StringMap processed)
        {
            // Registers the referenced class definition so that changes to it change the referring
            // class's hash.
            m_info.AppendDefinition(processed);
            return m_info.NamePrefix + AdditionalHash;
        }
    }
}
