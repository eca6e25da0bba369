/*
 * Supports editing and storing an Office "save to folder" action against a DMS connection.
 * DMSFieldMapping wraps a server field into a base field mapping, and DMSOfficeActionLinkModel is
 * the bindable, JSON-serialized action model. CopyFrom loads an existing action by parsing its
 * link to find the connection and folder, then InitFields queries that folder, sets
 * InitializationState and builds mapping rows through GenerateFields. SaveFields writes the rows
 * back into FieldData, and GetActionLinkModel and GenerateLinkData produce the outgoing model and
 * link bytes. The connect and select-folder commands both end by rerunning InitFields.
 */
using TorroNix.Models;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Configuration;
using System.Text;
using MelnoTec.DMS.ClientPlugin.Base;

namespace TorroNix.Config
{
    public class DMSFieldMapping: MelnoTec.DMS.FieldMapping
    {
        /// <summary>
        /// The MetaField's Name becomes the display name, its Id the field name, and its Type
        /// string is parsed by ExtActionFieldInfo.GetTypeFromString; fieldData and mailFields go to
        /// the base unchanged.
        /// </summary>
        internal DMSFieldMapping(MetaField mf, IDictionary<string, string> fieldData, IEnumerable<MelnoTec.DMS.OfficeField> mailFields)
            :base(new ExtActionFieldInfo { DisplayName = mf.Name, FieldName = mf.Id, Type = ExtActionFieldInfo.GetTypeFromString(mf.Type) }, fieldData, mailFields)
        {

        }

        /// <summary>
        /// Looks up a fixed id string in a switch and returns the matching field name. Several
        /// names are reached from two different ids. Any id not listed returns String.Empty, not
        /// null.
        /// </summary>
        internal static string GetField(string id)
        {
            switch (id)
            {
                case "d7ad977c-f19a-41c8-9522-fd832938ee4b":
                    return "Ablagepfad";
                case "bacc2d66-462b-4fce-97a2-68e39ddae8c3":
                    return "Anhang";
                case "439b491f-c7d0-4e3c-bc3e-44eca9c94a70":
                    return "Archivierungsdatum";
                case "cb06768a-297c-40aa-8c96-644ddf062b94":
                    return "Archivkey";
                case "261871d9-ef18-4abe-b06a-c925fc77ecd9":
                    return "Aufbewahrungsfrist";
                case "33f50fd2-5c29-4270-a554-c2c6b3939830":
                    return "Aufbewahrungsfristende";
                case "df1fde32-90b5-40af-b031-42ac4bbdd219":
                    return "Aufbewahrungsgrundfrist";
                case "7d4fd0f0-0743-48e2-a0ee-b915293e935b":
                    return "Autor";
                case "6c550a8d-bf50-4300-a9c4-2f519abc419c":
                    return "Betreff";
                case "7b4e2d3b-6cec-4d49-9364-036cd9082c4c":
                    return "Bodyformat";
                case "6e41088c-1b66-4b6c-8f69-def3f4e1c7cd":
                    return "CC";
                case "5d06e0c8-349f-408b-a713-d3b91e162174":
                    return "CC_Namen";
                case "d91527ed-8f57-4a74-9238-c22cc727b53c":
                    return "CC_Adressen";
                case "35f5b7a3-8d11-40fd-962c-46c612efec53":
                    return "Eingangsdatum";
                case "08f24e76-efa5-49a9-9e9a-7f0effa15f34":
                    return "E-Mail_Domäne";
                case "9d65b532-30ed-4e78-8d92-142f3a5d08ad":
                    return "Versanddatum";
                case "eb1da7bd-2cd0-4bdc-8f03-9197c22190aa":
                case "c1b57700-4480-4903-972c-780d1ed53a27":
                    return "Mandant";
                case "1c0474a8-e828-4eb0-9b35-7516a7cc5c48":
                    return "Nachricht_größe";
                case "928de2df-39ce-45ad-9e7b-e4c5421fdb08":
                    return "Outlook Konversations ID";
                case "fa1cec71-43bd-43d0-8e98-4f036fb3b9b5":
                    return "Outlook_Label";
                case "0efbc76c-7444-4aff-9759-50c202b796a2":
				case "5caf7984-aea9-430d-8d51-48e5f4205c25":
					return "Prioritätsflag";
				case "3c65f104-cc44-4f8a-a084-04c7aa32fe3d":
					return "Rücklauf_Bestätigungsstatus";
				case "fd388238-8645-4a97-8b90-eb6e1880ae53":
					return "Sendername";
				case "11479da0-079e-400d-a01b-daa7c4df46e5":
                case "b58aff42-7a22-4bf9-a3a7-5eedf841542d":
					return "Sensitivität";
				case "e1759bc0-aaf9-44d8-8ab6-d09c62bd7d0b":
					return "Von";
				case "2440184b-4a83-4859-96ef-b437b8948358":
					return "Von_Adresse";
				case "2242b539-418f-4d4e-8e4a-35631e579bf6":
					return "Von_Domäne";
				case "dedae533-144c-471b-baa5-2112a43190c5":
					return "SMTP_nachricht_header";
				default:
					return String.Empty;
			}
        }
    }

