/*
 * Backs an editor for a table's phone info settings. The constructor reads a JSON settings string
 * into a PhoneConfig, or uses a default one, and copies its values into bindable properties. It
 * also lists the table's selectable fields in DialogFields. While the user edits, HasChanges
 * compares those properties with the loaded values. GetConfig turns the edits into a new
 * PhoneConfig. GetColumn turns them into the phone column, marked as new, changed or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using System.Windows;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class MgmtEditPhoneConfigModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// The loaded settings, assigned only in the constructor, so HasChanges and GetColumn
        /// always compare against the values from before editing.
        /// </summary>
        private PhoneConfig m_config;
        /// <summary>
        /// Existing phone column passed in by the caller; it may be null, in which case GetColumn
        /// creates one when an expression is entered.
        /// </summary>
        private MgmtViewColumn m_phoneColumn;

        public MgmtEditPhoneConfigModel(MgmtTableWrapperBase table, string extConfig, MgmtViewColumn phoneInfoColumn)
        {
            Table = table;
            DataInfo = ERPDataInfo.CreateFromTable(table, true, null, true);
            // A null, empty or whitespace string skips deserialization; a JSON literal null
            // deserializes to null, and both cases fall through to the default below.
            if (!string.IsNullOrWhiteSpace(extConfig))
            {
                m_config = JsonConvert.DeserializeObject<PhoneConfig>(extConfig);
            }
            if (m_config == null)
            {
                m_config = new PhoneConfig();
            }
            m_phoneColumn = phoneInfoColumn;
            Enabled = m_config.Enabled;
            InfoExpression = m_config.InfoExpression;
            AllowCreate = m_config.AllowCreate;
            CreatePhoneField = m_config.CreatePhoneField;
            // Must run after Table is assigned, because it reads Table.Fields.
            UpdateData();
        }

        /// <summary>
        /// True only for an expression column whose extended configuration equals the phone marker.
        /// </summary>
        public static bool IsPhoneInfo(MgmtViewColumn column)
        {
            if(column.Type == MgmtViewColumnType.Expression && column.ExtendedConfiguration == ERPUtil.ExtendedConfigurationPhone)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region Properties

        public MgmtTableWrapperBase Table { get; }

        public ERPDataInfo DataInfo { get; }

        private void UpdateData()
        {
            List<Tuple<string, string>> fields = new List<Tuple<string, string>>();
            // The first entry pairs a translated "none" label with a null column name.
            fields.Add(new Tuple<string, string>(Common.tr._("(keine)"), null));
            foreach(MgmtFieldWrapperBase fieldBase in Table.Fields.Where(a => !a.IsSystemField))
            {
                if(fieldBase.Type == ERPDataType.Equity)
                {
                    // Only non-system fields of type Equity are offered; a field with display name
                    // "Phone" and column "TEL" is shown as "Phone (TEL)".
                    fields.Add(new Tuple<string, string>(fieldBase.DisplayName + " (" + fieldBase.ColumnName + ")", fieldBase.ColumnName));
                }
            }
            DialogFields = fields;
        }

        public List<Tuple<string,string>> DialogFields
        {
            get
            {
                return GetValue<List<Tuple<string, string>>>("DialogFields");
            }
            set
            {
                SetValue(value, "DialogFields");
            }
        }

        /// <summary>
        /// Covers the four edited settings only; AdditionalData and InfoColumn are not compared.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return m_config.Enabled != this.Enabled ||
                    m_config.InfoExpression != this.InfoExpression ||
                    m_config.AllowCreate != this.AllowCreate ||
                    m_config.CreatePhoneField != this.CreatePhoneField;
            }
        }

        /// <summary>
        /// AdditionalData is not editable here, so it is copied from the loaded settings to keep it
        /// in the new object.
        /// </summary>
        public Object GetConfig()
        {
            return new PhoneConfig()
            {
                Enabled = this.Enabled,
                InfoExpression = this.InfoExpression,
                AllowCreate = this.AllowCreate,
                CreatePhoneField = this.CreatePhoneField,
                AdditionalData = this.m_config.AdditionalData,
            };
        }

        /// <summary>
        /// A blank expression marks an existing column for deletion; a null column stays null. An
        /// unchanged expression returns the column untouched, which is null if none was passed in.
        /// Otherwise a new column is built, or the existing one is marked Changed, and its
        /// expression settings are rewritten.
        /// </summary>
        public MgmtViewColumn GetColumn()
        {
            if (string.IsNullOrWhiteSpace(InfoExpression))
            {
                if(m_phoneColumn != null)
                {
                    m_phoneColumn.State = MgmtChangeState.Delete;
                }
                return m_phoneColumn;
            }
            else if(m_config.InfoExpression == this.InfoExpression)
            {
                return m_phoneColumn;        
            }
            else if(m_phoneColumn == null)
            {
                m_phoneColumn = new MgmtViewColumn()
                {
                    Type = MgmtViewColumnType.Expression,
                    DisplayName = Common.tr._("Telefon"),
                    Width = 120,
                    SortOrder = SortOrder.Undefined,
                    State = MgmtChangeState.New,
                    ExtendedConfiguration = ERPUtil.ExtendedConfigurationPhone,
                    FieldName = ERPUtil.SearchColumnPhoneField,
                    AvailableExpression = ERPUtil.AvailableGridBindingExpression,
                };
            }
            else
            {
                m_phoneColumn.State = MgmtChangeState.Changed;
            }
            // An existing column may carry no configuration dictionary, so one is created before
            // the keys are written.
            if(m_phoneColumn.Configuration == null)
            {
                m_phoneColumn.Configuration = new Dictionary<string, string>();
            }
            // The current expression is stored with a Text output type, overwriting any earlier
            // values under both keys.
            m_phoneColumn.Configuration["expression"] = InfoExpression;
            m_phoneColumn.Configuration[ERPUtil.SearchColumnExpressionOutputName] = ERPExpressionDataType.Text.ToString();
            m_phoneColumn.AvailableExpression = ERPUtil.AvailableGridBindingExpression;
            
            return m_phoneColumn;
        }
        #endregion
        #region ViewModel

        public bool Enabled
        {
            get
            {
                return GetValue<bool>("Enabled");
            }
            set
            {
                SetValue(value, "Enabled");
            }
        }

        public string InfoColumn
        {
            get
            {
                return GetValue<string>("InfoColumn");
            }
            set
            {
                SetValue(value, "InfoColumn");
            }
        }

        public string InfoExpression
        {
            get
            {
                return GetValue<string>("InfoExpression");
            }
            set
            {
                SetValue(value, "InfoExpression");
            }
        }

        public bool AllowCreate
        {
            get
            {
                return GetValue<bool>(nameof(AllowCreate));
            }
            set
            {
                SetValue<bool>(value, nameof(AllowCreate));
            }
        }

        public string CreatePhoneField
        { 
            get
            {
                return GetValue<string>("CreatePhoneField");
            }
            set 
            {
                SetValue(value, "CreatePhoneField");
            }
        }
        #endregion
    }
}
