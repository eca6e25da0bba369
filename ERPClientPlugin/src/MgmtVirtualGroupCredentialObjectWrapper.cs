/*
 * Adapts a management virtual group and the application it belongs to into the credential-object
 * shape. Identity, names and description come from the group, while the source name and source
 * display name come from the application.
 */
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Stellt ein Wrapper Objekt für die <see cref="CredentialObjectWrapperBase"/> Warapper dar, <see cref="CredentialObjectType.MgmtVirtualGroup"/> Objekten enthalten.
    /// </summary>
    internal class MgmtVirtualGroupCredentialObjectWrapper : CredentialObjectWrapperBase
    {
        private MgmtApplication application;
        private MgmtVirtualGroup group;
        public MgmtVirtualGroupCredentialObjectWrapper(MgmtApplication app, MgmtVirtualGroup obj)
        {
            this.application = app;
            this.group = obj;
        }

        public override ERPCredObject GetObject()
        {
            return this.group.ToCredObject();
        }

        public override string Id => this.group.EntityId;

        public override CredentialObjectType Type => CredentialObjectType.MgmtVirtualGroup;

        public override string Name
        {
            get { return this.group.DisplayName; }
        }

        public override string DescriptionString
        {
            get { return this.group.Description; }
        }

        /// <summary>
        /// The login is the group's plain Name, not its DisplayName.
        /// </summary>
        public override string Login
        {
            get { return this.group.Name; }
        }

        /// <summary>
        /// The source key is built from the application id, so every group of one application
        /// reports the same source; an application id of 7 gives "Mgmt:7".
        /// </summary>
        public override string SourceName => $"Mgmt:{this.application.Id}";

        public override string SourceDisplayName => this.application.DisplayName;

        public override bool IsEverybody => false;
    }
}
