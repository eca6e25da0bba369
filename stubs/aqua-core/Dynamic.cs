// Stand-in for aqua-core (not served by NuGet): Aqua.Dynamic, a property bag standing for an object
// (DynamicObject) and the mapper between object graphs and such bags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Aqua.TypeSystem;

namespace Aqua.Dynamic
{
    /// <summary>Named values of one object and, optionally, the description of its type.</summary>
    public class DynamicObject
    {
        public DynamicObject()
        {
        }

        public DynamicObject(Type type)
        {
            Type = type == null ? null : new TypeSystem.TypeInfo(type);
        }

        public TypeSystem.TypeInfo Type { get; set; }

        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        public object this[string name]
        {
            get => Properties.TryGetValue(name, out var v) ? v : null;
            set => Properties[name] = value;
        }
    }

    public class DynamicObjectMapperSettings
    {
        /// <summary>Map public fields too, not only properties.</summary>
        public bool WithPublicFields { get; set; }
    }

    public interface IDynamicObjectFactory
    {
        DynamicObject CreateDynamicObject(Type type, object source);
    }

    /// <summary>Says which types are kept as they are instead of being turned into a DynamicObject.</summary>
    public interface IIsKnownTypeProvider
    {
        bool IsKnownType(Type type);
    }

    /// <summary>Turns object graphs into DynamicObjects and back.</summary>
    public class DynamicObjectMapper
    {
        private readonly DynamicObjectMapperSettings m_settings;
        private readonly ITypeResolver m_typeResolver;
        private readonly ITypeMapper m_typeMapper;
        private readonly IDynamicObjectFactory m_factory;
        private readonly IIsKnownTypeProvider m_knownTypes;

        public DynamicObjectMapper(DynamicObjectMapperSettings settings = null, ITypeResolver typeResolver = null, ITypeMapper typeMapper = null, IDynamicObjectFactory dynamicObjectFactory = null, IIsKnownTypeProvider isKnownTypeProvider = null)
        {
            m_settings = settings ?? new DynamicObjectMapperSettings();
            m_typeResolver = typeResolver ?? new TypeResolver();
            m_typeMapper = typeMapper;
            m_factory = dynamicObjectFactory;
            m_knownTypes = isKnownTypeProvider;
        }

        protected virtual IEnumerable<FieldInfo> GetFieldsForMapping(Type type)
        {
            return m_settings.WithPublicFields ? type.GetFields(BindingFlags.Public | BindingFlags.Instance) : Enumerable.Empty<FieldInfo>();
        }

        protected virtual IEnumerable<PropertyInfo> GetPropertiesForMapping(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0);
        }

        protected virtual bool ShouldMapToDynamicObject(IEnumerable collection)
        {
            // Collections of plain values stay as they are.
            var elementType = collection.GetType().IsArray ? collection.GetType().GetElementType() : null;
            return elementType == null || !IsPlain(elementType);
        }

        protected virtual DynamicObject MapToDynamicObjectGraph(object obj, Func<Type, bool> setTypeInformation)
        {
            if (obj == null)
                return null;
            var type = obj.GetType();
            var mappedType = m_typeMapper?.MapType(type) ?? type;
            var result = m_factory?.CreateDynamicObject(mappedType, obj) ?? new DynamicObject(setTypeInformation(mappedType) ? mappedType : null);
            foreach (var p in GetPropertiesForMapping(type))
                result[p.Name] = MapValueTo(p.GetValue(obj), setTypeInformation);
            foreach (var f in GetFieldsForMapping(type))
                result[f.Name] = MapValueTo(f.GetValue(obj), setTypeInformation);
            return result;
        }

        protected virtual object MapFromDynamicObjectGraph(object obj, Type targetType)
        {
            if (obj == null)
                return null;
            if (!(obj is DynamicObject dyn))
                return ConvertValue(obj, targetType);

            var type = dyn.Type != null ? m_typeResolver.ResolveType(dyn.Type) : targetType;
            if (targetType != null && !targetType.IsAssignableFrom(type))
                type = targetType;
            var result = Activator.CreateInstance(type);
            foreach (var p in GetPropertiesForMapping(type).Where(p => p.CanWrite))
            {
                if (dyn.Properties.TryGetValue(p.Name, out var value))
                    p.SetValue(result, MapFromDynamicObjectGraph(value, p.PropertyType));
            }
            foreach (var f in GetFieldsForMapping(type))
            {
                if (dyn.Properties.TryGetValue(f.Name, out var value))
                    f.SetValue(result, MapFromDynamicObjectGraph(value, f.FieldType));
            }
            return result;
        }

        private object MapValueTo(object value, Func<Type, bool> setTypeInformation)
        {
            if (value == null || IsPlain(value.GetType()) || (m_knownTypes?.IsKnownType(value.GetType()) ?? false))
                return value;
            if (value is IEnumerable collection)
                return ShouldMapToDynamicObject(collection) ? collection.Cast<object>().Select(v => MapValueTo(v, setTypeInformation)).ToArray() : value;
            return MapToDynamicObjectGraph(value, setTypeInformation);
        }

        private object ConvertValue(object value, Type targetType)
        {
            if (targetType == null || targetType.IsInstanceOfType(value))
                return value;
            if (value is IEnumerable items && targetType != typeof(string))
            {
                var elementType = targetType.IsArray ? targetType.GetElementType() : targetType.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in items)
                    list.Add(MapFromDynamicObjectGraph(item, elementType));
                if (!targetType.IsArray)
                    return list;
                var array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            var target = Nullable.GetUnderlyingType(targetType) ?? targetType;
            return target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static bool IsPlain(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(byte[]);
        }
    }
}
