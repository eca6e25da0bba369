using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace MelnoTec.Common.Dynamic
{
    /// <summary>
    /// Builds the classes described by <see cref="DynamicClassInfo"/> with Reflection.Emit, one
    /// dynamic assembly per factory name, and keeps each finished type under its
    /// <see cref="DynamicClassInfo.ResultingClassName"/> so that an equal description gives the
    /// same type again.
    /// </summary>
    public class DynamicTypeFactory
    {
        /// <summary>
        /// This dictionary lives for the whole process, and no factory is ever removed. Each
        /// factory keeps its assembly loaded.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, DynamicTypeFactory> factories = new System.Collections.Generic.Dictionary<string, DynamicTypeFactory>();

        private readonly ModuleBuilder m_module;
        private readonly System.Collections.Generic.Dictionary<string, System.Type> types = new System.Collections.Generic.Dictionary<string, System.Type>();

        private DynamicTypeFactory(string name)
        {
            // A Run assembly exists in memory only and cannot be unloaded.
            var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
            m_module = assembly.DefineDynamicModule(name);
        }

        /// <summary>
        /// Gets the factory of the given name, created on first use.
        /// </summary>
        public static DynamicTypeFactory GetDynamicTypeFactory(string name)
        {
            lock (factories)
            {
                DynamicTypeFactory factory;
                if (!factories.TryGetValue(name, out factory))
                {
                    factory = new DynamicTypeFactory(name);
                    factories[name] = factory;
                }
                return factory;
            }
        }

        /// <summary>
        /// The finished types, keyed by resulting class name.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Type> Types => types;

        /// <summary>
        /// Gives the type for the description, building it and every dynamic class it refers to
        /// unless they were built before.
        /// </summary>
        public System.Type CreateDynamicType(DynamicClassInfo info)
        {
            // The whole build holds the lock, so two threads asking for the same description
            // cannot define the same class name twice in the module.
            lock (types)
            {
                var state = new BuildState(this);
                state.ResolveClassType(info);
                foreach (var entry in state.Classes)
                {
                    CreateType(state, entry.Key, entry.Value);
                }
                return types[info.ResultingClassName];
            }
        }

        /// <summary>
        /// Creates the class after its base class when that is built in the same pass.
        /// </summary>
        private void CreateType(BuildState state, string key, ClassBuildState classState)
        {
            // This skips classes built earlier, including those just built as a base further up
            // this loop.
            if (types.ContainsKey(key))
            {
                return;
            }
            // A TypeBuilder's base must be created before the class itself, so the recursion walks
            // up the base chain first. When the base is not from this pass, the default pair has a
            // null Value.
            var parent = state.Classes.FirstOrDefault(c => c.Value.TypeBuilder == classState.TypeBuilder.BaseType);
            if (parent.Value != null)
            {
                CreateType(state, parent.Key, parent.Value);
            }
            types[key] = classState.TypeBuilder.CreateType();
        }

        /// <summary>
        /// Defines the class with its constructor, base class, interfaces, attributes, fields and
        /// properties. It is registered in the build state before any referenced type is
        /// resolved, so classes that refer to each other share one TypeBuilder each.
        /// </summary>
        internal void BuildClass(BuildState state, DynamicClassInfo info)
        {
            // Class names must be unique within the factory's module; defining a name again
            // throws.
            var typeBuilder = m_module.DefineType(info.ResultingClassName, TypeAttributes.Public | TypeAttributes.Class);
            var classState = new ClassBuildState(state, info, typeBuilder);
            classState.Constructor = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, System.Type.EmptyTypes);
            // The class is registered before its base, fields and properties are resolved. A
            // reference back to it then finds this builder instead of defining it again.
            state.Classes[info.ResultingClassName] = classState;

            var baseType = info.BaseClassType?.ResolveType(state) ?? typeof(object);
            typeBuilder.SetParent(baseType);
            var baseClassState = state.Classes.Values.FirstOrDefault(c => c.TypeBuilder == baseType);
            // A base still under construction cannot answer GetConstructor, so its emitted
            // constructor is taken from the build state.
            ConstructorInfo baseConstructor = baseClassState != null
                ? baseClassState.Constructor
                : baseType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            var il = classState.Constructor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, baseConstructor);
            il.Emit(OpCodes.Ret);

            foreach (var interfaceType in info.Interfaces)
            {
                typeBuilder.AddInterfaceImplementation(interfaceType.ResolveType(state));
            }
            foreach (var attribute in info.Attributes)
            {
                typeBuilder.SetCustomAttribute(CreateAttribute(attribute));
            }

            foreach (var field in info.Fields)
            {
                var fieldBuilder = typeBuilder.DefineField(field.FieldName, field.FieldType.ResolveType(state), field.Private ? FieldAttributes.Private : FieldAttributes.Public);
                foreach (var attribute in field.Attributes)
                {
                    fieldBuilder.SetCustomAttribute(CreateAttribute(attribute));
                }
                classState.Fields[field.FieldName] = new FieldBuildState(fieldBuilder);
            }

            foreach (var property in info.Properties)
            {
                var propertyType = property.PropertyType.ResolveType(state);
                var propertyBuilder = typeBuilder.DefineProperty(property.PropertyName, PropertyAttributes.None, propertyType, null);
                foreach (var attribute in property.Attributes)
                {
                    propertyBuilder.SetCustomAttribute(CreateAttribute(attribute));
                }
                // The backing field is named the way C# names auto-property fields. The angle
                // brackets keep it out of reach by name from C#.
                var propertyState = new PropertyBuildState(classState, typeBuilder.DefineField("<" + property.PropertyName + ">k__BackingField", propertyType, FieldAttributes.Private));
                classState.Properties[property.PropertyName] = propertyState;

                // Only virtual accessors can implement an interface property, so a property that
                // satisfies an interface needs Virtual set.
                var methodAttributes = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | (property.Virtual ? MethodAttributes.Virtual : 0);
                // Builder is reused: it holds the getter while the get callback emits and the
                // setter while the set callback emits. A callback must emit at once and must not
                // keep the reference.
                propertyState.Builder = typeBuilder.DefineMethod("get_" + property.PropertyName, methodAttributes, propertyType, System.Type.EmptyTypes);
                (property.CreateGetMethod ?? EmitGetMethod)(propertyState);
                propertyBuilder.SetGetMethod(propertyState.Builder);

                propertyState.Builder = typeBuilder.DefineMethod("set_" + property.PropertyName, methodAttributes, null, new[] { propertyType });
                (property.CreateSetMethod ?? EmitSetMethod)(propertyState);
                propertyBuilder.SetSetMethod(propertyState.Builder);
            }
        }

        private static void EmitGetMethod(PropertyBuildState state)
        {
            var il = state.Builder.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, state.Field);
            il.Emit(OpCodes.Ret);
        }

        private static void EmitSetMethod(PropertyBuildState state)
        {
            var il = state.Builder.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, state.Field);
            il.Emit(OpCodes.Ret);
        }

        private static CustomAttributeBuilder CreateAttribute(DynamicAttribute attribute)
        {
            // Keys and Values of one dictionary enumerate in the same order, which pairs each
            // property name with its value.
            return new CustomAttributeBuilder(attribute.Constructor, attribute.Params, attribute.PropertyValues.Keys.ToArray(), attribute.PropertyValues.Values.ToArray());
        }
    }
}
