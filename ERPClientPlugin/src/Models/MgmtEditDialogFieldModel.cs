/*
 * A view model for editing one field of a management dialog. It pairs the stored MgmtDialogField
 * with the table field resolved from the parent dialog, holds editable copies of the display name
 * and the visibility and read-only expressions, and exposes type and reference details read-only.
 * GetConfigModel builds a configuration model specific to the field's data type from the saved
 * configuration and view, and any later property change on that model marks the field as changed.
 * ToField turns the edits into a cloned field for saving.
 */
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class MgmtEditDialogFieldModel : MgmtConfigEditBase<MgmtEditDialogModel>
    {
        private MgmtDialogField m_field;
        private MgmtFieldWrapperBase m_tabField;
        /// <summary>
        /// Set only by the config model's PropertyChanged handler and never reset here, so once any
        /// config property changes, HasChanges stays true.
        /// </summary>
        private bool m_hasChanged = false;
        public MgmtEditDialogFieldModel(MgmtEditDialogModel parent, MgmtDialogField field)
            : base(parent)
        {
            this.m_field = field;
            // Resolved once; ColumnName, Type, StorageType and the reference properties all read
            // from it.
            this.m_tabField = field.GetField(parent.Dialog, parent.ElementCache);
            // The editable values start as copies of the stored field so that HasChanges can
            // compare against m_field.
            DisplayName = field.DisplayName;
            IsVisibleExpr = field.IsVisibleExpr;
            IsReadOnlyExpr = field.IsReadOnlyExpr;

            // The command is enabled only while ColumnName is non-empty.
            CopyInternalNameCommand = new DevExpress.Mvvm.DelegateCommand(DoCopyInternalName, CanCopyInternalName);

            // Init runs last, after the editable values and the command are set.
            Init();
        }

        public string Name
        {
            get { return m_field.Name; }
        }

        public override bool CheckForNewFields(out ConfigModelBase newConfig)
        {
            // newConfig is always null and the result always true; nothing is inspected.
            newConfig = default(ConfigModelBase);

            return true;
        }

        public string DisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ColumnName
        {
            get { return m_tabField.ColumnName; }
        }

        public String IsVisibleExpr
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public DevExpress.Mvvm.DelegateCommand CopyInternalNameCommand { get; private set; }

        public String IsReadOnlyExpr
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public bool IsReadOnly
        {
            get { return m_field.IsReadOnly; }
        }

        public bool HasChanges
        {
            get
            {
                // Plain string comparison, so switching between null and an empty string counts as
                // a change.
                if (DisplayName != m_field.DisplayName ||
                    IsReadOnlyExpr != m_field.IsReadOnlyExpr ||
                    IsVisibleExpr != m_field.IsVisibleExpr)
                {
                    return true;
                }
                else if (ConfigModel?.HasChanges ?? false)
                {
                    return true;
                }

                return m_hasChanged;
            }
        }

        private bool CanCopyInternalName()
        {
            return !string.IsNullOrEmpty(ColumnName);
        }

        private void DoCopyInternalName()
        {
            try
            {
                Clipboard.SetText(ColumnName);
            }
            catch (Exception ex)
            {
                // Clipboard failures are logged and swallowed, so the command never passes an
                // exception on.
                MelnoTec.Common.Logging.WriteException(ex);
            }
        }

        public string ReferenceIconName
        {
            get
            {
                // Only association tables and search references get an icon: "interfaceLink" when
                // a referenced interface id is set, otherwise "link". All other types get null.
                if (Type == ERPDataType.AssociationTable || Type == ERPDataType.SearchReference)
                {
                    if (m_tabField.ReferencedInterfaceId == null)
                    {
                        return "link";
                    }
                    else
                    {
                        return "interfaceLink";
                    }
                }
                return null;
            }
        }

        public Dispatcher Dispatcher
        {
            get
            { return Parent.HelperService.ThreadDispatcher; }
        }

        public ERPDataType Type
        {
            get { return m_tabField.Type; }
        }

        public ERPStorageType StorageType
        {
            get { return m_tabField.StorageType; }
        }

        public string TypeDisplayName
        {
            get { return TypeHelpers.GetDisplayName(Type); }
        }

        public string ReferenceDisplayName
        {
            get
            {
                // Association tables show the table name only. Search references show "Table /
                // Column" when both names exist, for example "Customers / Name", and fall back to
                // the table name alone. Anything else gives null.
                if (this.Type == ERPDataType.AssociationTable && !string.IsNullOrEmpty(this.m_tabField.ReferencedTableDisplayName))
                {
                    return this.m_tabField.ReferencedTableDisplayName;
                }
                else if (this.Type == ERPDataType.SearchReference && !string.IsNullOrEmpty(this.m_tabField.ReferencedTableDisplayName) && !string.IsNullOrEmpty(this.m_tabField.ReferencedColumnDisplayName))
                {
                    return this.m_tabField.ReferencedTableDisplayName + " / " + this.m_tabField.ReferencedColumnDisplayName;
                } 
                else if (this.Type == ERPDataType.SearchReference && !string.IsNullOrEmpty(this.m_tabField.ReferencedTableDisplayName))
                {
                    return this.m_tabField.ReferencedTableDisplayName;
                }
                return null;
            }
        }

        protected override ConfigModelBase GetConfigModel()
        {
            // The config model class comes from the type information for the field's data type.
            TypeInformation typeInfo = TypeHelpers.GetTypeInformation(Type);

            // Kein Konfigurationsdialog für den Typ vorhanden
            if (typeInfo.DialogConfigModelType == null) { return null; }

            // Created by reflection, so the model type needs a parameterless constructor.
            ConfigModelBase model = (ConfigModelBase)Activator.CreateInstance(typeInfo.DialogConfigModelType);
            model.Parent = this;

            var parentParent = Parent.Parent;

            MgmtTableWrapperBase table = Parent.Dialog.GetTable(ElementCache);

            // The column is found by matching the table's ColumnName against the dialog field's
            // Name; it is null if none matches.
            model.Column = table.Fields.FirstOrDefault(tc => tc.ColumnName == m_field.Name);
            model.ApplicationId = table.ApplicationId;
            model.IsReadOnly = m_field.IsReadOnly;
            // A duplicate Key in the saved configuration would make ToDictionary throw. A null
            // configuration passes null.
            model.InitFrom(m_field.Configuration?.ToDictionary(a => a.Key, a => a.Value));
            model.SetView(m_field.View);
            
            // Subscribing after InitFrom and SetView means only changes made afterwards set
            // m_hasChanged.
            model.PropertyChanged += Model_PropertyChanged;

            return model;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_hasChanged = true;
        }

        public MgmtDialogField ToField()
        {
            // A clone is edited so that m_field stays the baseline HasChanges compares against.
            MgmtDialogField field = m_field.Clone(ElementCache.Addon.ERPConnection);
            field.DisplayName = DisplayName;
            field.IsReadOnlyExpr = IsReadOnlyExpr;
            field.IsVisibleExpr = IsVisibleExpr;
            
            // Fields of a new table keep their NewTable state; any other field with edits becomes
            // Modified.
            if (field.State != MgmtChangeState.NewTable && HasChanges)
            {
                field.State = MgmtChangeState.Modified;
            }

            // Configuration is rebuilt from the config model on every call and becomes null when
            // no model exists.
            field.Configuration = ConfigModel?.SaveTo(false).Select(c => 
                new MgmtDialogFieldConfig()
                {
                    Key = c.Key,
                    Value = c.Value,
                    Type = c.Type
                }).ToArray();

            // For fields in the Added state, the view is not taken from the config model.
            if (field.State != MgmtChangeState.Added)
            {
                var controls = this.Controls;
                controls?.ToArray();
                field.View = ConfigModel?.GetView();
            }

            return field;
        }
    }
}
