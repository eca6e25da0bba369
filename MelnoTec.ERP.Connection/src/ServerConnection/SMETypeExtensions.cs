/*
 * Resolves serialized type descriptions to runtime types and maps objects to and from dynamic
 * object graphs. ViewTypeResolver sends every type name that begins with a configured prefix to
 * one fixed view type and leaves all other names to the base Aqua resolver. ObjectMapper overrides
 * the field, property and graph-mapping hooks of DynamicObjectMapper, but each override only
 * forwards to the base. It therefore maps exactly as the base mapper does.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Aqua.Dynamic;
using Aqua.TypeSystem;
using MelnoTec.SME.SharedTypes;
using si = MelnoTec.ERP.Connection.ServerV2;
using st = MelnoTec.SME.SharedTypes;

namespace MelnoTec.ERP.Connection.ServerConnection
{
    internal class ViewTypeResolver : TypeResolver
    {
        Type m_viewType;
        string m_typePrefix;
        public ViewTypeResolver(string prefix, Type viewType) : base()
        {
            m_typePrefix = prefix;
            m_viewType = viewType;
        }

        public override Type ResolveType(Aqua.TypeSystem.TypeInfo typeInfo)
        {
            // This is a plain prefix test. With prefix "View", both "ViewOrder" and "View" resolve
            // to m_viewType, while "OrderView" falls through to normal resolution.
            if (typeInfo.Name.StartsWith(m_typePrefix))
                return m_viewType;
            return base.ResolveType(typeInfo);
        }
    }

    internal class ObjectMapper : Aqua.Dynamic.DynamicObjectMapper
    {
        /// <summary>
        /// Every argument is optional and is passed unchanged to the base constructor, so omitted
        /// collaborators are whatever the base does with null.
        /// </summary>
        public ObjectMapper(DynamicObjectMapperSettings settings = null, ITypeResolver typeResolver = null, ITypeMapper typeMapper = null, IDynamicObjectFactory dynamicObjectFactory = null, IIsKnownTypeProvider isKnownTypeProvider = null)
            : base(settings, typeResolver, typeMapper, dynamicObjectFactory, isKnownTypeProvider)
        { }

        protected override IEnumerable<FieldInfo> GetFieldsForMapping(Type type)
        {
            return base.GetFieldsForMapping(type);
        }

        protected override IEnumerable<PropertyInfo> GetPropertiesForMapping(Type type)
        {
            return base.GetPropertiesForMapping(type);
        }

        protected override object MapFromDynamicObjectGraph(object obj, Type targetType)
        {
            return base.MapFromDynamicObjectGraph(obj, targetType);
        }

        protected override DynamicObject MapToDynamicObjectGraph(object obj, Func<Type, bool> setTypeInformation)
        {
            return base.MapToDynamicObjectGraph(obj, setTypeInformation);
        }

        protected override bool ShouldMapToDynamicObject(System.Collections.IEnumerable collection)
        {
            return base.ShouldMapToDynamicObject(collection);
        }
    }
}