    /// <summary>
    /// Opt-in serialization writes only members marked JsonProperty, so Fields, DocFields,
    /// Connection, HelperService and InitializationState are left out of the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    class DMSOfficeActionLinkModel : BindableClass, IDMSActionLinkModel
    {
        /// <summary>
        /// A new action targets all three Office applications, checks out, versions without
        /// archiving and shows the destination dialog. The state starts at NoConnection, so Hint
        /// shows the not-defined text until InitFields runs.
        /// </summary>
        public DMSOfficeActionLinkModel()
        {
            FieldData = new Dictionary<string, string>();
            Name = string.Empty;
            FileName = "<Mail-Betreff>.msg";
            CreateCheckout = true;
            ApplyToWord = true;
            ApplyToExcel = true;
            ApplyToPowerPoint = true;
            ShowDestinationDialog = true;
            DoVersion = true;
            DoArchive = false;
			InitializationState = InitializationState.NoConnection;
            FolderName = string.Empty;
			this.ConnectCommand = new DelegateCommand(PerformConnectCommand, CanPerformConnectCommand);
			this.SelectFolderCommand = new DelegateCommand(PerformSelectFolderCommand, CanPerformSelectFolderCommand);
		}

        /// <summary>
        /// The number of entries depends on the connection. Any connection that is not a
        /// ServerConnection gives 2. A server connection gives 2, plus 1 without the
        /// NO_MAILFIELDLIST_V2 permission, plus 4, plus 2 more unless NO_MAILFIELDLIST_V1 is
        /// granted. For example, neither permission gives 9 entries and both give 6.
        /// </summary>
        internal static IEnumerable<string> GetDefaultMailMetaData(SystemConnection connection)
        {
            yield return "";
            yield return "";
            if (!(connection.ContentConnection is MelnoTec.DMS.Connection.ServerConnection))
                yield break;
            if (!Helper.HasPermission(connection.Configuration, MelnoTec.DMS.Connection.DMSConnection.NO_MAILFIELDLIST_V2))
                yield return "";
            yield return "";
            yield return "";
            yield return "";
            yield return "";
            if (Helper.HasPermission(connection.Configuration, MelnoTec.DMS.Connection.DMSConnection.NO_MAILFIELDLIST_V1))
                yield break;
            yield return "";
            yield return "";
        }

        /// <summary>
        /// GenerateLinkData writes this name into the link, and ParseLinkData rejects any link
        /// whose JSON Action differs from it.
        /// </summary>
        private const string c_ActionName = "save_to_folder";

        [JsonProperty]
        public string Name { get { return GetProperty(() => Name); } set { SetProperty(() => Name, value); } }
        [JsonProperty]
        public string ItemId { get { return GetProperty(() => ItemId); } set { SetProperty(() => ItemId, value); } }

        [JsonProperty]
        public bool ShowDestinationDialog
        {
            get
            {
                return GetProperty(() => ShowDestinationDialog);
            }

            // Turning the dialog on after fields are loaded needs a Yes from the helper service.
            // If the service is missing or returns null, the result is not Yes, so the change is
            // dropped. After a Yes, the folder fields' entries are removed from FieldData. The
            // prompt can also appear when ParseLinkData sets this property on an already
            // initialized model.
            set
            {
                if (value && InitializationState == InitializationState.Successfull && Fields != null)
                {
                    if (HelperService?.Invoke()?.ShowMessage(tr._("Wenn der Nutzer den Ordner wählen kann, werden die bereits eingegebenen Ordner-Felder gelöscht. Fortfahren?"), tr._("Fortfahren"), MessageButton.YesNo) != MessageResult.Yes)
                        return;
                    foreach (var item in Fields)
                    {
                        if (FieldData.ContainsKey(item.FieldInfo.FieldName))
                            FieldData.Remove(item.FieldInfo.FieldName);
                    }
                }
                // GenerateFields runs only when the value really changed; with the dialog on it
                // leaves Fields null.
                if (SetProperty(() => ShowDestinationDialog, value))
                    GenerateFields();
            }
        }

        /// <summary>
        /// Set by InitFields; false when the folder itself creates versions, in which case
        /// DoVersion is forced on.
        /// </summary>
        public bool CanEditVersion { get { return GetProperty(() => CanEditVersion); } private set { SetProperty(() => CanEditVersion, value); } }

        [JsonProperty]
        public bool DoVersion
        {
            get
            {
                return GetProperty(() => DoVersion);
            }
            // Clearing versioning also clears DoArchive; setting it to true leaves DoArchive as it
            // was.
            set
            {
                SetProperty(() => DoVersion, value);
                if (!value)
                    DoArchive = false;
            }
        }

        [JsonProperty]
        public bool DoArchive
        {
            get
            {
                return GetProperty(() => DoArchive);
            }
            set
            {
                SetProperty(() => DoArchive, value);
            }
        }

        [JsonProperty]
        public string FileName { get { return GetProperty(() => FileName); } set { SetProperty(() => FileName, value); } }
        /// <summary>
        /// The private setter is used only by the constructor. The same instance is passed to each
        /// DMSFieldMapping in GenerateFields, and SaveFields and CopyFrom clear and refill it in
        /// place.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string> FieldData { get { return GetProperty(() => FieldData); } private set { SetProperty(() => FieldData, value); } }
        [JsonProperty]
        public bool ApplyToWord { get { return GetProperty(() => ApplyToWord); } set { SetProperty(() => ApplyToWord, value); } }
        [JsonProperty]
        public bool ApplyToExcel { get { return GetProperty(() => ApplyToExcel); } set { SetProperty(() => ApplyToExcel, value); } }
        [JsonProperty]
        public bool ApplyToPowerPoint { get { return GetProperty(() => ApplyToPowerPoint); } set { SetProperty(() => ApplyToPowerPoint, value); } }
        [JsonProperty]
        public bool CreateCheckout { get { return GetProperty(() => CreateCheckout); } set { SetProperty(() => CreateCheckout, value); } }

        /// <summary>
        /// Document field list for FieldListVersion, passed to every mapping row as its selectable
        /// mail fields.
        /// </summary>
        public MelnoTec.DMS.OfficeField[] DocFields { get { return GetProperty(() => DocFields); } set { SetProperty(() => DocFields, value); } }

        /// <summary>
        /// Null rather than an empty array when there are no rows, which the ShowDestinationDialog
        /// setter and SaveFields both check.
        /// </summary>
        public DMSFieldMapping[] Fields { get { return GetProperty(() => Fields); } set { SetProperty(() => Fields, value); } }

        /// <summary>
        /// The getter prefixes "/" and the connection name to the stored path. For example, a
        /// connection "Main" and a stored "/Projects/A" give "/Main/Projects/A", and with no
        /// connection and no path it is empty. The setter raises a change only when the text
        /// differs.
        /// </summary>
        public string FolderName { get { string ret = string.Empty; if (Connection != null) ret = "/" + Connection.Name; if (!string.IsNullOrEmpty(m_FolderName)) ret += m_FolderName; return ret; } set { if (string.Compare(m_FolderName, value) != 0) { m_FolderName = value; RaisePropertyChanged("FolderName"); } } }

        private string m_FolderName;

        /// <summary>
        /// Resolved at each use. When it or its result is null, no confirmation is shown and the
        /// folder dialog gets no owner window.
        /// </summary>
        public Func<ISMEHelperService> HelperService { get; set; }

        /// <summary>
        /// Set by ParseLinkData. InitFields works on the connection it is passed and does not
        /// assign this property.
        /// </summary>
        public SystemConnection Connection { get; set; }

        /// <summary>
        /// Field metadata of the current folder, kept as an empty array rather than null so that
        /// GenerateFields can rebuild rows when the dialog flag changes.
        /// </summary>
        private MetaField[] m_FolderFields = new MetaField[0];

        private InitializationState m_InitializationState;
        internal InitializationState InitializationState { 
            get { return m_InitializationState; }
            // ShowConnectButton is recomputed on every set and is true only for NotConnected. The
            // Hint and warning picture notifications fire only when the state actually changes.
            private set
            {
                bool RaiseChanged = value != m_InitializationState;
                m_InitializationState = value;
                ShowConnectButton = m_InitializationState == InitializationState.NotConnected;
                if (RaiseChanged)
                {
                    RaisePropertiesChanged(new string[] { "ShowWarnPictureVisibility" });
                    RaisePropertiesChanged(new string[] { "Hint" });
                }
            }
        }

		public bool ShowConnectButton { get { return GetProperty(() => ShowConnectButton); } set { SetProperty(() => ShowConnectButton, value); } }


		public string Hint { get
            {
                switch (InitializationState)
                {
                    case InitializationState.NotConnected:
                        return tr._("Zielablage des Ordners konnte nicht verbunden werden."); 
                    case InitializationState.NoFolderInfo:
                        return tr._("Informationen zum Zielordner konnten nicht gelesen werden.");
                    // The default label shares the NoConnection text, so any unlisted state shows
                    // that hint; only Successfull gives null.
                    default:
                    case InitializationState.NoConnection:
                        return tr._("Der Ablage-Ordner ist für die Ablage noch nicht definiert.");
                    case InitializationState.Successfull:
                        return null;
                }

            } }
        public DelegateCommand SelectFolderCommand { get; private set; }
        public DelegateCommand ConnectCommand { get; private set; }

        /// <summary>
        /// Fields is cleared first so that stale rows never outlive a failed reload. Each failed
        /// check (no connection, not connected, folder not found) sets its own state and returns.
        /// Only a full pass ends in Successfull.
        /// </summary>
        internal void InitFields(SystemConnection connection)
        {
            Fields = null;
            if (connection == null)
            {
                InitializationState = InitializationState.NoConnection;
                return;
            }
            if (!connection.Connected)
            {
                InitializationState = InitializationState.NotConnected;
                return;
            }

            var folderInfo = connection.GetFolder(ItemId);
            if (folderInfo == null)
            {
                InitializationState = InitializationState.NoFolderInfo;
                return;
            }
            // An ItemId of "/" stands for the root, so only the connection name shows in
            // FolderName.
            if (string.Compare(ItemId, "/") != 0)
                FolderName = folderInfo.Path + "/" + folderInfo.Name;
            else
                FolderName = string.Empty;

            // A folder that already creates versions locks versioning on; otherwise the user may
            // toggle it.
            if (!folderInfo.CreateVersionCreate)
            {
                CanEditVersion = true;
            }
            else
            {
                CanEditVersion = false;
                this.DoVersion = true;
            }

            FieldListVersion = 1;
            DocFields = MelnoTec.DMS.OfficeField.GetDocumentFieldList(FieldListVersion).ToArray();
            // Folder field ids are resolved to metadata, and a null result becomes an empty array
            // so that GenerateFields can loop safely.
            m_FolderFields = connection.GetFields(folderInfo.Fields.Select(a => a.FieldId).ToArray())?.ToArray() ?? new MetaField[0];
            GenerateFields();
            // The state turns Successfull only after the rows exist, which the
            // ShowDestinationDialog prompt and SaveFields rely on.
            InitializationState = InitializationState.Successfull;
        }

        public int FieldListVersion { get { return GetProperty(() => FieldListVersion); } set { SetProperty(() => FieldListVersion, value); } }

        private void GenerateFields()
        {
            var fields = new List<DMSFieldMapping>();
            // With the destination dialog on, no rows are made. Otherwise each folder field gets
            // one row that shares FieldData and DocFields.
            if (!ShowDestinationDialog)
            {
                if (m_FolderFields != null)
                {
                    foreach (var item in m_FolderFields)
                        fields.Add(new DMSFieldMapping(item, FieldData, DocFields));
                }
            }
            Fields = fields.ToArray();
            if (Fields.Length == 0)
                Fields = null;
        }

        /// <summary>
        /// Runs only after a successful InitFields, so an unreachable folder keeps the loaded
        /// FieldData instead of wiping it. Only rows with a non-empty Field are stored, including
        /// text rows. A text row stores its literal text; any other row stores a placeholder, so
        /// Field "Subject" becomes "${Subject}".
        /// </summary>
        public void SaveFields()
        {
            if (InitializationState == InitializationState.Successfull)
            {
                FieldData.Clear();
                if (Fields != null)
                {
                    foreach (var item in Fields.Where(a => !string.IsNullOrEmpty(a.Field)))
                    {
                        if (item.IsText)
                            FieldData[item.FieldInfo.FieldName] = item.Text;
                        else
                            FieldData[item.FieldInfo.FieldName] = "${" + item.Field + "}";
                    }
                }
            }
        }

        internal byte[] GenerateLinkData()
        {
            var link = new DMSActionLink();
            link.Action = c_ActionName;
            // Param is four characters: dialog, version, archive and a constant "0". For example,
            // dialog off with versioning on and archiving off gives "0100". ParseLinkData reads
            // back the first three through IsSet.
            link.Param = (ShowDestinationDialog ? "1" : "0") + (DoVersion ? "1" : "0") + (DoArchive ? "1" : "0") + "0";
            link.Data = ItemId;
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(link));
        }

