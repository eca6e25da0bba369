namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a partial policy
    /// </summary>
    public class UserManagementPasswordPolicy
    {
        /// <summary>
        /// The unique name of the password policy
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// (not implemented yet) The description of the password policy
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Maximum number of allowed charactes for the password (legacy needs this value)
        /// </summary>
        public uint MaxLength { get; set; }
        /// <summary>
        /// Minimum number of allowed charactes for the password (legacy needs this value), if <c>0</c> empty passwords are allowed
        /// </summary>
        public uint MinLength { get; set; }
        /// <summary>
        /// Maxmimum inactive time, before the package can changed
        /// </summary>
        public uint MaxLifetime { get; set; }
        /// <summary>
        /// Minimum inactive time, before the package can changed
        /// </summary>
        public uint MinLifetime { get; set; }
        /// <summary>
        /// Not implemented yet
        /// </summary>
        public uint CompareLastPasswords { get; set; }
        /// <summary>
        /// Not implemented yet
        /// </summary>
        public uint CompareUserDataLenth { get; set; }
        /// <summary>
        /// Not implemented yet
        /// </summary>
        public uint LockoutDuration { get; set; }
        /// <summary>
        /// Not implemented yet
        /// </summary>
        public uint LockoutObservationWindow { get; set; }
        /// <summary>
        /// Not implemented yet
        /// </summary>
        public uint MaxFailedAttemps { get; set; }
        /// <summary>
        /// Minimum char types like lowercase, uppercase, numbers and special characters
        /// </summary>
        public uint MinCharTypes { get; set; }
        /// <summary>
        /// Not implemented yet
        /// </summary>
        public uint CompareDictionaryLength { get; set; }
    }
}
