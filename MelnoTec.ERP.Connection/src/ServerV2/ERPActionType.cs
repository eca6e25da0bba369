/*
 * Lists action codes as named Int32 values. The canonical members run from Unknown (0) to
 * DialogConfig (26). Alias members reuse those numbers under other spellings, and further members
 * take explicit numbers from 27 up to 216. Because aliases share a value, Enum.Parse with "COPY",
 * "Copy" or "Clone" yields 8 every time. ToString on 8, however, may return any of those names, so
 * comparisons should use the numbers or enum members rather than the text ToString gives back.
 */
namespace MelnoTec.ERP.Connection.ServerV2
{
    using System.Reflection;

    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum ERPActionType
    {
        /// <summary>
        /// Value 0, also named None, is what default(ERPActionType) and any unset field hold.
        /// </summary>
        Unknown = 0,
        Create = 1,
        Edit = 2,
        Delete = 3,
        Import = 4,
        ViewExport = 5,
        Export = 6,
        CreateFgnEntry = 7,
        /// <summary>
        /// Clone (8) has five alias spellings below: ActionCopy, Copy, COPY, CopyEntity and
        /// CreateClone.
        /// </summary>
        Clone = 8,
        EditRefEntry = 9,
        View = 10,
        EditExtRefEntry = 11,
        SelectRef = 12,
        RemoveRef = 13,
        Scan = 14,
        PrepareScan = 15,
        Group = 16,
        Separator = 17, // special element used to space out context menu items
        ExclusiveAction = 18, // action will be performed with exclusive access on the source. This may be a lock and/or DB locking of each entity
        DirectScan = 19,
        DirectScanEdit = 20,
        SelectFileAndCreate = 21,
        Destroy = 22,
        Analyze = 23,
        GetImportTemplate = 24,
        ViewRefEntry = 25,
        /// <summary>
        /// DialogConfig (26) is the last implicitly numbered member. The explicit numbering below
        /// starts at 27, so no later name collides with these values.
        /// </summary>
        DialogConfig = 26,
        // Names the import robot uses for the members above
        ScanImport = Scan,
        /// <summary>
        /// POST_MAIL is Import (4), not a separate code: parsing it yields the same value as Import
        /// and ImportEntities.
        /// </summary>
        POST_MAIL = Import,
        /// <summary>
        /// A_VIEW_ACTION equals View (10), as do ActionView, VIEW and ViewEntity.
        /// </summary>
        A_VIEW_ACTION = View,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        None = Unknown, CREATE = Create, CreateEntity = Create, ActionEdit = Edit, AT_Edit = Edit, EDIT = Edit,
        EditEntity = Edit, AT_Delete = Delete, DELETE = Delete, DeleteEntity = Delete, AT_Import = Import,
        IMPORT = Import, VIEW_EXPORT = ViewExport, AT_Export = Export, EXPORT = Export,
        ActionForeignCreate = CreateFgnEntry, ActionCopy = Clone, Copy = Clone, COPY = Clone, CopyEntity = Clone,
        CreateClone = Clone, AT_EditRef = EditRefEntry, EditRef = EditRefEntry, EditReferenceEntity = EditRefEntry,
        ActionView = View, VIEW = View, ViewEntity = View, RemoveReference = RemoveRef, AT_Scan = Scan,
        /// <summary>
        /// SCAN_IMPORT, SCANIMPORT, AT_Scan and ScanImport all resolve to Scan (14). DirectScan
        /// (19) and DirectScanEdit (20) have their own aliases on the next lines.
        /// </summary>
        SCAN_IMPORT = Scan, SCANIMPORT = Scan, GROUP = Group, GroupAction = Group, SEPARATOR = Separator,
        DIRECT_SCAN_IMPORT = DirectScan, DirectlyScan = DirectScan, SCAN_DIRECT = DirectScan,
        DIRECT_SCAN_IMPORT_EDIT = DirectScanEdit, DirectlyScanAndEdit = DirectScanEdit, DESTROY = Destroy,
        /// <summary>
        /// ANALYSE, AnalyzeData and AT_AnalyzeData resolve to Analyze (23), and ImportTemplate
        /// resolves to GetImportTemplate (24).
        /// </summary>
        ANALYSE = Analyze, AnalyzeData = Analyze, AT_AnalyzeData = Analyze, ImportTemplate = GetImportTemplate,
        /// <summary>
        /// From here each new name takes an explicit number, counting up by one per name. A name
        /// written as an alias (AnalyzeViewData, ImportEntities) takes no number, which leaves 151
        /// and 195 without a member, so casting either value prints as digits.
        /// </summary>
        ORDER_POS = 27, VALUE_EXPORT = 28, Entity = 29, TopicSelection = 30, Selection = 31, EditDialog = 32,
        ViewSelection = 33, ReportExport = 34, RemoveEntityFrom = 35, CopyAndEdit = 36, EditNew = 37, ShowDialog = 38,
        CreateMultiple = 39, DeleteMultiple = 40, BulkEditMultiple = 41, BulkEdit = 42, NewTab = 43, CustomEdit = 44,
        BusinessAction = 45, AddFile = 46, ActionEditReadonly = 47, ActionRefEditField = 48,
        ActionRefEditFieldOld = 49, ActionEditForCreate = 50, FreeReport = 51, CreateByContainer = 52,
        ButtonAction = 53, TransferSelectionData = 54, ChangeSelectionItemFromList = 55,
        ChangeSelectionItemByEdit = 56, EditData = 57, CreateOrEditSelectionItemToOtherView = 58,
        CreateOrEditSelectionItemAndLookUpRef = 59, DoubleClickSelectionItem = 60, OpenReport = 61,
        RefreshSelection = 62, RefreshCurrentView = 63, OpenPreview = 64, ToolbarButton = 65, PopupDropdown = 66,
        OpenFilter = 67, SelectAnalyzeView = 68, SelectionRelationButton = 69, CopyToClipboard = 70,
        ExecuteCustomAction = 71, ViewSelectedEntity = 72, EntityView = 73, CreateCurrentEntity = 74,
        ViewCurrentEntity = 75, SendMail = 76, CustomActionWithConfirmation = 77, SHOW_DIALOG = 78, SCAN_EDIT = 79,
        DRAW_EDIT = 80, PAC_EDIT = 81, AVDATA_EDIT = 82, DRAW = 83, PAC = 84, AVDATA = 85, DMS_SEARCH_AND_SET = 86,
        CreateExtReference = 87, NewVersion = 88, ChangeState = 89, ExportZipEncrypted = 90, RemoveFromMainGroup = 91,
        PrintEnvelope = 92, ParallelApproval = 93, PaperApproval = 94, Email = 95, Mailworks = 96,
        TransferToDevice = 97, CreateSerialDocument = 98, ExportOffice = 99, PrintEnvelopeDialog = 100,
        ExportZipClear = 101, EBillRequest = 102, ExportOfficeMerger = 103, XRechnungReceive = 104,
        ExportOfficeMerger_044 = 105, AttributeToFileName = 106, AttributeToFileNameCheckSearch = 107,
        AttributeToFileNameNoSearch = 108, ImportXmlInvoiceAttributes = 109, ShowInOtherView = 110, Close = 111,
        /// <summary>
        /// Report is 115 while REPORT is 167, so lookups of these names must keep case; a
        /// case-insensitive parse of that text cannot tell them apart.
        /// </summary>
        LoadVersions = 112, Select = 113, GetNextNumber = 114, Report = 115, SendEMail = 116, SendSMS = 117,
        Prompt = 118, Progress = 119, PromptRow = 120, TableRefLink = 121, TableRefEdit = 122, ViewPivot = 123,
        ViewGantt = 124, ViewKanban = 125, ShowFilterEditor = 126, ScanImportMail = 127, DesktopSearch = 128,
        CreateExtRef = 129, OpenRef = 130, OpenShortcut = 131, OpenScript = 132, OpenExe = 133,
        AT_ImportConfigurationXsd = 134, AT_CreateExtRef = 135, AT_Insert = 136, AT_InsertForce = 137,
        AT_MainEditRef = 138, AT_New = 139, AT_Update = 140, AT_ClearDatabase = 141, AT_SendXmlFile = 142,
        AT_SendXmlFileDistribution = 143, AT_GetXmlFileDistribution = 144, AT_GetXmlFile = 145,
        AT_SendXmlFileCollection = 146, AT_GetXmlFileCollection = 147, AT_ModifyPrivilegeXmlFile = 148,
        /// <summary>
        /// AnalyzeViewData is Analyze (23), not 151.
        /// </summary>
        CloneState = 149, ScanAction = 150, AnalyzeViewData = Analyze, EditForeignEntity = 152,
        EditReferenceEntityMultiple = 153, New = 154, EditCopy = 155, Substitute = 156, DeleteReferenceEntity = 157,
        Default = 158, Execute = 159, ExecuteMultiple = 160, FlaggedDelete = 161, INSERT = 162, UPDATE = 163,
        FILTER = 164, DOMAIN_ENTITY = 165, PRINT = 166, REPORT = 167, PROCEDURE = 168, WIZARD = 169,
        EXPORT_MODULE = 170, FILE_SCAN = 171, FILE_SCAN_PREP = 172, MAIL = 173, REMOTE_SCAN_UI = 174,
        REMOTE_SCAN_ERP = 175, REQUEST = 176, REQUEST_EDIT_OR_CREATE = 177, EDIT_OR_SHOW = 178, CREATE_AND_EDIT = 179,
        MENU = 180, IMPORTFEEDBACK = 181, BARCODE_PRINT = 182, BARCODE_ADD = 183, BARCODE_DELETE = 184,
        NORMAL_ACTION = 185, EDIT_OR_CREATE = 186, CREATE_OR_EDIT = 187, PREFILTERED_CREATE = 188,
        PREFILTERED_COPY = 189, IMPORT_MAIL = 190, PRINT_BARCODES = 191, ANALYZE_VIEW = 192, RenderReport = 193,
        /// <summary>
        /// ImportEntities is Import (4), not 195.
        /// </summary>
        AnalyzePivot = 194, ImportEntities = Import, NewFile = 196, NavigateDialog = 197, NavigateView = 198,
        NavigateOutlook = 199, ExportExcel = 200, ExportPDF = 201, ProcessReports = 202, ExportWord = 203,
        ExportCSV = 204, ExportLock = 205, ImportExcel = 206, CreateFileMergeJob = 207, ExportXLSX = 208,
        ShowChart = 209, OpenHelp = 210, OpenScanPreApp = 211, ViewDetailView = 212, OpenDetailView = 213,
        /// <summary>
        /// OpenScanApp (216) is the highest value. A new member given a number already in use
        /// becomes another alias of that code rather than a new one.
        /// </summary>
        OpenSelectView = 214, CustomExport = 215, OpenScanApp = 216,
    }
}
