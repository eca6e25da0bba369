namespace MelnoTec.Common.Dynamic
{
    /// <summary>
    /// Reference to an array of a dynamic type.
    /// </summary>
    [System.Serializable]
    public class ArrayOfDynamicClassRef : DynamicTypeRef
    {
        private DynamicClassInfo m_info;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayOfDynamicClassRef"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        public ArrayOfDynamicClassRef(DynamicClassInfo info)

        {
            m_info = info;
        }

        internal override System.Type ResolveType(BuildState state)
        {
            // The element class is resolved or built first, then wrapped as an array type.
            return state.ResolveClassType(m_info).MakeArrayType();
        }

        internal override string GetTypeKey(StringMap processed)
        {
            // The element class definition must be in the map so the hash reflects its content.
            m_info.AppendDefinition(processed);
            // "<>" keeps the array key distinct from the key of the plain class.
            return m_info.NamePrefix + "<>" + AdditionalHash;
        }
    }
}
