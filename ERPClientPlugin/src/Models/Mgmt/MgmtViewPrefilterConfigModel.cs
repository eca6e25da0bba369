/*
 * Holds the settings of one view prefilter field. Class attributes declare the config dialog
 * entries, and ConfigValue attributes map each property to a stored key, type and default.
 * IsRegularColumn, which is true when the column has no referenced interface, chooses between the
 * column picker and the record filter. For a regular column the nested column model builds the
 * saved view from a lazily created view of the referenced table. Otherwise a clone of that view is
 * returned.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
	/// <summary>
	/// These attributes refer to properties of this class by name in strings, so renaming a
	/// property means updating the matching string here.
	/// </summary>
	[SimpleConfigDialog(SettingsType.Boolean, "Optional", 14, PropertyNames = new string[] { "IsOptional" }, ExpressionProperty = "IsOptionalExpr")]
	[SimpleConfigDialog(SettingsType.Boolean, "Nicht sichtbar wenn optional", 15, PropertyNames = new string[] { "Hide" }, ExpressionProperty = "HideExpr")]
	[SimpleConfigDialog(SettingsType.Boolean, "Erlaube leeren Wert wenn nicht optional", 16, PropertyNames = new string[] { "AllowNullValue" }, ExpressionProperty = "AllowNullValueExpr")]
	[SimpleConfigDialog(SettingsType.EnumValue, "Breite", 17, PropertyNames = new string[] { "Width", "WidthValues" }, ExpressionProperty = "WidthExpression")]
    [SimpleConfigDialog(SettingsType.TableRefExpression, "Datensatz-Filter", 18, AvailableProperty = "IsNotRegularColumn", PropertyNames = new string[] { "DatabaseFilter" })]
	[SimpleConfigDialog(SettingsType.TableRefExpression, "Standardwert", 19, PropertyNames = new string[] { "DefaultValueExpression" })]
	[SimpleConfigDialog(SettingsType.TableColumnsRef, "", 20,PropertyNames =new string[] { "Model" }, AvailableProperty = "IsRegularColumn", TabName ="Ansicht", WithoutLabel =true)]
	internal class MgmtViewPrefilterConfigModel : ConfigModelBase
	{
		public MgmtViewPrefilterConfigModel()
		{
			
		}

        // Attribute arguments must be constants, so tr._ is applied here to the label strings
        // instead.
        private static string[] _markForTranslation = {
            tr._("Standardwert"),
            tr._("Datensatz-Filter"),
            tr._("Breite"),
            tr._("Felder"),
            tr._("Ansicht"),
            tr._("Feld"),
            tr._("Optional")
        };

        public bool IsRegularColumn
		{
			get
			{
                // A column that references an interface is not regular. It gets the record filter
                // instead of the column picker tab.
                return !Column.ReferencedInterfaceId.HasValue;
			}
		}

		public bool IsNotRegularColumn
		{
			get
			{
				return !IsRegularColumn;
			}
		}

		[ConfigValue("is_optional", ERPConfigType.BOOL, true)]
        public bool IsOptional
        {
            get => this.GetValue<bool>();
            set => this.SetValue<bool>(value);
        }

		[ConfigValue("is_optional_expression", ERPConfigType.STRING, null)]
		public string IsOptionalExpr
		{
			get => this.GetValue<string>();
			set => this.SetValue<string>(value);
		}

        [ConfigValue("allow_null_value", ERPConfigType.BOOL, false)]
        public bool AllowNullValue
        {
            get => this.GetValue<bool>();
            set => this.SetValue<bool>(value);
        }

        [ConfigValue("allow_null_value_expression", ERPConfigType.STRING, null)]
		public string AllowNullValueExpr
		{
			get => this.GetValue<string>();
			set => this.SetValue<string>(value);
		}

		[ConfigValue("hide", ERPConfigType.BOOL, false)]
        public bool Hide
        {
            get => this.GetValue<bool>();
            set => this.SetValue<bool>(value);
        }

		[ConfigValue("hide_expression", ERPConfigType.STRING, null)]
		public string HideExpr
		{
			get => this.GetValue<string>();
			set => this.SetValue<string>(value);
		}

		[ConfigValue("default_value_expression", ERPConfigType.STRING, null)]
		public string DefaultValueExpression
		{
			get => this.GetValue<string>();
			set => this.SetValue<string>(value);
		}

		[ConfigValue("database_filter", ERPConfigType.STRING, null)]
		public string DatabaseFilter
		{
			get => this.GetValue<string>();
			set => this.SetValue<string>(value);
		}

		[ConfigValue("width", ERPConfigType.ENUM, ViewPrefilterWidth.Normal)]
		public ViewPrefilterWidth Width
		{
			get => this.GetValue<ViewPrefilterWidth>();
			set => this.SetValue<ViewPrefilterWidth>(value);
		}

		public IEnumerable<ViewPrefilterWidth> WidthValues
		{
			get
			{
				return EnumLoader.GetEnumSorted<ViewPrefilterWidth>();
			}
		}

		[ConfigValue("width_expression", ERPConfigType.STRING, null)]
		public string WidthExpression
		{
			get => this.GetValue<string>();
			set => this.SetValue<string>(value);
		}

		public ERPDataInfo ReferenceDataInfo
		{
            get
            {
                // This is null when the parent is not a MgmtViewPrefilterModel.
                return (this.Parent as MgmtViewPrefilterModel)?.TableDataInfo;
            }
		}

		private MgmtView m_view;

		// On first access this builds a new view with state CREATED. Its columns come from the
		// referenced table's fields, leaving out LOGICAL, UNKNOWN and system fields. AllowFilter
		// is set to true on every read, including for a view passed to SetView.
		private MgmtView View
		{
			get
			{
				if(m_view == null)
				{
					m_view = new MgmtView();
					m_view.State = MgmtChangeState.CREATED;
                    m_view.Columns = Column.ReferencedTable.Fields.Where(a => a.Type != ERPDataType.LOGICAL && a.Type != ERPDataType.UNKNOWN && !a.IsSystemField).Select(a => a.ToViewColumn()).ToArray();
					m_view.ApplicationId = ApplicationId;
					m_view.Actions = new MgmtViewAction[0];
					Column.ReferencedTable.SetTable(m_view);
					m_view.ViewConfig = new ERPViewConfiguration();
				}
				m_view.ViewConfig.AllowFilter = true;
				return m_view;
			}
			set
			{
				m_view = value;
			}
		}

		public override void SetView(MgmtView view)
		{
			View = view;
		}

		// Once the column model exists and the column is regular, that model builds the view from
		// m_view. Otherwise a clone is returned, so callers cannot change the cached view.
		public override MgmtView GetView()
		{
            if (this.m_model != null && this.IsRegularColumn)
                return this.m_model.GetView(this.m_view, null);
			return View.Clone(ElementCache.Addon.ERPConnection);
		}

		private MgmtDialogColumnViewModel m_model;

		// The model is created on first read from the current View. If creation throws, the
		// exception is logged, null is returned, and the next read tries again. Assignments are
		// ignored.
		public MgmtDialogColumnViewModel Model
		{
			get
			{
				if (m_model == null)
				{
					try
					{
						var table = Column.ReferencedTable;
						m_model = new MgmtDialogColumnViewModel(Parent.HelperService?.ThreadDispatcher, Parent.ElementCache, 
							table,
							View.ViewConfig, View.Columns, IsReadOnly, false, true,this);
					}
					catch (System.Exception ex)
					{
						Common.Logging.WriteException(ex);
					}
				}
				return m_model;
			}
			set
			{
			}
		}

		// Only a column model that has been created and loaded can report changes. The config
		// values themselves are not checked here.
		public override bool HasChanges
		{
			get
			{
				if (m_model?.IsLoaded == true && m_model.HasChanges)
					return true;
				return false;
			}
		}
	}
}
