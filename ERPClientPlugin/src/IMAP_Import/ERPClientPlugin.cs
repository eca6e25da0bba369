namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Sections of the plug-in's own configuration file (ERPClientPlugin.config, Helper.Config).
    /// </summary>
    internal static class ERPClientPlugin
    {
        /// <summary>
        /// The mail section, holding the IMAP import definitions (one list entry per mailbox).
        /// </summary>
        public const string MAIL_CONFIG_FIELD = "Mail";
        public const string IMAP_CONFIG_SECTION_FIELD = "Imap";
    }
}
