/*
 * Edit state for a table's data import setting: the import type and the key field or key
 * expression. Update stores a snapshot in m_initInfo and copies it into the bound properties.
 * HasChanges compares against that snapshot, and GetConfig builds a fresh object from the current
 * values. Update must run before HasChanges is read, because the snapshot starts out null.
 * NeedsKey and IsValid are recomputed from Type, both keys and the parent's read-only flag, and
 * the setters raise their notifications.
 */
using MelnoTec.ERP;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.ObjectModel;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class DataImportConfigurationModel : ViewModelBase
    {
        private DataImportInformation m_initInfo;
        /// <summary>
        /// Used only to read IsReadOnly in NeedsKey.
        /// </summary>
        private MgmtEditTableModel m_parent;
        private ObservableCollection<DataImportTypeWrapper> m_dataTypes;

        public DataImportConfigurationModel(MgmtEditTableModel parent)
        {
            m_parent = parent;
            ChildSelector = new TableColumnChildSelector(parent.ElementCache);
        }

        public ERPDataInfo DataInfo
        {
            get => GetValue<ERPDataInfo>();
            private set => SetValue(value);
        }

        public void Update(DataImportInformation info, ERPDataInfo dataInfo)
        {
            // Missing info is treated as import type None with no keys, which then becomes the
            // baseline HasChanges compares against.
            if (info == null)
            {
                info = new DataImportInformation()
                {
                    Type = MelnoTec.ERP.DataImportType.None
                };
            }

            m_initInfo = info;
            this.KeyField = m_initInfo.KeyField;
            this.KeyExpression = m_initInfo.KeyExpression;
            Type = m_initInfo.Type;
            DataInfo = dataInfo;
        }

        public bool HasChanges
        {
            get
            {
                return this.KeyField != m_initInfo.KeyField
                    || this.KeyExpression != m_initInfo.KeyExpression
                    || Type != m_initInfo.Type;
                    
            }
        }

        public TableColumnChildSelector ChildSelector { get; }

        public DataImportInformation GetConfig()
        {
            return new DataImportInformation()
            {
                KeyExpression = this.KeyExpression,
                KeyField = this.KeyField,
                Type = Type
            };
        }

        public string KeyField
        {
            get => GetValue<string>();
            set
            {
                // SetValue returns true only when the value actually changed, so IsValid is
                // re-announced only then.
                if (SetValue(value))
                {
                    RaisePropertiesChanged(nameof(IsValid));
                }
            }
        }

        public string KeyExpression
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value))
                {
                    RaisePropertiesChanged(nameof(IsValid));
                }
            }
        }

        public bool NeedsKey
        {
            get
            {
                // A read-only table never requires a key, so IsValid is true there whatever the
                // keys hold.
                if (m_parent.IsReadOnly)
                {
                    return false;
                }

                return
                    Type == MelnoTec.ERP.DataImportType.ImportAll
                    || Type == MelnoTec.ERP.DataImportType.ImportNew;
            }
        }

        public bool IsValid
        {
            get
            {

                // Either key is enough. Example: Type ImportNew with KeyField empty and
                // KeyExpression null gives false; filling either one gives true. With Type None or
                // Initial the check always passes.
                if (NeedsKey
                    && string.IsNullOrEmpty(KeyField)
                    && string.IsNullOrEmpty(KeyExpression))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The enum is written fully qualified because this namespace declares its own
        /// DataImportType class, which the short name would resolve to.
        /// </summary>
        public MelnoTec.ERP.DataImportType Type
        {
            get => GetValue<MelnoTec.ERP.DataImportType>();
            set
            {
                if (SetValue(value))
                {
                    RaisePropertiesChanged(nameof(NeedsKey), nameof(IsValid));
                }
            }
        }

        public ObservableCollection<DataImportTypeWrapper> Types
        {
            get
            {
                // Built once on first read in the order None, Initial, ImportNew, ImportAll; later
                // reads return the same collection.
                if (m_dataTypes == null)
                {
                    m_dataTypes = new ObservableCollection<DataImportTypeWrapper>();
                    m_dataTypes.Add(new DataImportTypeWrapper(MelnoTec.ERP.DataImportType.None));
                    m_dataTypes.Add(new DataImportTypeWrapper(MelnoTec.ERP.DataImportType.Initial));
                    m_dataTypes.Add(new DataImportTypeWrapper(MelnoTec.ERP.DataImportType.ImportNew));
                    m_dataTypes.Add(new DataImportTypeWrapper(MelnoTec.ERP.DataImportType.ImportAll));
                }

                return m_dataTypes;
            }
        }
    }
}
