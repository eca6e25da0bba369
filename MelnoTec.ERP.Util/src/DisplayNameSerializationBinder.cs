/*
 * Json.NET binder that writes any type from this assembly carrying a DisplayNameAttribute under
 * that display name with no assembly name, and maps those names back when reading. The constructor
 * builds both lookup tables once by scanning the assembly. Other names go through
 * DefaultSerializationBinder and are accepted only if IsBindable passes, otherwise deserialization
 * fails with JsonSerializationException.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json.Serialization;

internal sealed class DisplayNameSerializationBinder : DefaultSerializationBinder
{
    private Dictionary<string, Type> typesByName;

    private Dictionary<Type, string> namesByType;

    public DisplayNameSerializationBinder()
    {
        IEnumerable<Type> displayNamedTypes = GetType().Assembly.GetTypes().Where(delegate (Type x)
        {
            // inherit: false means only attributes declared on the type itself count; a subclass
            // without its own DisplayName is not mapped.
            return x.GetCustomAttributes(inherit: false).Any((object a) => a is DisplayNameAttribute);
        });
        // ToDictionary throws ArgumentException if two types share a display name, so the
        // constructor fails.
        typesByName = displayNamedTypes.ToDictionary((Type x) => x.GetCustomAttributes(inherit: false).OfType<DisplayNameAttribute>()
            .First()
            .DisplayName, (Type x) => x);
        namesByType =
            typesByName.ToDictionary((KeyValuePair<string, Type> x) => x.Value, (KeyValuePair<string, Type> x) => x.Key);
    }

    public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        if (!namesByType.ContainsKey(serializedType))
        {
            base.BindToName(serializedType, out assemblyName, out typeName);
        }
        else
        {
            string displayName = namesByType[serializedType];
            assemblyName = null;
            typeName = displayName;
        }
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        // Display names are tried before any normal type resolution.
        if (typesByName.ContainsKey(typeName))
        {
            return typesByName[typeName];
        }

        Type type = base.BindToType(assemblyName, typeName);
        if (type == null || !IsBindable(type))
        {
            throw new Newtonsoft.Json.JsonSerializationException("Type '" + typeName + "' is not permitted.");
        }

        return type;
    }

    /// <summary>
    /// Arrays are checked by element type. Generic types need a definition from this assembly,
    /// Nullable&lt;&gt; or System.Collections.Generic, and every type argument must pass too.
    /// Example: List&lt;string&gt; passes because its definition is in System.Collections.Generic
    /// and string is allowed.
    /// </summary>
    private bool IsBindable(Type type)
    {
        if (type.IsArray)
        {
            return IsBindable(type.GetElementType());
        }

        if (type.IsGenericType)
        {
            Type definition = type.GetGenericTypeDefinition();
            bool definitionAllowed = definition.Assembly == GetType().Assembly
                || definition == typeof(Nullable<>)
                || definition.Namespace == "System.Collections.Generic";
            return definitionAllowed && type.GetGenericArguments().All(IsBindable);
        }

        // Any value type passes here, as do string, object and every type from this assembly.
        return type.IsPrimitive || type.IsEnum || type.IsValueType
            || type == typeof(string) || type == typeof(object)
            || type.Assembly == GetType().Assembly;
    }
}
