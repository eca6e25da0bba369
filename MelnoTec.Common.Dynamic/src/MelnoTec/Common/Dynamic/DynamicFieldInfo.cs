namespace MelnoTec.Common.Dynamic
{
    /// <summary>Describes a field to be added to a class.</summary>
    [System.Serializable]
    public class DynamicFieldInfo
    {
        /// <summary>
        /// Attribute signatures are part of the class hash, so adding one produces a new type name.
        /// </summary>
        public System.Collections.Generic.List<DynamicAttribute> Attributes { get; } = new System.Collections.Generic.List<DynamicAttribute>();

        /// <summary>Initializes a new instance of the <see cref="DynamicFieldInfo"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        public DynamicFieldInfo(string name, DynamicTypeRef type)
        {
            FieldName = name;
            FieldType = type;
        }

        /// <summary>Initializes a new instance of the <see cref="DynamicFieldInfo"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        public DynamicFieldInfo(string name, System.Type type) : this(name, new KnownTypeRef(type))
        {
        }

        /// <summary>Initializes a new instance of the <see cref="DynamicFieldInfo"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        public DynamicFieldInfo(string name, DynamicClassInfo type) : this(name, new DynamicClassRef(type))
        {
        }

        /// <summary>Gets or sets the name of the field.</summary>
        /// <value>The name of the field.</value>
        public string FieldName { get; set; }

        /// <summary>Gets or sets the type of the field.</summary>
        /// <value>The type of the field.</value>
        public DynamicTypeRef FieldType { get; set; }

        /// <summary>Gets or sets a value indicating whether this instance is private.</summary>
        /// <value><c>true</c> if this instance is private; otherwise, <c>false</c>.</value>
        public bool Private { get; set; }
    }
}
