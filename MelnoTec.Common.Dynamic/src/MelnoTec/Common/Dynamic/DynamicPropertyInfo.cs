namespace MelnoTec.Common.Dynamic
{
    /// <summary>Describes a property to be added to a class.</summary>
    [System.Serializable]
    public class DynamicPropertyInfo
    {
        /// <summary>
        /// Attribute signatures are part of the class hash, so adding one produces a new type name.
        /// </summary>
        public System.Collections.Generic.List<DynamicAttribute> Attributes { get; } = new System.Collections.Generic.List<DynamicAttribute>();

        /// <summary>Initializes a new instance of the <see cref="DynamicPropertyInfo"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        public DynamicPropertyInfo(string name, DynamicTypeRef type)
        {
            PropertyName = name;
            PropertyType = type;
        }

        /// <summary>Initializes a new instance of the <see cref="DynamicPropertyInfo"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        public DynamicPropertyInfo(string name, System.Type type) : this(name, new KnownTypeRef(type))
        {
        }

        /// <summary>Initializes a new instance of the <see cref="DynamicPropertyInfo"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        public DynamicPropertyInfo(string name, DynamicClassInfo type) : this(name, new DynamicClassRef(type))
        {
        }

        /// <summary>Gets or sets the name of the property.</summary>
        /// <value>The name of the property.</value>
        public string PropertyName { get; set; }

        /// <summary>Gets or sets the type of the property.</summary>
        /// <value>The type of the property.</value>
        public DynamicTypeRef PropertyType { get; set; }

        /// <summary>Gets or sets a value indicating whether this instance is virtual.</summary>
        /// <value><c>true</c> if this instance is virtual; otherwise, <c>false</c>.</value>
        public bool Virtual { get; set; }

        /// <summary>
        /// Delegates cannot be serialized; after deserialization this is null.
        /// </summary>
        [System.NonSerialized]
        private System.Action<PropertyBuildState> createGetMethod;
        /// <summary>
        /// Gets or sets the method to create the get method. Use this method only, if special attributes have to be set at the method.
        /// </summary>
        public System.Action<PropertyBuildState> CreateGetMethod { get => createGetMethod; set => createGetMethod = value; }

        /// <summary>
        /// Delegates cannot be serialized; after deserialization this is null.
        /// </summary>
        [System.NonSerialized]
        private System.Action<PropertyBuildState> createSetMethod;
        /// <summary>
        /// Gets or sets the method to create the set method. Use this method only, if special attributes have to be set at the method.
        /// </summary>
        public System.Action<PropertyBuildState> CreateSetMethod { get => createSetMethod; set => createSetMethod = value; }

        /// <summary>
        /// Sets the method to create the get method. Use this only, if the method should only contain a fairly simple piece of code.
        /// </summary>
        public System.Action<System.Reflection.Emit.MethodBuilder, System.Type> CreateGetMethodBody
        { set { createGetMethod = value == null ? (System.Action<PropertyBuildState>)null : s => value(s.Builder, s.ClassBuilder.TypeBuilder); } get { return null; } }

        /// <summary>
        /// Sets the method to create the set method. Use this only, if the method should only contain a fairly simple piece of code.
        /// </summary>
        public System.Action<System.Reflection.Emit.MethodBuilder, System.Type> CreateSetMethodBody
        { set { createSetMethod = value == null ? (System.Action<PropertyBuildState>)null : s => value(s.Builder, s.ClassBuilder.TypeBuilder); } get { return null; } }
    }
}
