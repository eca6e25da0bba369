using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using DMSCredObject = MelnoTec.DMS.App.Connect.CredObject;
using DMSCredObjectType = MelnoTec.DMS.App.Connect.CredObjectType;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    internal partial class ConnectionAddon
    {
        private static readonly DMSCredObjectType[] CredObjectTypes = { DMSCredObjectType.User, DMSCredObjectType.Group, DMSCredObjectType.SpecialGroup };

        /// <summary>
        /// The users and groups of the DMS connection, read once and kept until ResetCredObjects,
        /// followed by the members of the given virtual groups (read on each call).
        /// </summary>
        public IEnumerable<ICredentialObject> GetCredObjects(string[] virtualGroupIds)
        {
            ICredentialObject[] all;
            lock (m_credLockObj)
            {
                if (m_credObjects == null)
                    m_credObjects = Wrap(DMSConnection.GetCredObjects(null, CredObjectTypes));
                all = m_credObjects;
            }
            return all.Concat((virtualGroupIds ?? Array.Empty<string>()).SelectMany(id => Wrap(DMSConnection.GetCredObjects(id, CredObjectTypes)))).ToArray();
        }

        private static ICredentialObject[] Wrap(DMSCredObject[] objects)
        {
            return (objects ?? Array.Empty<DMSCredObject>()).Select(o => (ICredentialObject)new CredObjectAdapter(o)).ToArray();
        }
    }
}
