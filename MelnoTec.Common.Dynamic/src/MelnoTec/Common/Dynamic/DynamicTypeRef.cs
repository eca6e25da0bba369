namespace MelnoTec.Common.Dynamic
{
    /// <summary>
    /// Reference to a type used by a dynamic class: its base class, an interface, or the type of a
    /// field or property.
    /// </summary>
    [System.Serializable]
    public abstract class DynamicTypeRef
    {
        /// <summary>
        /// Gets or sets text appended to the type key, so that it enters the class signature hash.
        /// </summary>
        public string AdditionalHash { get; set; }

        /// <summary>
        /// Gives the type, building the dynamic classes it needs within the given build pass.
        /// </summary>
        internal abstract System.Type ResolveType(BuildState state);

        /// <summary>
        /// Gives the text that stands for this type in the class signature hash.
        /// </summary>
        internal abstract string GetTypeKey(StringMap processed);

        /// <summary>
        /// Lets a class description stand where a type reference is expected.
        /// </summary>
        public static implicit operator DynamicTypeRef(DynamicClassInfo info)
        {
            return new DynamicClassRef(info);
        }
    }
}