        /// <summary>
        /// Order matters here. ParseLinkData sets Connection and ItemId, and FieldData is refilled,
        /// before InitFields builds the rows over them. If ParseLinkData throws, FieldData is left
        /// untouched. The Application flags are split into the three Apply properties with HasFlag.
        /// </summary>
        internal void CopyFrom(MelnoTec.DMS.OfficeActionLinkModel other)
        {
            Name = other.Name;
            FileName = other.FileName;
            CreateCheckout = other.CreateCheckout;
            ApplyToWord = other.Application.HasFlag(MelnoTec.DMS.OfficeApplication.Word);
            ApplyToExcel = other.Application.HasFlag(MelnoTec.DMS.OfficeApplication.Excel);
            ApplyToPowerPoint = other.Application.HasFlag(MelnoTec.DMS.OfficeApplication.PowerPoint);
            ParseLinkData(other.ActionLink);
            FieldData.Clear();
            foreach (var item in other.FieldData)
                FieldData[item.Key] = item.Value;

            InitFields(Connection);
        }

        /// <summary>
        /// True only when the character at index is '1'; a null, empty or short param gives false,
        /// so "010" at index 3 is false.
        /// </summary>
        private bool IsSet(string param, int index)
        {
            return !string.IsNullOrEmpty(param) && param.Length > index && param[index] == '1';
        }

