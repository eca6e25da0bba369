/*
 * Backs the editing of one scan setting inside a parent scan profile model. The constructor copies
 * an MgmtScanConfig into bindable properties and picks the barcode mode from whichever barcode
 * string is set. Setters keep the dependent flags notified and clear values that the new choice
 * makes obsolete. The parent supplies CanEditBarcode, and its TemplateName is cleared when a
 * server template is chosen. GetConfig returns a new MgmtScanConfig holding the edits, with its
 * state raised to Changed when an unchanged entry was edited.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using MelnoTec.ERP.Connection;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class MgmtEditScanConfigModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Original settings; FieldName, IsReadOnly and State are read from it, and HasChanged
        /// compares against it.
        /// </summary>
        private MgmtScanConfig m_config;
        /// <summary>
        /// Dereferenced without a null check by ShowBarcodeField, ShowBarcodeRegexField and the
        /// ServerTemplate setter.
        /// </summary>
        private MgmtEditScanProfileModel m_parent;

        public MgmtEditScanConfigModel(MgmtEditScanProfileModel parent, MgmtScanConfig config, string fieldName)
        {
            this.m_parent = parent;
            this.FieldDisplayName = fieldName;
            this.m_config = config;
            // Offered in this fixed order: Generate, Barcode, BarcodeRegex.
            this.BarcodeTypes = new List<BarcodeTypeWrapper> {
                new BarcodeTypeWrapper(SelectBarcodeType.Generate),
                new BarcodeTypeWrapper(SelectBarcodeType.Barcode),
                new BarcodeTypeWrapper(SelectBarcodeType.BarcodeRegex)
            };
            UpdateData();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Barcode and BarcodeRegex are assigned before BarcodeType. If BarcodeType then actually
        /// changes, its setter empties the string of the type that was not chosen. For example,
        /// with both strings set, BarcodeRegex wins and Barcode becomes empty.
        /// </summary>
        private void UpdateData()
        {
            this.CreateEntry = m_config.CreateEntry;
            this.ServerTemplate = m_config.ServerTemplate;
            this.IsActive = m_config.IsActive;
            this.TemplateFile = m_config.TemplateFile;
            this.SkipPage = m_config.SkipPage;
            this.Barcode = m_config.Barcode;
            this.BarcodeRegex = m_config.BarcodeRegex;

            // Precedence: a regex beats a plain barcode, and with neither set the mode is
            // Generate.
            if(!string.IsNullOrEmpty(this.BarcodeRegex))
            {
                this.BarcodeType = SelectBarcodeType.BarcodeRegex;
            }
            else if(!string.IsNullOrEmpty(this.Barcode))
            {
                this.BarcodeType = SelectBarcodeType.Barcode;
            }
            else
            {
                this.BarcodeType = SelectBarcodeType.Generate;
            }
        }
        public string FieldDisplayName
        {
            get;
            private set;
        }

        /// <summary>
        /// Field name and state are not editable, so they come from the original settings.
        /// </summary>
        public MgmtScanConfig GetConfig()
        {
            MgmtScanConfig config = new MgmtScanConfig()
            {
                CreateEntry = CreateEntry,
                FieldName = m_config.FieldName,
                IsActive = IsActive,
                SkipPage = SkipPage,
                State = m_config.State,
                TemplateFile = TemplateFile,
                ServerTemplate = ServerTemplate,
                Barcode = Barcode,
                BarcodeRegex = BarcodeRegex
            };
            // Only an untouched entry (None) is raised to Changed when edited; any other state,
            // such as New or Delete, passes through as loaded.
            if (m_config.State == MgmtChangeState.None && this.HasChanged)
            {
                config.State = MgmtChangeState.Changed;
            }
            else
            {
                config.State = m_config.State;
            }
            return config;
        }
        #endregion
        #region ViewModel

        public bool CreateEntry
        {
            get
            {
                return GetValue<bool>("CreateEntry");
            }
            set
            {
                SetValue(value, "CreateEntry");
            }
        }

        /// <summary>
        /// Name of the field this profile refers to
        /// </summary>
        public string FieldName
        {
            get
            {
                return m_config.FieldName;
            }
        }

        public bool IsActive
        {
            get
            {
                return GetValue<bool>("IsActive");
            }
            set
            {
                // SetValue returns true only when the value really changed, so the dependent
                // notification is raised only then.
                if(SetValue(value, "IsActive"))
                {
                    RaisePropertiesChanged(new string[] { "CanEditTemplateFile"
                    });
                }
            }
        }

        /// <summary>
        /// Editable only when the barcode mode is not a regex and no server template is selected.
        /// </summary>
        public bool CanEditTemplateFile
        {
            get
            {
                return this.CanSelectTemplateFile && string.IsNullOrEmpty(this.ServerTemplate);
            }
        }

        public bool CanSelectTemplateFile
        {
            get
            {
                return this.BarcodeType != SelectBarcodeType.BarcodeRegex;
            }
        }

        public string TemplateFile
        {
            get
            {
                return GetValue<string>("TemplateFile");
            }
            set
            {
                SetValue(value, "TemplateFile");
            }
        }

        public string ServerTemplate
        {
            get
            {
                return GetValue<string>("ServerTemplate");
            }
            set
            {
                if(SetValue(value, "ServerTemplate"))
                {
                    // A server template replaces a local template file, so the file and the
                    // parent's template name are cleared; this happens only when both are
                    // non-empty.
                    if(!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(TemplateFile))
                    {
                        TemplateFile = null;
                        m_parent.TemplateName = null;
                    }
                    // Raised on every real change, including clearing the server template, which
                    // can make the file editable again.
                    RaisePropertyChanged("CanEditTemplateFile");
                }
            }
        }

        public bool SkipPage
        {
            get
            {
                return GetValue<bool>("SkipPage");
            }
            set
            {
                SetValue(value, "SkipPage");
            }
        }

        public string Barcode
        {
            get
            {
                return GetValue<string>("Barcode");
            }
            set
            {
                SetValue<string>(value, "Barcode");
            }
        }

        public string BarcodeRegex
        {
            get
            {
                return GetValue<string>("BarcodeRegex");
            }
            set
            {
                SetValue<string>(value, "BarcodeRegex");
            }
        }
        public SelectBarcodeType BarcodeType
        {
            get
            {
                return GetValue<SelectBarcodeType>("BarcodeType");
            }
            set
            {
                if(SetValue<SelectBarcodeType>(value, "BarcodeType"))
                {
                    // Switching modes empties the strings of the modes not chosen; for example,
                    // going from Barcode to Generate sets both Barcode and BarcodeRegex to an
                    // empty string.
                    if(value != SelectBarcodeType.Barcode)
                    {
                        this.Barcode = string.Empty;
                    }
                    if(value != SelectBarcodeType.BarcodeRegex)
                    {
                        this.BarcodeRegex = string.Empty;
                    }
                    // These four computed properties depend on BarcodeType and have no setters of
                    // their own, so they are announced here.
                    RaisePropertiesChanged(new string[] { "ShowBarcodeField", "ShowBarcodeRegexField", "CanSelectTemplateFile", "CanEditTemplateFile" });
                }
            }
        }
        public bool ShowBarcodeField
        {
            get
            {
                // Shown only when the parent allows barcode editing and the plain barcode mode is
                // selected.
                return this.m_parent.CanEditBarcode && BarcodeType == SelectBarcodeType.Barcode;
            }

        }

        public bool ShowBarcodeRegexField
        {
            get
            {
                return this.m_parent.CanEditBarcode && BarcodeType == SelectBarcodeType.BarcodeRegex;
            }
        }

        public void OnAddToExistingChanged(bool isAddToExisting)
        {
            //isAddToExisting will enable and disable the Generate option in the list of types in the header so changing this could change the Barcodetype.
            if(isAddToExisting)
            {
                // Turning add-to-existing on forces Generate, which runs the BarcodeType setter
                // and its clearing; turning it off leaves the mode as it is.
                this.BarcodeType = SelectBarcodeType.Generate;
            }
            // Raised in both cases so the field visibility is re-read from the parent.
            RaisePropertiesChanged(new string[] { "ShowBarcodeField", "ShowBarcodeRegexField" });
        }
        #endregion
        #region has Changed

        /// <summary>
        /// Compares the seven editable values with the originals; FieldName is excluded because it
        /// always comes from the original.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                return CreateEntry != m_config.CreateEntry ||
                     ServerTemplate != m_config.ServerTemplate ||
                     IsActive != m_config.IsActive ||
                     TemplateFile != m_config.TemplateFile ||
                     SkipPage != m_config.SkipPage ||
                    Barcode != m_config.Barcode ||
                    BarcodeRegex != m_config.BarcodeRegex;
            }
        }

        /// <summary>
        /// different from system field: all fields of enabled profiles are read only
        /// system fields will not have a profile.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return m_config.IsReadOnly;
            }
        }

        #endregion
        #region Barcode Type

        /// <summary>
        /// Filled once in the constructor.
        /// </summary>
        public List<BarcodeTypeWrapper> BarcodeTypes
        {
            get;
        }
        #endregion
    }
}
