using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// A view model for config of an import field. Used to display a list
    /// of all fields in a relevant entity, which may be configured with 
    /// one of the fields in the imported file or some value. This class 
    /// handles switching which EntityInfo is considered relevant based
    /// on the type of the field.
    /// </summary>
    class ImportFieldConfigModel : BindableBase
    {
        /// <summary>
        /// Subscribes to the parent's PropertyChanged and never unsubscribes, so the parent keeps
        /// this row alive for as long as the parent lives.
        /// </summary>
        public ImportFieldConfigModel(MgmtEditDataImportModel parent, MgmtFieldWrapperBase field)
        {
            Parent = parent;
            Field = field;

            // Declare all commands
            ResetCommand    = new DelegateCommand(DoReset, CanReset);
            
            // Listen to property changes in the parent, so we can pass those 
            // off to the DataInfo property
            parent.PropertyChanged += Parent_PropertyChanged;
        }

        /// <summary>
        /// Binary file fields pick from a synthetic list built from the file headers, not from a
        /// normal field selector, so field selection is disabled for them.
        /// </summary>
        public bool AllowFieldSelection
        {
            get { return Field.Type != ERPDataType.FileBinary; }
        }

        public bool CanEdit
        {
            get { return Parent.CanEdit; }
        }

        /// <summary>
        /// Only a change of FileDataInfo affects DataInfo; other parent properties are ignored so
        /// the field selector is not rebuilt needlessly.
        /// </summary>
        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName == "FileDataInfo")
            {
                RaisePropertiesChanged("DataInfo");
            }
        }

        #region Commands

        public DelegateCommand ResetCommand { get; private set; }

        #endregion

        // Return the appropriate EntityInfo instance to be used for the field
        // selector.
        public ERPDataInfo DataInfo
        {
            // For FileBinary fields a new info object is built from the current headers on every
            // read, so each binding refresh reflects the parent's latest header list.
            get
            {
                if (Field.Type == ERPDataType.FileBinary)
                {
                    var headers = Parent.Headers;
                    return ERPDataInfo.CreateFromImportFile(
                        headers,
                        true,
                        Field.ReferencedTable,
                        true);
                } 
                else
                {
                    return Parent.FileDataInfo;
                }
            }
        }

        public void DataInfoChanged()
        {
            RaisePropertyChanged("DataInfo");
        }

        #region XAML-Bindings

        public MgmtFieldWrapperBase Field
        {
            get { return GetValue<MgmtFieldWrapperBase>(); }
            private set { SetValue(value); }
        }

        public ImportFieldConfig Config
        {
            get { return GetValue<ImportFieldConfig>(); }
            set { SetValue(value); }
        }

        public MgmtEditDataImportModel Parent
        {
            get { return GetValue<MgmtEditDataImportModel>(); }
            private set { SetValue(value); }
        }

        #endregion

        #region Command Implementations

        /// <summary>
        /// Clears only the source column; the Expression value is kept.
        /// </summary>
        private void DoReset()
        {
            if (Config != null)
            {
                Config.FieldName = null;
            }
        }

        /// <summary>
        /// Also returns false when Config is null, since the null-conditional access yields null.
        /// </summary>
        private bool CanReset()
        {
            return !string.IsNullOrEmpty(Config?.FieldName);
        }

        #endregion
    }
}
