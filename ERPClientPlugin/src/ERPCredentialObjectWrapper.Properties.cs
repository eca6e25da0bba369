/*
 * Adapts an ERPCredObject to the client credential API. Every property reads straight from the
 * wrapped object. The Type property translates the ERP type enum into the client enum.
 */
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ERPCredentialObjectWrapper : CredentialObjectWrapperBase
    {
        private ERPCredObject _credentialObject;

        public ERPCredentialObjectWrapper(ERPCredObject obj)
        {
            _credentialObject = obj;
        }

        /// <summary>
        /// Returns the result of passing the held object through MapTo rather than the stored
        /// field.
        /// </summary>
        public override ERPCredObject GetObject() => _credentialObject.MapTo<ERPCredObject, ERPCredObject>();

        public override string Id => _credentialObject.Id;

        public override CredentialObjectType Type
        {
            get
            {
                // Each ERP type maps to the client value of the same name, except Definition,
                // which becomes ERPDefinition. Any unlisted value becomes Unknown.
                switch (_credentialObject.Type)
                {
                    case CredObjectType.LogonDefinition:
                        return CredentialObjectType.LogonDefinition;
                    case CredObjectType.OperatingRole:
                        return CredentialObjectType.OperatingRole;
                    case CredObjectType.User:
                        return CredentialObjectType.User;
                    case CredObjectType.UserGroup:
                        return CredentialObjectType.UserGroup;
                    case CredObjectType.Definition:
                        return CredentialObjectType.ERPDefinition;
                    case CredObjectType.Authority:
                        return CredentialObjectType.Authority;
                    default:
                        return CredentialObjectType.Unknown;
                }
            }
        }

        public override string Name => _credentialObject.Name;
        public override string DescriptionString => _credentialObject.Description;
        public override string Login => _credentialObject.Login;
        public override string SourceName => _credentialObject.SourceName;
        public override string SourceDisplayName => _credentialObject.SourceDisplayName;
        /// <summary>
        /// True only for an operating role named "$everybody" in any letter case, so "$Everybody"
        /// matches. A user or group with that name does not.
        /// </summary>
        public override bool IsEverybody => _credentialObject.Type == CredObjectType.OperatingRole && string.Equals(_credentialObject.Name, "$everybody", System.StringComparison.OrdinalIgnoreCase);
    }
}
