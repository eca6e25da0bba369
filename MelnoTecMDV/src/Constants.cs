namespace TorroNix
{
    /// <summary>
    /// The client's fixed names and values.
    /// </summary>
    internal static class Constants
    {
        /// <summary>Toolbar entries shown for the actions the file view allows (the allowed-actions list's names).</summary>
        public const string ToolbarAdd = "uploadFilesToFolder";
        public const string ToolbarAddFiles = "multipleUpload";
        public const string ToolbarAddVisible = "uploadFilesFlat";
        public const string ToolbarCreateFolder = "createFolder";
        public const string ToolbarDelete = "delete";
        public const string ToolbarCheckIn = "destroy";
        public const string ToolbarDataCheckInCancel = "stopCheckoutAny";
        public const string ToolbarOpen = "open";
        public const string ToolbarDataOpen = "externalConnect";
        public const string ToolbarOpenDocument = "shellOpen";
        public const string ToolbarEdit = "edit";
        public const string ToolbarEditDocument = "editmain";
        public const string ToolbarCompare = "openOfficeCompare";
        public const string ToolbarDataVersion = "createVersionAny";
        public const string ToolbarArchive = "archive";
        public const string ToolbarLink = "linkToAny";
        public const string ToolbarUpdate = "checkForUpdates";
        public const string ToolbarAddCloud = "addCloud";
        public const string ToolbarAddServer = "addConnection";
        public const string ToolbarAddPAC = "addPAC";
        public const string ToolbarServerLogoff = "logout";
        public const string ToolbarServerClose = "logoutPAC";
        public const string ToolbarConnectionDisconnect = "modifyConnection";
        /// <summary>Scanning into the folder and the shell's new files add files to it: shown where files may be added.</summary>
        public const string ToolbarShellNew = ToolbarAdd;
        public const string ToolbarScan = ToolbarAdd;
        /// <summary>Sending files as attachments needs every one openable (BgJobs.MailTo): shown where they may be opened.</summary>
        public const string ToolbarMail = ToolbarOpen;
        /// <summary>Allowed-action names nothing produces (their toolbar entries stay hidden; no web presences are listed).</summary>
        public const string ToolbarDirCreate = "dirCreate";
        public const string ToolbarNewFile = "newFile";
        public const string ToolbarScanFiles = "scanFiles";
        public const string ToolbarScanVisible = "scanVisible";
        public const string ToolbarWebPresence = "webPresence";
        /// <summary>Ids of the client's own toolbar entries (ToolbarCreate: prefix of the shell "new" entries, + extension).</summary>
        public const string ToolbarNew = "tb.new";
        public const string ToolbarSep7 = "tb.sep7";
        public const string ToolbarSendMail = "tb.sendmail";
        public const string ToolbarSendLink = "tb.sendlink";
        public const string ToolbarCopyLink = "tb.copylink";
        public const string ToolbarHelp = "tb.help";
        public const string ToolbarVisitLinkedIn = "tb.visitlinkedin";
        public const string ToolbarVisitFacebook = "tb.visitfacebook";
        public const string ToolbarSep12 = "tb.sep12";
        public const string ToolbarEventSend = "tb.eventsend";
        public const string ToolbarPreviewGroup = "tb.previewgroup";
        public const string ToolbarAbout = "tb.about";
        public const string ToolbarCloud = "tb.cloud";
        public const string ToolbarServer = "tb.server";
        public const string ToolbarPAC = "tb.pac";
        public const string ToolbarSep11 = "tb.sep11";
        public const string ToolbarCloseConnection = "tb.closeconnection";
        public const string ToolbarServerDisconnect = "tb.serverdisconnect";
        public const string ToolbarVersion = "tb.version";
        public const string ToolbarCheckInCancel = "tb.checkincancel";
        public const string ToolbarCreate = "tb.create";
        /// <summary>Icon names of the toolbar entries.</summary>
        public const string ICON_ABOUT = "About";
        public const string ICON_ADDSERVER = "Addserver";
        public const string ICON_CHECK_IN_CANCEL = "CheckInCancel";
        public const string ICON_CLOUD = "Cloud";
        public const string ICON_CONFIGURATION = "Configuration";
        public const string ICON_DELETE = "Delete";
        public const string ICON_DIRECTORY_NEW = "DirectoryNew";
        public const string ICON_FILE_ADD = "FileAdd";
        public const string ICON_FILE_ARCHIVE = "FileArchive";
        public const string ICON_FILE_COMPARE = "FileCompare";
        public const string ICON_FILE_EDIT = "FileEdit";
        public const string ICON_FILE_VERSION = "FileVersion";
        public const string ICON_INFO = "Info";
        public const string ICON_MAIL = "Mail";
        public const string ICON_NEW = "New";
        public const string ICON_OPEN_FILE = "OpenFile";
        public const string ICON_PAC = "Pac";
        public const string ICON_PREVIEW_BOTTOM = "PreviewBottom";
        public const string ICON_PREVIEW_HIDE = "PreviewHide";
        public const string ICON_PREVIEW_RIGHT = "PreviewRight";
        public const string ICON_SERVER = "Server";
        public const string ICON_UPDATE = "Update";
        /// <summary>Key of a pushed config value's own config type (as a group's "General.Type").</summary>
        public const string ConfigValueConfigTypeTag = "Type";
        public const string CrLf = "\r\n";
        /// <summary>Target "folder" of an upload that duplicates the version of an existing file.</summary>
        public const string vs_vs_duplicate = "newversion";
        /// <summary>Id of the server's root folder.</summary>
        public const string StructureRootId = "";
        /// <summary>User administration: the password policies' names, the e-mail check, the invitation's keys and file.</summary>
        public const string UserManagementStandardPolicyName = "Standard";
        public const string UserManagementBuiltinPolicyName = "builtin";
        public const string UserManagementEmailRegex = @"^[\w.@\-]+$";
        public const string UM_Invite_MailaddressKey = "mailaddress";
        public const string UM_Export_Name = "Name";
        public const string UM_Export_DisplayName = "DisplayName";
        public const string UM_Export_DMSLink = "DMSLink";
        public const string UMInviteContent = "UserInvitation.html";
        public const string TempInviteFilename = "Invitation";
        public const string TempFileNumberPattern = "_{0:X4}";
    }
}
