/*
 * Declares enum conversions into the ERP connection's CredObjectType from
 * App.Connect.CredObjectType and from CredentialObjectType, the two pairs the credential mappers
 * request for Type.
 */
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping {
    class CredObjectTypeMapper : MelnoTec.Mapping.Abstractions.EnumTypeMapperBase<App.Connect.CredObjectType, MelnoTec.ERP.Connection.CredObjectType> {
        public CredObjectTypeMapper()
            : base(false) { }
    }
    class CredentialObjectTypeMapper : MelnoTec.Mapping.Abstractions.EnumTypeMapperBase<CredentialObjectType, MelnoTec.ERP.Connection.CredObjectType> {
        public CredentialObjectTypeMapper()
            : base(false) { }
    }
}
