using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TorroNix
{
    /// <summary>
    /// Texts of the client's messages (translation keys) and its column and group captions.
    /// </summary>
    internal static class Loc
    {
        public const string Auto = "Auto";
        public const string ConnectionFailed = "The connection could not be established.";
        public const string ConnectionFailedWithCause = "The connection could not be established: {0}";
        public const string ConnectionKnowsNoHandler = "The connection knows no handler '{0}'.";
        public const string DmsLinkInvalid = "The link '{0}' is invalid.";
        public const string DmsLinkInvalidSchema = "The link '{0}' has an unknown scheme.";
        public const string EmtpyHandleNameLink = "The link names no target.";
        public const string ResolveLinkEmptyLink = "The link is empty.";

        /// <summary>Captions of the file view's system columns.</summary>
        public static class Names
        {
            public const string Name = "Name";
            public const string Type = "Type";
            public const string State = "State";
            public const string Version_ = "Version";
            public const string Size = "Size";
            public const string PDF = "PDF";
            public const string Created = "Created";
            public const string Created_By_ = "Created by";
            public const string Imported = "Imported";
            public const string Imported_By_ = "Imported by";
            public const string Revised = "Revised";
            public const string Revised_By_ = "Revised by";
            public const string Archived = "Archived";
            public const string Archived_By_ = "Archived by";
            public const string Archiving_Span_Days_ = "Archiving span (days)";
            public const string Daysofarchiving_remaining = "Days of archiving remaining";
            public const string Expires = "Expires";
        }

        /// <summary>Captions of column groups.</summary>
        public static class Group
        {
            public static class FileView
            {
                public const string ColGroupRevision = "Revision";
            }
        }
    }

    /// <summary>
    /// Icon names of the home view's entries.
    /// </summary>
    internal static class Images
    {
        public const string icon_add_16 = "Add";
        public const string icon_remove_16 = "Remove";
        public const string icon_open_16 = "Open";
        public const string icon_openfile_16 = "OpenFile";
        public const string icon_config_16 = "Config";
        public const string icon_gear_16 = "Gear";
        public const string icon_info_16 = "Info";
        public const string icon_mail_16 = "Mail";
        public const string icon_map_info_16 = "MapInfo";
        public const string icon_cloud_connection_16 = "CloudConnection";
        public const string icon_server_connection_16 = "ServerConnection";
        public const string icon_repo_connection_16 = "RepositoryConnection";
        public const string red_star_16 = "RedStar";
    }

    /// <summary>
    /// The client's resources: the value that names no global-settings connection, the icons of the
    /// kinds of credential objects (blank placeholders) and texts.
    /// </summary>
    internal static class Resources
    {
        public const string Default_UpdateConnectionValue = "-";

        private static readonly BitmapSource s_Blank = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);

        public static ImageSource CredObjAccount => s_Blank;
        public static ImageSource CredObjOrg => s_Blank;
        public static ImageSource CredObjRole => s_Blank;
        public static ImageSource CredObjDomain => s_Blank;
        public static ImageSource CredObjBundle => s_Blank;

        public static class GUI
        {
            public const string NO_CREATE_CREDENTIAL = "You may not create entries in the target folder.";
        }
    }

    /// <summary>
    /// The hidden strings of the client's views, read by index (Res.s[id]); they answer as the
    /// connection library's hidden-string lookup, which has no resource here: reading one stops there.
    /// </summary>
    internal static class Res
    {
        public static readonly Table s = new Table();

        internal sealed class Table
        {
            public string this[int id] => ap.atn(id);
        }
    }

    /// <summary>Date formats of texts the client writes.</summary>
    internal static class Defaults
    {
        public const string DefaultDateFormat = "d";
        public const string DefaultDateTimeFormat = "g";
    }

    /// <summary>
    /// The frame around a search result's detail page; the page itself (head, styles and body) is
    /// written whole by SearchGridItemsSource.GenStylesheet, so the frame adds nothing to it.
    /// </summary>
    internal static class Contents
    {
        public const string SearchItemFramehtml = "";
        public const string SearchItemBoddyhtml = "";
    }

    /// <summary>Separator of document paths.</summary>
    internal static class DokuConstants
    {
        public const string Slash = "/";
    }

    /// <summary>Path of the root in document paths.</summary>
    internal static class TreeUtil
    {
        public const string ROOTPAGE = "/";
    }

    /// <summary>Names of a user's or group's attributes in the user administration.</summary>
    internal static class EntityAttributeNames
    {
        public const string GroupUserHomeDir = "HomeDir";
        public const string GroupUserMailAddress = "MailAddress";
        public const string GroupUserTwoFactorDisabled = "TwoFactorDisabled";
        public const string TwoFactorAuthTwoFactorSet = "TwoFactorSet";
    }

    /// <summary>
    /// Names in PAC file links: the handlers (the client's own DMS links, the plug-in marker) and the
    /// arguments the DMS link handler reads.
    /// </summary>
    internal static class PacServerSpecificValue
    {
        public const string SemaphorePlugin = "plugin";
        public const string ShowFolderAction = "melvevo";
        public const string FolderPath = "path=";
        public const string IDArgument = "itemId";
        public const string Version = "version";
        public const string OpenRO = "readOnly";
        public const string OpenROValue = "1";
    }

    /// <summary>Names in the TXT records servers announce themselves with on the local network.</summary>
    internal static class DiscoveryProperty
    {
        public const string Domain = "_melvevo._tcp.local";
        public const string Name = "name";
        public const string Type = "type";
        public const string Port = "port";
        public const string Ssl = "ssl";
        public const string UriPath = "path";
    }

    /// <summary>Keys of the server's configuration strings for the Office add-in actions.</summary>
    internal static class UsrSettingsKeys
    {
        public const string c_Setting_OutlookActions = "OutlookActions";
        public const string c_Setting_OfficeActions = "OfficeActions";
    }

    /// <summary>The metadata field types of the server.</summary>
    internal static class ServerData
    {
        public const string TYPE_LINE = "line";
        public const string TYPE_SELECTION = "select";
        public const string TYPE_MULTISELECTION = "mselect";
        public const string TYPE_TABLE = "table";
        public const string TYPE_YESNO = "decision";
        /// <summary>The server's date-time form (as FolderSaveAction writes it).</summary>
        public const string ISODateTimeFormat = @"yyyy-MM-dd\THH\:mm\:ss";
    }

    /// <summary>Sections and keys of the client's ini file.</summary>
    internal static class IniSections
    {
        /// <summary>The section the settings provider (IniSettingsProvider) keeps Properties.Settings in.</summary>
        public const string CONFIGURATION = "Settings";
    }

    internal static class IniValues
    {
        public const string LASTRECEIVEDDEFAULTSETTINGS = "LastReceivedDefaultSettings";
    }

    /// <summary>Names of the configuration groups.</summary>
    internal static class Strings
    {
        public const string GENERAL = "General";
        public const string PHONE = "Phone";
        public const string OFFICE = "Office";
    }
}

namespace TorroNix.FileView
{
    /// <summary>Names of the file view's ui-state file.</summary>
    internal static class Resources
    {
        public static class FileViewStrings
        {
            public const string IniFileDMSExplorer = "DMSExplorer";
            public const string IniSectionDMSExplorerMain = "Main";
            public const string IniKeyDMSExplorerMain = "State";
            public const string IniKeyUIState = "UIState";
            public const string IniSectionDMSExplorerColumnStates = "ColumnStates";
        }
    }

    /// <summary>Texts of the file view's link messages.</summary>
    internal static class FileViewRes
    {
        public const string LinkIsInvalidMessage = "The link is invalid.";
        public const string LinkSchemeIsNotDMS = "The link is not a DMS link.";
        public const string MessageLinkIsInvalidRequiresTheForm = "The link is invalid; it must have the form {0}.";
    }
}
