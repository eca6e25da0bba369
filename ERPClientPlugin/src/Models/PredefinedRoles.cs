namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// The session roles the creator of a new application is given on it (read, and everything).
    /// </summary>
    internal static class PredefinedRoles
    {
        public const string PSESSION_READ = "psession_read";
        public const string PSESSION_ALL = "psession_all";
    }
}
