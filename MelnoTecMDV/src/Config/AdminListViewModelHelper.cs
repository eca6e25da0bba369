namespace TorroNix.Config
{
    /// <summary>Names of the user administration's list.</summary>
    internal static class AdminListViewModelHelper
    {
        /// <summary>
        /// The server's built-in account, listed first among the users (the user administration's grids sort it so).
        /// </summary>
        public const string DefaultRecordConnectionName = "admin";
    }
}
