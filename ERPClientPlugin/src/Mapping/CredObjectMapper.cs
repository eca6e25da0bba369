/*
 * Converts credential descriptions from two sources, the App.Connect CredObject and the
 * ICredentialObject interface, into ERPCredObject, and also clones an existing ERPCredObject. All
 * three mappers copy the same seven properties, return null for a null source and set no password.
 * The two converters hand the enum Type to the mapper, using the same source and target pairs that
 * CredObjectTypeMapper.cs declares. The clone copies Type directly because both sides use the same
 * enum.
 */
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region CredObject


    #region CredObjectToERPCredObject

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(App.Connect.CredObject), typeof(ERPCredObject))]
    class CredObjectMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<App.Connect.CredObject, ERPCredObject>
    {

        protected override ERPCredObject Map(App.Connect.CredObject source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            //CredObject MUST NOT HAVE Password
            if (source == null) return null;
            // Only the listed properties are carried over, and anything else on ERPCredObject
            // keeps its default. A new field must therefore be added here and in the two other
            // mappers.
            return new ERPCredObject()
            {
                Id = source.Id,
                Type = mapper.Map<App.Connect.CredObjectType, MelnoTec.ERP.Connection.CredObjectType>(source.Type),
                Name = source.Name,
                Description = source.Description,
                Login = source.Login,

                SourceName = source.SourceName,
                SourceDisplayName = source.SourceDisplayName
            };
        }
    }
    #endregion //CredObjectToERPCredObject


    #region ERPCredObjectToERPCredObject

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(ERPCredObject), typeof(ERPCredObject))]
    class CredObjectMapper1 : MelnoTec.Mapping.Abstractions.TypeMapperBase<ERPCredObject, ERPCredObject>
    {

        protected override ERPCredObject Map(ERPCredObject source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            // A new instance is built so that setting properties on the copy does not touch the
            // source. Type needs no conversion because source and target share the ERP enum.
            return new ERPCredObject()
            {
                Id = source.Id,
                Type = source.Type,
                Name = source.Name,
                Description = source.Description,
                Login = source.Login,
                SourceName = source.SourceName,
                SourceDisplayName = source.SourceDisplayName
            };
        }
    }
    #endregion //ERPCredObjectToERPCredObject

    #region ICredentialObjectToERPCredObject

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(ICredentialObject), typeof(ERPCredObject))]
    class CredObjectMapper2 : MelnoTec.Mapping.Abstractions.TypeMapperBase<ICredentialObject, ERPCredObject>
    {

        protected override ERPCredObject Map(ICredentialObject source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            //CredObject MUST NOT HAVE Password
            if (source == null) return null;
            // Copies the same fields as the first converter; here the enum pair is
            // CredentialObjectType to the ERP CredObjectType.
            return new ERPCredObject()
            {
                Id = source.Id,
                Type = mapper.Map<CredentialObjectType, MelnoTec.ERP.Connection.CredObjectType>(source.Type),
                Name = source.Name,
                Description = source.Description,
                Login = source.Login,

                SourceName = source.SourceName,
                SourceDisplayName = source.SourceDisplayName
            };
        }
    }
    #endregion //ICredentialObjectToERPCredObject

    #endregion //CredObject

}
