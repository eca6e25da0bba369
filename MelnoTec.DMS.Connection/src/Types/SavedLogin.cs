using System;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a saved login (restorable Login on the same device)
    /// </summary>
    public class SavedLogin
    {
        /// <summary>
        /// Identifier of the saved login, used to tell saved logins apart.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// The uniq given name for this login
        /// </summary>
        public string DeviceDisplay { get; set; }
        /// <summary>
        /// The datetime of the first login on this login
        /// </summary>
        public DateTime? FirstLogin { get; set; }
        /// <summary>
        /// The datetime of the last login on this login
        /// </summary>
        public DateTime? LastLogin { get; set; }
        /// <summary>
        /// The login state
        /// </summary>
        public SavedLoginState? State { get; set; }
    }
}
