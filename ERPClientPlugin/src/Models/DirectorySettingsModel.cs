using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using System.Collections.ObjectModel;
using System.IO;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Model for Directory settings controls, holds all properties of a Directory control and performs saving. Also holds a 
    /// MetafieldSelectionModel, which is purely used to bind the Attributes to ColumnSetting
    /// </summary>
    [SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 25, PropertyNames = new string[] { "Mandatory" })]
    [SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 26, PropertyNames = new string[] { "Uncloneable" })]
    [ControlDialog(typeof(Dialogs.DirectorySettingsControl), 24)]
    internal class DirectorySettingsModel : ConfigModelBase
    {
        /// <summary>
        /// Model for Directory settings controls, holds all properties of a Directory control and performs saving. Also holds a 
        /// MetafieldSelectionModel, which is purely used to bind the Attributes to ColumnSetting
        /// </summary>
        public DirectorySettingsModel() : base()
        {
            //sets up the options for automatic creation of directories
            ObservableCollection<AutoCreateType> AutoCreateTypes = new ObservableCollection<AutoCreateType>();
            // The options map to flag pairs: Nein=(false,false), Ja=(true,false),
            // Immer=(true,true). InitCompleted picks the entry by these flags, so each pair must
            // stay unique.
            AutoCreateTypes.Add(new AutoCreateType() { Name = tr._("Nein"), AllowCreate = false, AlwaysCreate = false });
            AutoCreateTypes.Add(new AutoCreateType() { Name = tr._("Ja"), AllowCreate = true, AlwaysCreate = false });
            AutoCreateTypes.Add(new AutoCreateType() { Name = tr._("Immer"), AllowCreate = true, AlwaysCreate = true });
            this.AutoCreateTypes = AutoCreateTypes;
        }

        private static readonly String[] _attributeTranslationMarking = new String[]{
            tr._("Pflichtfeld"),
            tr._("Nicht duplizieren")
        };

        protected override void InitCompleted()
        {
            IsReadOnly = false;
            // A MetafieldSelectionModel exists only for table column parents; otherwise it stays
            // null, which OnShown checks for.
            if (Parent is MgmtEditTableColumnModel)
            {
                var parent = Parent as MgmtEditTableColumnModel;
                MetafieldSelectionModel = new MetafieldSelectionModel(Fields, parent.Parent, Parent.HelperService, IsReadOnly);
                MetafieldSelectionModel.PropertyChanged += MetafieldSelectionModel_PropertyChanged;
            }

            DataInfo = Parent.DataInfo;
            // The display name is resolved only when a root directory is stored; otherwise it is
            // cleared.
            if (!string.IsNullOrEmpty(RootDir))
            {
                UpdateFolder();
            }
            else
            {
                BaseFolderName = String.Empty;
            }

            // AllowCreate false selects Nein whatever AlwaysCreate holds.
            if (!AllowCreate)
            {
                AutoCreateType = AutoCreateTypes.FirstOrDefault(a => { return !a.AllowCreate; });
            }
            else if (AlwaysCreate)
            {
                AutoCreateType = AutoCreateTypes.FirstOrDefault(a => { return a.AllowCreate && a.AlwaysCreate; });
            }
            else
            {
                AutoCreateType = AutoCreateTypes.FirstOrDefault(a => a.AllowCreate && !a.AlwaysCreate);
            }

            // Commands are created after the state above is set up.
            SelectBaseFolder = new DevExpress.Mvvm.DelegateCommand(SelectFolder);
            ClearRootDirEdit = new DevExpress.Mvvm.DelegateCommand(ClearRootdir, CanClearRootdir);
        }

        protected override void PerformSave(List<PropertyInformation> rv)
        {
            // root_dir and root_dir_expr are exclusive. The unused key is replaced by a null entry
            // so its stored value is cleared. For example, with an expression set, root_dir is
            // saved as null.
            if (!string.IsNullOrEmpty(RootDirExpr))
            {
                // delete 'root_dir' if RootDirExpr is set
                rv.RemoveAll((a) => { return a.Key == "root_dir"; });
                rv.Add(new PropertyInformation("root_dir", null, ERPConfigType.DMS_DIRECTORY));
            }
            else
            {
                // delete 'root_dir_expr' if RootDirExpr is not set
                rv.RemoveAll((a) => { return a.Key == "root_dir_expr"; });
                rv.Add(new PropertyInformation("root_dir_expr", null, ERPConfigType.STRING));
            }
            base.PerformSave(rv);
        }

        /// <summary>
        /// Event handler for PropertyChanged event of the MetafieldSelectionModel, notifies about a possible change of CanAutoCreateDirectory
        /// </summary>
        /// <param name="sender">the MetafieldSelectionModel that updated</param>
        /// <param name="e">standard arguments for this operation, contians the name of the property that was updated</param>
        void MetafieldSelectionModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change except UseAttributes re-raises CanAutoCreateDirectory.
            if(e.PropertyName != "UseAttributes")
                RaisePropertyChanged(nameof(CanAutoCreateDirectory));
                
        }

        /// <summary>
        /// Current name of the Base Folder as displayed in the Edit-Dialog (not necessarily the currently saved name)
        /// </summary>
        public string BaseFolderName
        {
            get { return GetValue<string>(); }
            set
            {
                SetValue<string>(value);
            }
        }

        /// <summary>
        /// saved DirectoryName for automatically generated names
        /// </summary>
        [ConfigValue("directory_name", ERPConfigType.STRING)]
        public string DirectoryName
        {
            get { return GetValue<string>(); }
            set
            {
                SetValue<string>(value);
            }
        }

        /// <summary>
        /// Saved setting allow_create = Allow the automatic creation of folders for columns and attributes
        /// </summary>
        [ConfigValue("allow_create", ERPConfigType.BOOLEAN, true)]
        public bool AllowCreate
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue<bool>(value);
            }
        }

        /// <summary>
        /// Saved setting always_create = Always create the directory/Do not require confirmation from the user
        /// </summary>
        [ConfigValue("always_create", ERPConfigType.BOOLEAN)]
        public bool AlwaysCreate
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue<bool>(value);
            }
        }


        /// <summary>
        /// create a data transfer object representing a combination of MetaField and ERP Field to be saved. Actually just serializes the Model Fields to Json.
        /// </summary>
        [ConfigValue("dms_fields", ERPConfigType.JSON)]
        public string DMSFieldString
        {
            get
            {
                // Entries with an empty Field are left out of the saved JSON.
                return Newtonsoft.Json.JsonConvert.SerializeObject(Fields.Where(a => { return !string.IsNullOrEmpty(a.Field); }));
            }
            set
            {
                // A null or empty string yields an empty list rather than null.
                if (string.IsNullOrEmpty(value))
                    Fields = new ObservableBindingList<ColumnWithMetaField>();
                else
                    Fields = new ObservableBindingList<ColumnWithMetaField>(Newtonsoft.Json.JsonConvert.DeserializeObject<List<ColumnWithMetaField>>(value));
            }
        }

        /// <summary>
        /// observable list of MetafieldSelectionModel entries, bound against the MetafieldSelectionModel-control in DMS
        /// </summary>
        public ObservableBindingList<ColumnWithMetaField> Fields
        {
            get { return GetValue<ObservableBindingList<ColumnWithMetaField>>(); }
            set { SetValue<ObservableBindingList<ColumnWithMetaField>>(value); }
        }

        /// <summary>
        /// The Directory Link handed to the dms
        /// </summary>
        [ConfigValue("root_dir", ERPConfigType.DMS_DIRECTORY)]
        public String RootDir
        {
            get { return GetValue<String>(); }
            set { SetValue<String>(value); }
        }

        /// <summary>
        /// expression for determening root directory
        /// </summary>
        [ConfigValue("root_dir_expr", ERPConfigType.STRING)]
        public String RootDirExpr
        {
            get { return GetValue<String>(); }
            set { SetValue<String>(value); }
        }

        /// <summary>
        /// reloads the MetafieldSelectionModel when the settings are shown
        /// </summary>
        public void OnShown()
        {
            if (MetafieldSelectionModel != null)
                MetafieldSelectionModel.Reload();
        }

        /// <summary>
        /// the model used to display the Attributes, they are saved together with the BaseColumn data in Fields
        /// </summary>
        public MetafieldSelectionModel MetafieldSelectionModel { get; private set; }

        /// <summary>
        /// a Command to trigger the root directory selection
        /// </summary>
        public DevExpress.Mvvm.DelegateCommand SelectBaseFolder { get; set; }

        public DevExpress.Mvvm.DelegateCommand ClearRootDirEdit { get; set; }

        /// <summary>
        /// code for folder selection, used by the DevExpress Command SelectBaseFolder
        /// </summary>
        private void SelectFolder()
        {
            // The current root directory is converted to a link and used as the starting folder.
            var initialDirectory = DMSHelper.ToValidLink(Parent.ElementCache.DMSConnection, RootDir);

            var result = Helper.MelveVo.OpenFile(new OpenFileRequest()
            {
                MultiSelection = false,
                RootConnection = Parent.ElementCache.DMSConnection.URI.ToString(),
                InitialDirectory = initialDirectory,
                SelectFolder = true,
                ParentWindow = Parent.HelperService
            });

            // With MultiSelection off, the first selected entry is taken. Its link is converted to
            // an id before storing, and the display name is then refreshed.
            if (result.SelectedFiles != null)
            {
                RootDir = DMSHelper.LinkToId(Parent.ElementCache.DMSConnection, result.SelectedFiles.FirstOrDefault().FileLink, Parent.ElementCache.Addon.ERPConnection);
                UpdateFolder();
            }
        }

        private void ClearRootdir()
        {
            // Clearing also blanks the displayed folder name.
            RootDir = null;
            BaseFolderName = null;
        }

        private bool CanClearRootdir()
        {
            // The clear command is enabled only while a root directory is set.
            return !string.IsNullOrEmpty(RootDir);
        }

        public bool CanAutoCreateDirectory
        {
            get
            {
                // Automatic creation is offered unless the connection configuration lists
                // NO_SERVER_TEMP_FILES.
                return !ElementCache.Addon.Connection.Configuration.Infos.Contains(MelnoTec.DMS.Connection.DMSConnection.NO_SERVER_TEMP_FILES);
            }
        }

        /// <summary>
        /// code for root folder name determination, used to update the display to the user, that does not fall under unit test coverage for it 
        /// requires a lot of mocks to test - better test in real DMS
        /// </summary>
        private void UpdateFolder()
        {
            var path = DMSHelper.GetFolderFromDMSLink(Parent.ElementCache.DMSConnection, RootDir);

            if( path != null )
            {
                // For example, Path "/Projects" and Name "A" display as "/Projects/A".
                BaseFolderName = path.Path + "/" + path.Name;
            }
            else
            {
                // A link that cannot be resolved shows a placeholder instead of leaving the old
                // name.
                BaseFolderName = tr._("Unbekannter Pfad");
            }
        }
        
        /// <summary>
        /// currently selected type for automatic creation of folders
        /// </summary>
        public AutoCreateType AutoCreateType
        {
            get { return GetValue<AutoCreateType>(); }
            set
            {
                // The flags are copied only when the selection actually changed, so reselecting
                // the same entry writes nothing.
                if( SetValue<AutoCreateType>(value) )
                {
                    this.AlwaysCreate = value.AlwaysCreate;
                    this.AllowCreate = value.AllowCreate;
                }
            }
        }

        /// <summary>
        /// the possible types for automatic creation of folders
        /// </summary>
        public ObservableCollection<AutoCreateType> AutoCreateTypes { get; } 
    }
}
