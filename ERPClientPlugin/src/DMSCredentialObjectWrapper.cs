/*
 * Adapts a credential object from the app connection layer to the plug-in's credential wrapper
 * base. Simple properties read straight through to the wrapped object. GetObject converts it to
 * the ERP type through the type-mapping helper, and Type translates between the two enum types.
 * The wrapped object must not be null, because every member dereferences it.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.ERP.Connection;
using System;
using CredObjectType = MelnoTec.DMS.App.Connect.CredObjectType;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class DMSCredentialObjectWrapper : CredentialObjectWrapperBase
    {
        private CredObject obj;

        public DMSCredentialObjectWrapper(CredObject obj)
        {
            this.obj = obj;
        }


        public override ERPCredObject GetObject() => TypeMapping.MapTo<CredObject, ERPCredObject>(obj);


        public override string Id => obj.Id;

        public override CredentialObjectType Type
        {
            get
            {
                // Undefined and any value not listed here both map to Undefined.
                switch (obj.Type)
                {
                    case CredObjectType.File:
                        return CredentialObjectType.File;
                    case CredObjectType.Group:
                        return CredentialObjectType.Group;
                    case CredObjectType.User:
                        return CredentialObjectType.User;
                    case CredObjectType.Undefined:
                    default:
                        return CredentialObjectType.Undefined;
                }
            }
        }

        public override string Name => obj.Name;

        public override string DescriptionString => obj.Description;

        public override string Login => obj.Login;

        public override string SourceName => obj.SourceName;

        public override string SourceDisplayName => obj.SourceDisplayName;


        /// <summary>
        /// True only for a group whose name equals a fixed name, ignoring case. A user or file with
        /// that name does not count.
        /// </summary>
        public override bool IsEverybody => obj.Type == CredObjectType.Group && string.Equals(obj.Name, w.bcm(-643502994) /*"Everybody"*/, StringComparison.OrdinalIgnoreCase);
    }

}
