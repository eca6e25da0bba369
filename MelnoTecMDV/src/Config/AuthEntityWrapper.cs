/*
 * Read-only display row for the picker. The display name is computed once when the wrapper is
 * built, falling back to the entity's Name when the converter yields null or empty text.
 * Description and type are read live from the wrapped model.
 */
using MelnoTec.SME.GUI;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using System;
using MelnoTec.DMS.Connection.Types;
namespace TorroNix.Config {
    internal class AuthEntityWrapper {
        public AuthEntityWrapper(AuthEntityModelBase entity) {
            AuthEntity = entity;
            var displayName = m_conv.Convert(entity, typeof(string), null, null) as string;
            DisplayName = !string.IsNullOrEmpty(displayName) ? displayName : entity.Name;
        }
        /// <summary>
        /// A single converter instance is shared by every wrapper.
        /// </summary>
        private static AuthEntityDisplayConverter m_conv = new AuthEntityDisplayConverter();
        public string DisplayName { get; }
        public AuthEntityModelBase AuthEntity { get; }
        public string Description => AuthEntity.Description;
        public CredentialObjectType CredObjectType => AuthEntity.CredObjectType;
    }
}
