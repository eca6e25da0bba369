/*
 * Returns folder metadata by asking the addon's ERP connection about an entity that a subclass
 * supplies, keyed by the stored reference id and field name. When the subclass supplies no entity,
 * the result is null.
 */
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal abstract class EntityFSExtensionBase : IFSExtension
    {
        private string m_fieldName;
        private ConnectionAddon m_addon;
        private int m_refId;

        /// <summary>
        /// Subclasses return the entity to describe, or null when none applies.
        /// </summary>
        protected abstract ERPEntity GetEntity();

        public EntityFSExtensionBase(ConnectionAddon addon, int refId, string fieldName)
        {
            this.m_addon = addon;
            this.m_fieldName = fieldName;
            this.m_refId = refId;
        }

        public Dictionary<string, string> GetMetadata(string folderId)
        {
            var entity = GetEntity();
            if (entity != null)
            {
                return m_addon.ERPConnection.GetMetadata(m_refId, m_fieldName, entity, folderId);
            }
            else
            {
                return null;
            }
        }
    }
}
