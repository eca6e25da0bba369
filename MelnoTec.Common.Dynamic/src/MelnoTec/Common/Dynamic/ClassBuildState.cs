/*
 * Holds the in-progress state of one class in a build pass: its description, the TypeBuilder
 * emitting it, the owning BuildState, and name-keyed maps of its fields and properties.
 */
namespace MelnoTec.Common.Dynamic
{
    public class ClassBuildState
    {
        internal ClassBuildState(BuildState parent, DynamicClassInfo classInfo, System.Reflection.Emit.TypeBuilder typeBuilder)
        {
            Parent = parent;
            ClassInfo = classInfo;
            TypeBuilder = typeBuilder;
        }

        public BuildState Parent { get; private set; }
        public DynamicClassInfo ClassInfo { get; private set; }

        /// <summary>
        /// BuildState.ResolveClassType returns this builder, so references to a class that is still
        /// being built resolve to it.
        /// </summary>
        public System.Reflection.Emit.TypeBuilder TypeBuilder { get; private set; }

        /// <summary>The parameterless constructor; classes derived from this one in the same pass call it.</summary>
        internal System.Reflection.Emit.ConstructorBuilder Constructor { get; set; }

        /// <summary>
        /// The getters return these same instances, so callers add entries to the dictionaries
        /// directly.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, FieldBuildState> fields = new System.Collections.Generic.Dictionary<string, FieldBuildState>();
        public System.Collections.Generic.Dictionary<string, FieldBuildState> Fields => fields;

        private readonly System.Collections.Generic.Dictionary<string, PropertyBuildState> properties = new System.Collections.Generic.Dictionary<string, PropertyBuildState>();
        public System.Collections.Generic.Dictionary<string, PropertyBuildState> Properties => properties;
    }
}
