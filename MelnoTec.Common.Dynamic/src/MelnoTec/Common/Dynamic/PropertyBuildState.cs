namespace MelnoTec.Common.Dynamic
{
    /// <summary>
    /// Holds the builders of one property while its class is being emitted. <see cref="Builder"/>
    /// is the accessor method whose body is being written, first the get and then the set method.
    /// </summary>
    public class PropertyBuildState
    {
        internal PropertyBuildState(ClassBuildState classBuilder, System.Reflection.Emit.FieldBuilder field)
        {
            ClassBuilder = classBuilder;
            Field = field;
        }

        public ClassBuildState ClassBuilder { get; private set; }

        /// <summary>Gets the field that holds the property's value.</summary>
        public System.Reflection.Emit.FieldBuilder Field { get; private set; }

        /// <summary>Gets the accessor method being built.</summary>
        public System.Reflection.Emit.MethodBuilder Builder { get; internal set; }
    }
}
