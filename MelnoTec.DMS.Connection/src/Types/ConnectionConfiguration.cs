using System.Collections.Generic;
using MelnoTec.Common;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// The configuration of the server, the client is logged in
    /// </summary>
    public class ConnectionConfiguration
    {
        /// <summary>
        /// The number of version fields to display
        /// </summary>
        public int DisplayedVersionFields { get; set; } = 4;

        /// <summary>Permissions (in Permissions) 017 checks; the names follow the server's snake case.</summary>
        public const string PERM_BASE_FILE_SAVE = "base_file_save", PERM_BASE_FILE_DOWNLOADGUEST = "base_file_downloadguest",
            PERM_BASE_FILE_DOWNLOADHOST = "base_file_downloadhost", PERM_BASE_SYSTEM_ENCRYPTPASSWRD = "base_system_encryptpasswrd";

        /// <summary>The date the user's password expires (yyyy-MM-dd, in Configuration under this name), or null.</summary>
        public string PasswordExpirationDate => Configuration != null && Configuration.TryGetValue(nameof(PasswordExpirationDate), out var date) ? date : null;

        /// <summary>
        /// The version increment (publicted as string) which will be suggested by version suggestion
        /// </summary>
        public string DefaultVersionIncrement { get; set; } = "0.0.1.0";

        /// <summary>
        /// The fields have no initializer, so ArchiveTimespans, Permissions and Configuration stay
        /// null until set; HasPermission treats a null permission list as no permissions.
        /// </summary>
        private ArchiveTimespan[] m_archiveTimespans;

        /// <summary>
        ///  The timespans for archive /recycle function
        /// </summary>
        public ArchiveTimespan[] ArchiveTimespans
        {
            get
            {
                return m_archiveTimespans;
            }
            set
            {
                m_archiveTimespans = value;
            }
        }

        private string[] m_permissions;

        /// <summary>
        /// The permission the user hold
        /// </summary>
        public string[] Permissions
        {
            get
            {
                return m_permissions;
            }
            set
            {
                m_permissions = value;
            }
        }

        private Dictionary<string, string> m_configuration;

        /// <summary>
        /// The configuration attributes <see cref="ConfigurationAttributes.constants, ConfigurationAttributes.mailServer, ConfigurationAttributes.syncManager, ConfigurationAttributes.WebClient"/>
        /// </summary>
        public Dictionary<string, string> Configuration
        {
            get
            {
                return m_configuration;
            }
            set
            {
                m_configuration = value;
            }
        }
    }
}
