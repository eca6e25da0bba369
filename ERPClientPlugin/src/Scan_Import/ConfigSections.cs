namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import
{
    /// <summary>
    /// Sections of the plug-in's configuration file (Helper.Config) the scan importers read.
    /// </summary>
    internal static class ConfigSections
    {
        /// <summary>
        /// This machine's direct scan settings (scanner, folder).
        /// </summary>
        public const string Local = "Local";
    }
}
