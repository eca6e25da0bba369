/*
 * Edits, for a related-table column tied to an enum meta field, which ERP column of the referenced
 * table feeds each configured column. The constructor rejects anything but a related column with a
 * referenced table, and Init rejects fields that are not enums. Init parses the field's XML table
 * configuration, loads the stored JSON assignments or builds them by matching display names when
 * none are stored, then creates one model and one edit control per configured column. Saving
 * writes all rows back as JSON and closes the dialog with success.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.DMS.PAC;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class TableFieldAssignmentModel : ViewModelBase
	{
		private string m_fieldId;
		public TableFieldAssignmentModel(MgmtCache elementCache, string fieldId, TableColumnWithMetaField tcwmf)
		{
			m_fieldId = fieldId;
			TableColumnWithField = tcwmf;

			if (TableColumnWithField.Column.Type != ERPDataType.Related ||
				TableColumnWithField.Column.ReferencedTable == null)
			{
				throw new Exception(MelnoTec.Common.tr._("Can only configure Realted Tables"));
			}

			ElementCache = elementCache;

			SaveCommand = new DelegateCommand(DoSave, CanSave);

			Init();
		}
		public MgmtTableWrapperBase Table { get; private set; }
		public ObservableCollection<TableAssignmentModel> Fields { get { return GetValue<ObservableCollection<TableAssignmentModel>>(); } private set { SetValue(value); } }
		public object FileDataInfo { get { return GetValue<object>(); } private set { SetValue(value); } }

		private void Init()
		{
			ChildSelector = new TableColumnChildSelector(ElementCache);
			// Image, file, label and related columns cannot be picked as sources.
			ChildSelector.InvalidTypes = new HashSet<ERPDataType>
			{
				ERPDataType.Image,
				ERPDataType.File,
				ERPDataType.Label,
				ERPDataType.Related
			};

			Table = TableColumnWithField.Column.ReferencedTable;

			FileDataInfo = ERPDataInfo.CreateFromTable(Table, true, null, true);

			// Loads the meta field by its id and uses the first result.
			Field = ElementCache.DMSConnection.GetFieldData(new string[] { m_fieldId }).FirstOrDefault();

			if (Field.Type == MetaField.TYPE_ENUM)
			{
				Config = GetConfig(Field.Config);
			}
			else
			{
				throw new Exception(MelnoTec.Common.tr._("Can only configure fields of type Enum"));
			}

			Fields = new ObservableCollection<TableAssignmentModel>();

			List<TableAssignmentConfig> config = new List<TableAssignmentConfig>();
			// Both names start on the same list, so the matching branch fills the list that is
			// later serialized.
			List<TableAssignmentConfig> scanFieldConfig = config;

			if (!string.IsNullOrEmpty(TableColumnWithField.Config))
			{
				// A stored config that deserializes to null falls back to the empty list.
				scanFieldConfig = (JsonConvert.DeserializeObject<List<TableAssignmentConfig>>(TableColumnWithField.Config))??config;
			}
			else
			{
				var availableColumns = ChildSelector.GetChildren(Table, null, false).OfType<ERPTableColumnTreeItem>();
				foreach (var option in Config.Columns)
				{
					// Matching ignores case and surrounding spaces, so a column displayed as "
					// Amount " matches the option "amount"; group columns and items without a
					// column are skipped.
					var model = availableColumns.FirstOrDefault(a => a.Column != null && a.Type != ERPDataType.Group && a.DisplayName.ToLower().Trim() == option.Name.ToLower().Trim());
					if (model != null)
					{
						scanFieldConfig.Add(new TableAssignmentConfig
						{
							ERPField = model.ColumnName,
							TableField = option.Name,
						});
					}
				}

				// The generated defaults are written back at once, even if the dialog is never
				// saved.
				TableColumnWithField.Config = Newtonsoft.Json.JsonConvert.SerializeObject(scanFieldConfig);
			}

			foreach (var option in Config.Columns)
			{
				// Options without a stored row get a default row keyed by the column name.
				var model = new TableAssignmentModel(this, option, scanFieldConfig.FirstOrDefault(a => a.TableField == option.Name));
				Fields.Add(model);
			}


			Controls = new ObservableCollection<EditTableAssignmentControl>();
			foreach (var field in Fields)
			{
				var ctrl = new EditTableAssignmentControl();
				ctrl.DataContext = field;
				Controls.Add(ctrl);
			}
		}

		public DelegateCommand SaveCommand { get; private set;}

		public MgmtCache ElementCache { get; }
		private TableColumnWithMetaField TableColumnWithField { get; }
		private TableConfiguration Config { get; set; }
		private MetaField Field { get; set; }
		private ISMEHelperService HelperService { get { return this.GetService<ISMEHelperService>(); } }

		public ObservableCollection<EditTableAssignmentControl> Controls { get { return GetValue<ObservableCollection<EditTableAssignmentControl>>(); } private set { SetValue(value); } }
		public TableColumnChildSelector ChildSelector { get; private set; }

		private TableConfiguration GetConfig(string config)
		{
			var conSerializer = new XmlSerializer(typeof(TableConfiguration));

			return ((TableConfiguration)conSerializer.Deserialize(new StringReader(config)));
		}

		private bool CanSave()
		{
			return true;
		}

		private void DoSave()
		{
			// Serializes the current Config of each row, in the order of the configuration's
			// columns, and closes the window through the helper service's dialog result.
			TableColumnWithField.Config = Newtonsoft.Json.JsonConvert.SerializeObject(Fields.Select(a => a.Config));
			HelperService.CurrentWindow.DialogResult = true;
		}
	}
}