        /// <summary>
        /// The link is split into a URI, an action and a data payload, and the connection is found
        /// by URI. Validation uses the Action inside the JSON payload. A missing connection, a null
        /// payload object or another action name throws before any flags are set.
        /// </summary>
        private void ParseLinkData(string link)
        {
            Uri uri;
            string action;
            byte[] data;
            ActionLink.SplitLink(link, out uri, out action, out data);
            string display;
            Connection = ConnectionManager.ConnectionForUri(uri, out display);
            if (Connection == null)
                throw new Exception(tr._("Verbindung zum Ziel konnte nicht hergestellt werden."));
            var al = JsonConvert.DeserializeObject<DMSActionLink>(Encoding.UTF8.GetString(data));
            if (string.Compare(al?.Action, c_ActionName) != 0)
                throw new Exception(tr._("Ungültige Ziel-Typ"));
            ItemId = al.Data;
            // The flags are applied in the order dialog, version, archive, so the DoVersion setter
            // runs before DoArchive is assigned.
            ShowDestinationDialog = IsSet(al.Param, 0);
            DoVersion = IsSet(al.Param, 1);
            DoArchive = IsSet(al.Param, 2);
        }



        /// <summary>
        /// Only a dialog result of true is accepted. Of the selection, exactly one item is taken:
        /// its id becomes ItemId and its own connection is used for InitFields. Exceptions from
        /// that step are logged and not rethrown.
        /// </summary>
        private void PerformSelectFolderCommand()
        {
            
            var fb = new TorroNix.Views.FileDialog("Ziel Ablage auswählen");
            using (var mod = new OpenFileDialogModel(fb.Window, Connection, true))
            {
                mod.MultiSelection = false;
                if (TorroNix.Views.FileDialog.Show(new WpfParentWindow(HelperService?.Invoke()?.CurrentWindow), fb, mod) == true)
                {
                    try
                    {
                        var items = mod.SelItems?.ToArray();
                        if (items != null && items.Length == 1)
                        {
                            ItemId = items[0].Id;
                            InitFields(items[0].Connection);
                        }
                    }catch( Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Browsing needs a connection that is already connected.
        /// </summary>
        private bool CanPerformSelectFolderCommand()
        {
            return Connection != null && Connection.Connected;
        }

        /// <summary>
        /// Connects only when needed, then reloads the fields. Any exception is swallowed, so a
        /// failed connect leaves the state at NotConnected.
        /// </summary>
        private void PerformConnectCommand()
        {
            try
            {
                if (!Connection.Connected)
                    Connection.Connect(false, true);
                InitFields(Connection);
            }
            catch { }
        }

        /// <summary>
        /// Matches ShowConnectButton, and also needs a connection; this is what makes the
        /// Connection dereference in PerformConnectCommand sound.
        /// </summary>
        private bool CanPerformConnectCommand()
        {
            return InitializationState == InitializationState.NotConnected && Connection != null;
        }

        internal MelnoTec.DMS.OfficeActionLinkModel GetActionLinkModel()
        {
            var linkModel = new MelnoTec.DMS.OfficeActionLinkModel();
            linkModel.Name = Name;
            linkModel.PlugInName = MelveVoPlugin.PluginName.Name;
            linkModel.FileName = FileName;
            linkModel.FieldData.Clear();
            // The Application flags start from zero and are OR-ed per selected application, so
            // with none selected the value stays zero.
            linkModel.Application = (MelnoTec.DMS.OfficeApplication)0;
            if (ApplyToWord)
                linkModel.Application |= MelnoTec.DMS.OfficeApplication.Word;
            if (ApplyToExcel)
                linkModel.Application |= MelnoTec.DMS.OfficeApplication.Excel;
            if (ApplyToPowerPoint)
                linkModel.Application |= MelnoTec.DMS.OfficeApplication.PowerPoint;
            linkModel.CreateCheckout = CreateCheckout;
            foreach (var item in FieldData)
                linkModel.FieldData[item.Key] = item.Value;
            return linkModel;
        }

        /// <summary>
        /// Checks Name first, then FileName; only the first missing value is reported, through the
        /// thrown message.
        /// </summary>
        public void Check()
        {
            if (string.IsNullOrEmpty(Name))
                throw new Exception(tr._("Aktionsbeschreibung ist nicht festgelegt"));
            if (string.IsNullOrEmpty(FileName))
                throw new Exception(tr._("Dateiname ist nicht festgelegt"));
        }
    }
}
