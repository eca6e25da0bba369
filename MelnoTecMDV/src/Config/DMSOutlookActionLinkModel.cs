/*
 * Holds the settings for a mail action that saves messages into a DMS folder, serialized to JSON
 * and bound to a settings view. CopyFrom loads a stored model, and ParseLinkData recovers the
 * connection, target folder and four flags from its link. InitFields then queries that folder and
 * builds the mail field list, the default metadata fields and the folder's own fields, and
 * GenerateFields turns these into editable mappings. Mapping edits reach FieldData only through
 * SaveFields. GetActionLinkModel copies the settings out, and GenerateLinkData encodes folder and
 * flags back into link bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DevExpress.Mvvm;
using Newtonsoft.Json;

using MelnoTec.Common;
using MelnoTec.SME.GUI;

using TorroNix.Models;
using TorroNix.SystemItems;

using MelnoTec.DMS;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.ClientPlugin.Base;

namespace TorroNix.Config
{
    /// <summary>
    /// Opt-in serialization persists only members marked JsonProperty, so MailFields, Fields,
    /// FolderName, Connection and the commands are rebuilt at runtime, not stored.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    class DMSOutlookActionLinkModel : BindableClass, IDMSActionLinkModel
    {
        /// <summary>
        /// Lazy iterator of metadata ids, so the permission checks run only when InitFields
        /// enumerates it. A non-server connection yields just the first two ids. A server
        /// connection where neither flag is granted yields nine. NO_MAILFIELDLIST_V2 suppresses
        /// only UserColCategoryID, and NO_MAILFIELDLIST_V1 suppresses sender name and recipients.
        /// </summary>
        static internal IEnumerable<string> GetDefaultMailMetaData(SystemConnection connection)
        {
            yield return "ArchivedReceivedON";
            yield return "ArchivedPersonTO.Descr";

            if (connection.ContentConnection is ServerConnection)
            {
                if (!Helper.HasPermission(connection.Configuration, DMSConnection.NO_MAILFIELDLIST_V2))
                    yield return "UserColCategoryID";
                yield return "Category";

                yield return "ArchivingNotes";
                yield return "ArchivingTS";
                yield return "C_SENDER_SMTP_ADDR";

                if (!Helper.HasPermission(connection.Configuration, DMSConnection.NO_MAILFIELDLIST_V1)) {
                    yield return "C_SENDER_NAME";
                    yield return "C_RECIPIENTS_TO";
                }
            }
        }

        /// <summary>
        /// ParseLinkData rejects any link whose action differs from this value, and
        /// GenerateLinkData writes the same literal.
        /// </summary>
        private const string c_ActionName = "save_to_folder";
        private string m_FolderName;
        /// <summary>
        /// Starts as empty arrays so GenerateFields, SaveFields and the metadata setter can
        /// enumerate them before InitFields has run.
        /// </summary>
        private MelnoTec.DMS.Connection.Types.MetaField[] m_FolderFields = new MelnoTec.DMS.Connection.Types.MetaField[0];
        private MelnoTec.DMS.Connection.Types.MetaField[] m_DefaultMailMetaDataFields = new MelnoTec.DMS.Connection.Types.MetaField[0];

        /// <summary>
        /// Kept in a plain field rather than the property store so the setter can decide for itself
        /// which notifications to raise.
        /// </summary>
        private InitializationState m_InitializationState;

        /// <summary>
        /// FieldData is created first because later setters may remove entries from it. The
        /// commands are built last, and their can-execute checks read Connection and
        /// InitializationState.
        /// </summary>
        public DMSOutlookActionLinkModel()
        {
            FieldData = new Dictionary<string, string>();
            Name = string.Empty;
            FileName = "Saved_Snap_{DateTime}";
            ApplyToMail = true;
            ApplyToAttachment = false;
            MultiFile = true;
            SaveAsMsg = false;
            ShowDestinationDialog = true;
            DoVersion = true;
            DoArchive = false;
            InitializationState = InitializationState.NoConnection;
            FolderName = string.Empty;
            ConnectCommand = new DevExpress.Mvvm.DelegateCommand(PerformConnectCommand, CanPerformConnectCommand);
            SelectFolderCommand = new DevExpress.Mvvm.DelegateCommand(PerformSelectFolderCommand, CanPerformSelectFolderCommand);
        }

        [JsonProperty]
        public string Name
        {
            get { return GetProperty(() => Name); }
            set { SetProperty(() => Name, value); }
        }

        [JsonProperty]
        public string ItemId
        {
            get { return GetProperty(() => ItemId); }
            set { SetProperty(() => ItemId, value); }
        }

        [JsonProperty]
        public bool ShowDestinationDialog
        {
            get { return GetProperty(() => ShowDestinationDialog); }
            // Switching the dialog on after a successful load, with mappings present, asks for
            // confirmation. Declining returns without changing the value, and accepting drops the
            // folder fields' entries from FieldData. Fields are regenerated only when the stored
            // value actually changes. With the dialog on, GenerateFields builds no mappings, so
            // Fields becomes null.
            set {
                if (value && InitializationState == InitializationState.Successfull && Fields != null) {
                    if (HelperService?.Invoke()?.ShowMessage(tr._("Deleting or changing the destination folder will remove the current field mapping of the destination folder.\nDo you want to continue?"), tr._("Delete field mapping?"), MessageButton.YesNo) != MessageResult.Yes)
                        return;
                    foreach (DMSFieldMapping fm in Fields) {
                        if (FieldData.ContainsKey(fm.FieldInfo.FieldName))
                            FieldData.Remove(fm.FieldInfo.FieldName);
                    }
                }
                if (SetProperty(() => ShowDestinationDialog, value)) {
                    GenerateFields();
                }
            }
        }

        public bool CanEditVersion
        {
            get { return GetProperty(() => CanEditVersion); }
            private set { SetProperty(() => CanEditVersion, value); }
        }

        [JsonProperty]
        public bool DoVersion
        {
            get { return GetProperty(() => DoVersion); }
            // Clearing versioning also clears archiving, so DoArchive can be true only alongside
            // DoVersion. Setting DoVersion true leaves DoArchive as it was.
            set {
                SetProperty(() => DoVersion, value);
                if (!value)
                    DoArchive = false;
            }
        }

        [JsonProperty]
        public bool DoArchive
        {
            get { return GetProperty(() => DoArchive); }
            set { SetProperty(() => DoArchive, value); }
        }

        [JsonProperty]
        public bool AddDefaultMailMetaDataToDestinationFolder
        {
            get { return GetProperty(() => AddDefaultMailMetaDataToDestinationFolder); }
            // Turning the default metadata off after a successful load asks for confirmation and
            // then removes those metadata ids from FieldData. While it is on, GenerateFields omits
            // folder fields that are already default metadata.
            set {
                if (!value && InitializationState == InitializationState.Successfull && Fields != null) {
                    if (HelperService?.Invoke()?.ShowMessage(tr._("Removing the default metadata of the mail, will remove the current field mapping of the destination folder.\nDo you want to continue?"), tr._("Delete field mapping?"), MessageButton.YesNo) != MessageResult.Yes)
                        return;
                    foreach (MelnoTec.DMS.Connection.Types.MetaField mmf in m_DefaultMailMetaDataFields) {
                        if (FieldData.ContainsKey(mmf.Id))
                            FieldData.Remove(mmf.Id);
                    }
                }
                if (SetProperty(() => AddDefaultMailMetaDataToDestinationFolder, value)) {
                    GenerateFields();
                }
            }
        }

        [JsonProperty]
        public bool AssignCategory
        {
            get { return GetProperty(() => AssignCategory); }
            set { SetProperty(() => AssignCategory, value); }
        }

        [JsonProperty]
        public string Category
        {
            get { return GetProperty(() => Category); }
            set { SetProperty(() => Category, value); }
        }

        [JsonProperty]
        public string FileName
        {
            get { return GetProperty(() => FileName); }
            set { SetProperty(() => FileName, value); }
        }

        [JsonProperty]
        public bool SaveAsMsg
        {
            get { return GetProperty(() => SaveAsMsg); }
            set { SetProperty(() => SaveAsMsg, value); }
        }

        /// <summary>
        /// The setter is private, so the dictionary instance stays fixed. CopyFrom and SaveFields
        /// change it in place, and each DMSFieldMapping is handed this same reference.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string> FieldData
        {
            get { return GetProperty(() => FieldData); }
            private set { SetProperty(() => FieldData, value); }
        }

        [JsonProperty]
        public bool MultiFile
        {
            get { return GetProperty(() => MultiFile); }
            set { SetProperty(() => MultiFile, value); }
        }

        [JsonProperty]
        public bool MoveToFolder
        {
            get { return GetProperty(() => MoveToFolder); }
            set { SetProperty(() => MoveToFolder, value); }
        }

        [JsonProperty]
        public string MoveToFolderName
        {
            get { return GetProperty(() => MoveToFolderName); }
            set { SetProperty(() => MoveToFolderName, value); }
        }

        [JsonProperty]
        public bool ApplyToMail
        {
            get { return GetProperty(() => ApplyToMail); }
            set { SetProperty(() => ApplyToMail, value); }
        }

        [JsonProperty]
        public bool ApplyToAttachment
        {
            get { return GetProperty(() => ApplyToAttachment); }
            set { SetProperty(() => ApplyToAttachment, value); }
        }

        public OfficeField[] MailFields
        {
            get { return GetProperty(() => MailFields); }
            set { SetProperty(() => MailFields, value); }
        }

        public DMSFieldMapping[] Fields
        {
            get { return GetProperty(() => Fields); }
            set { SetProperty(() => Fields, value); }
        }

        public string FolderName
        {
            // Combines the connection name with the stored path. For example, connection "Main"
            // and path "/Projects/A" give ":/Main/Projects/A". Without a connection only the path
            // is returned, and with neither it returns an empty string.
            get {
                string folderName = string.Empty;
                if (Connection != null)
                    folderName = ":/" + Connection.Name;
                if (!string.IsNullOrEmpty(m_FolderName))
                    folderName += m_FolderName;
                return folderName;
            }
            set {
                // A change notification is raised only when the stored path changes; replacing
                // Connection alone raises none.
                if (string.Compare(m_FolderName, value) != 0) {
                    m_FolderName = value;
                    RaisePropertyChanged("FolderName");
                }
            }
        }

        public Func<ISMEHelperService> HelperService { get; set; }

        public SystemConnection Connection { get; set; }

        internal InitializationState InitializationState
        {
            get { return m_InitializationState; }
            // ShowConnectButton is recomputed on every assignment, but EmptyMailFieldList and Hint
            // are notified only when the state really changes.
            private set {
                bool changed = value != m_InitializationState;
                m_InitializationState = value;
                ShowConnectButton = m_InitializationState == InitializationState.NotConnected;
                if (changed) {
                    RaisePropertiesChanged("EmptyMailFieldList");
                    RaisePropertiesChanged("Hint");
                }
            }
        }

        public bool ShowConnectButton
        {
            get { return GetProperty(() => ShowConnectButton); }
            set { SetProperty(() => ShowConnectButton, value); }
        }

        public string Hint
        {
            get {
                switch (InitializationState) {
                    case InitializationState.NotConnected:
                        return tr._("Not Connected");
                    case InitializationState.NoFolderInfo:
                        return tr._("Information about the folder could not be obtained");
                    case InitializationState.Successfull:
                        return null;
                    // Covers NoConnection and any other state not listed above.
                    default:
                        return tr._("No connection");
                }
            }
        }

        public DelegateCommand SelectFolderCommand { get; private set; }

        public DelegateCommand ConnectCommand { get; private set; }

        /// <summary>
        /// Clears Fields first so that an early exit leaves no stale mappings. It stops at the
        /// first failing check and records why in InitializationState. Successfull is set only at
        /// the end, after GenerateFields, so the state is still the previous one while the mappings
        /// are built.
        /// </summary>
        internal void InitFields(SystemConnection connection)
        {
            Fields = null;
            if (connection == null) {
                InitializationState = InitializationState.NoConnection;
                return;
            }
            if (!connection.Connected) {
                InitializationState = InitializationState.NotConnected;
                return;
            }
            MelnoTec.DMS.Connection.Types.FolderInfo folderInfo = connection.GetFolder(ItemId);
            if (folderInfo == null) {
                InitializationState = InitializationState.NoFolderInfo;
                return;
            }

            // The root item gets an empty path, so FolderName shows only the connection part; any
            // other folder becomes its path plus "/" plus its name.
            if (string.Compare(ItemId, "root:/") != 0)
                FolderName = folderInfo.Path + "/" + folderInfo.Name;
            else
                FolderName = string.Empty;
            // A folder that always creates versions forces DoVersion on and locks the option;
            // otherwise the user may change it.
            if (!folderInfo.CreateVersionCreate) {
                CanEditVersion = true;
            } else {
                CanEditVersion = false;
                DoVersion = true;
            }

            // Server connections get version 2 unless the V2 flag is granted, then version 1
            // unless the V1 flag is granted, and otherwise 0. Non-server connections always get 0.
            FieldListVersion = 0;
            if (connection.ContentConnection is ServerConnection) {
                if (!Helper.HasPermission(connection.Configuration, DMSConnection.NO_MAILFIELDLIST_V2))
                    FieldListVersion = 2;
                else if (!Helper.HasPermission(connection.Configuration, DMSConnection.NO_MAILFIELDLIST_V1))
                    FieldListVersion = 1;
            }
            // The ProcessMail entry is removed from the list that mappings can choose from.
            MailFields = OfficeField.GetMailFieldList(FieldListVersion).Where(a => a.FieldName != "ProcessMail").ToArray();
            // A null result from GetFields becomes an empty array, keeping the invariant that both
            // field arrays are never null after a load.
            m_DefaultMailMetaDataFields = connection.GetFields(GetDefaultMailMetaData(connection).ToArray())?.ToArray() ?? new MelnoTec.DMS.Connection.Types.MetaField[0];
            m_FolderFields = connection.GetFields(folderInfo.Fields.Select(a => a.FieldId).ToArray())?.ToArray() ?? new MelnoTec.DMS.Connection.Types.MetaField[0];
            GenerateFields();

            InitializationState = InitializationState.Successfull;
        }

        public int FieldListVersion
        {
            get { return GetProperty(() => FieldListVersion); }
            set { SetProperty(() => FieldListVersion, value); }
        }

        /// <summary>
        /// Builds mappings only when the destination dialog is off, because only then is the target
        /// folder fixed. For example, with folder fields A, B and ArchivingTS and default metadata
        /// enabled, ArchivingTS is skipped and A and B remain. An empty result is stored as null,
        /// which the flag setters test for.
        /// </summary>
        private void GenerateFields()
        {
            List<DMSFieldMapping> fields = new List<DMSFieldMapping>();
            if (!ShowDestinationDialog && m_FolderFields != null) {
                foreach (MelnoTec.DMS.Connection.Types.MetaField mf in m_FolderFields) {
                    if (!AddDefaultMailMetaDataToDestinationFolder || !m_DefaultMailMetaDataFields.Any(a => a.Id == mf.Id))
                        fields.Add(new DMSFieldMapping(mf, FieldData, MailFields));
                }
            }
            Fields = fields.ToArray();
            if (Fields.Length == 0)
                Fields = null;
        }

        public void SaveFields()
        {
            // Does nothing unless the last load succeeded, so a failed load never wipes stored
            // data. Otherwise FieldData is rebuilt from scratch, dropping entries for fields no
            // longer mapped.
            if (InitializationState == InitializationState.Successfull) {
                FieldData.Clear();
                if (Fields != null) {
                    // Mappings without a selected source are skipped. Text mappings store their
                    // literal text, and the others store the source name in percent signs, for
                    // example "%Subject%".
                    foreach (DMSFieldMapping fm in Fields.Where(a => !string.IsNullOrEmpty(a.Field))) {
                        if (fm.IsText)
                            FieldData[fm.FieldInfo.FieldName] = fm.Text;
                        else
                            FieldData[fm.FieldInfo.FieldName] = "%" + fm.Field + "%";
                    }
                }
                // Adds an entry for each default metadata id that DMSFieldMapping.GetField can
                // resolve, again wrapped in percent signs. Ids it cannot resolve are left out.
                if (AddDefaultMailMetaDataToDestinationFolder) {
                    foreach (MelnoTec.DMS.Connection.Types.MetaField mmf in m_DefaultMailMetaDataFields) {
                        string field = DMSFieldMapping.GetField(mmf.Id);
                        if (!string.IsNullOrEmpty(field))
                            FieldData[mmf.Id] = "%" + field + "%";
                    }
                }
            }
        }

        internal byte[] GenerateLinkData()
        {
            DMSActionLink al = new DMSActionLink();
            al.Action = "save_to_folder";
            // Four characters in a fixed order: dialog, version, archive, metadata. Dialog off,
            // version on, archive off and metadata on gives "0101", which ParseLinkData reads back
            // by position.
            al.Param = (ShowDestinationDialog ? "1" : "0") + (DoVersion ? "1" : "0") + (DoArchive ? "1" : "0") + (AddDefaultMailMetaDataToDestinationFolder ? "1" : "0");
            al.Data = ItemId;
            return System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(al));
        }

        /// <summary>
        /// ParseLinkData runs before FieldData is refilled, because its flag setters may remove
        /// entries. Clearing and copying afterwards restores the stored values, and InitFields then
        /// loads the folder. If parsing throws, the properties assigned before it keep their new
        /// values.
        /// </summary>
        internal void CopyFrom(MelnoTec.DMS.OutlookActionLinkModel other)
        {
            Name = other.Name;
            AssignCategory = other.AssignCategory;
            Category = other.Category;
            FileName = other.FileName;
            SaveAsMsg = other.SaveAsMsg;
            MoveToFolder = other.MoveToFolder;
            MoveToFolderName = other.MoveToFolderName;
            ApplyToMail = other.ApplyToMail;
            ApplyToAttachment = other.ApplyToAttachment;
            MultiFile = other.MultiFile;
            ParseLinkData(other.ActionLink);
            FieldData.Clear();
            foreach (KeyValuePair<string, string> s in other.FieldData)
                FieldData[s.Key] = s.Value;
            InitFields(Connection);
        }

        private void ParseLinkData(string link)
        {
            // Resolves the connection from the link's URI and fails with an exception if none is
            // known.
            ActionLink.SplitLink(link, out Uri connectionUri, out string action, out byte[] data);
            string down;
            Connection = ConnectionManager.ConnectionForUri(connectionUri, out down);
            if (Connection == null)
                throw new Exception(tr._("Unknown connection"));
            DMSActionLink al = JsonConvert.DeserializeObject<DMSActionLink>(System.Text.Encoding.UTF8.GetString(data));
            // A null deserialization result also fails this comparison, so al is not null when its
            // Data and Param are read below.
            if (string.Compare(al?.Action, c_ActionName) != 0)
                throw new Exception(tr._("Unknown action"));
            ItemId = al.Data;
            ShowDestinationDialog = IsSet(al.Param, 0);
            DoVersion = IsSet(al.Param, 1);
            DoArchive = IsSet(al.Param, 2);
            AddDefaultMailMetaDataToDestinationFolder = IsSet(al.Param, 3);
        }

        /// <summary>
        /// Missing or shorter parameters read as false. For example, "10" at index 2 gives false,
        /// so an older link with fewer flags leaves the later flags off.
        /// </summary>
        private bool IsSet(string param, int index) => !string.IsNullOrEmpty(param) && param.Length > index && param[index] == '1';

        private void PerformSelectFolderCommand()
        {
            TorroNix.Views.FileDialog dlg = new TorroNix.Views.FileDialog("Select destination folder");
            // Single selection only, and the result is applied only when exactly one item comes
            // back. InitFields runs on that item's own connection.
            using (OpenFileDialogModel fde = new OpenFileDialogModel(dlg.Window, Connection, true, false) { MultiSelection = false }) {
                if (TorroNix.Views.FileDialog.Show(new WpfParentWindow(HelperService?.Invoke()?.CurrentWindow), dlg, fde) == true) {
                    try {
                        BaseItem[] items = fde.SelItems?.ToArray();
                        if (items != null && items.Length == 1) {
                            ItemId = items[0].Id;
                            InitFields(items[0].Connection);
                        }
                    } catch (Exception ex) {
                        // Failures while applying the selection are logged and not rethrown, so
                        // the dialog closes without changing the state further.
                        Logging.WriteException(ex);
                    }
                }
            }
        }

        private bool CanPerformSelectFolderCommand()
        {
            return Connection != null && Connection.Connected;
        }

        /// <summary>
        /// Connects only if needed, then reloads the folder. Any exception is swallowed; if the
        /// connect call throws, InitFields is skipped and the state stays NotConnected.
        /// </summary>
        private void PerformConnectCommand()
        {
            try {
                if (!Connection.Connected)
                    Connection.Connect(false, true, false);
                InitFields(Connection);
            } catch {
            }
        }

        /// <summary>
        /// Enabled only in the NotConnected state, which is also the only state in which
        /// ShowConnectButton is true.
        /// </summary>
        private bool CanPerformConnectCommand()
        {
            return InitializationState == InitializationState.NotConnected && Connection != null;
        }

        /// <summary>
        /// Copies the persisted settings into a fresh model, and FieldData is copied entry by entry
        /// into the model's own dictionary. ItemId and the four flags are not copied here; they
        /// travel in the link data from GenerateLinkData. SaveAttachments is always written as
        /// false.
        /// </summary>
        internal MelnoTec.DMS.OutlookActionLinkModel GetActionLinkModel()
        {
            MelnoTec.DMS.OutlookActionLinkModel model = new MelnoTec.DMS.OutlookActionLinkModel();
            model.Name = Name;
            model.PlugInName = "MelveVo";
            model.AssignCategory = AssignCategory;
            model.Category = Category;
            model.FileName = FileName;
            model.SaveAsMsg = SaveAsMsg;
            model.MoveToFolder = MoveToFolder;
            model.MoveToFolderName = MoveToFolderName;
            model.ApplyToMail = ApplyToMail;
            model.ApplyToAttachment = ApplyToAttachment;
            model.SaveAttachments = false;
            model.MultiFile = MultiFile;
            model.FieldData.Clear();
            foreach (KeyValuePair<string, string> s in FieldData)
                model.FieldData[s.Key] = s.Value;
            return model;
        }

        /// <summary>
        /// Throws on the first missing value. A file name is required only when the action applies
        /// to the mail itself.
        /// </summary>
        public void Check()
        {
            if (string.IsNullOrEmpty(Name))
                throw new Exception(tr._("Name is missing."));
            if (ApplyToMail && string.IsNullOrEmpty(FileName))
                throw new Exception(tr._("Filename is missing."));
        }
    }
}
