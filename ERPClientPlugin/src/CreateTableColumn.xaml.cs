/*
 * Modal dialog for adding a column to an existing table: it creates a new MgmtTableColumn, offers
 * data types that depend on whether the table is static, and, for the two reference types,
 * collects the reference target. Changes to Column.Type are forwarded as PropertyChanged for
 * NeedsReference and NeedsExtReference so the matching editors can show or hide. For EnumReference
 * the user picks from ColList in a popup, and SelectedSubItem sets DisplayPath and closes it. New
 * stays disabled until a display name and any required reference exist; on execute the reference
 * data is copied into Column before DialogResult is set.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin;
using ST = MelnoTec.Common.tr;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Interaction logic for CreateTableColumn.xaml
	/// </summary>
	internal partial class CreateTableColumn : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Table receiving the new column; used to filter ColList and to choose the offered data
		/// types.
		/// </summary>
		MgmtTable m_table;
		ERPTableColumPicker? m_selectedSubItem;
		string? m_displayPath;
		/// <summary>
		/// Null until DataTypes is first read; afterwards the cached list is returned.
		/// </summary>
		ObservableCollection<DataTypeWrapper>? m_dataTypes;

		public CreateTableColumn(int appId, MgmtCache elementCache, MgmtTable table)
		{
			DataContext = this;
			m_table = table;
			ApplicationId = appId;
            ElementCache = elementCache;

			Column = new MgmtTableColumn
							{
								Type = ERPDataType.EnumText,
								State = MgmtChangeState.New
							};
			// Subscribed before InitializeComponent so type changes made through bindings are
			// forwarded from the start.
			Column.PropertyChanged += ColumnChanged;

            InitializeComponent();

			Loaded += CreateApplication_Loaded;
		}

		#region public

		public event PropertyChangedEventHandler? PropertyChanged;


		public bool AllowOtherApplications
		{
            get
            {
				// Fixed value; no shown code changes it.
				return false;
            }
		}
		public int ApplicationId { get; private set; }
		public MgmtTableWrapperBase? RefTable { get; set; }

		void ColumnChanged(object? sender, PropertyChangedEventArgs e)
		{
			// A null or empty property name means all properties may have changed, so both
			// reference flags are re-raised in that case as well.
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Type")
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NeedsReference)));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NeedsExtReference)));
			}
		}

		void CreateApplication_Loaded(object? sender, EventArgs args)
		{
			Keyboard.Focus(nameInput);
		}

		public MgmtTableColumn Column { get; private set; }
		/// <summary>
		/// Selecting EnumKeyRef requires RefTable; EnumReference instead requires SelectedSubItem,
		/// as New_CanExecute checks.
		/// </summary>
		public bool NeedsReference => Column.Type == ERPDataType.EnumKeyRef;
		public bool NeedsExtReference => Column.Type == ERPDataType.EnumReference;
		/// <summary>
		/// Rebuilt lazily on each read from three sources: reference columns from the cache, minus
		/// any this table already references through an EnumReference column with the same column
		/// name and table id; interfaces of the same application of type EnumKeyInterface that no
		/// column references yet; and one no-reference entry.
		/// </summary>
		public IEnumerable<ERPTableColumPicker>? ColList
		{
			get
			{
				// Columns from refers to tables here
				var tables = ElementCache.GetReferenceColumns(m_table.Id)
					.Select(rc => new ERPTableColumPicker(rc))
					.Where(rc => !m_table.TableColumns.Any(mmttc => mmttc.Type == ERPDataType.EnumReference && mmttc.ReferencedColumnName == rc.Column.Column.ColumnName && mmttc.ReferencedTableId == rc.Column.TableId));
				var ifaces = ElementCache.GetInterfaces().Where(i => i.ApplicationId == m_table.ApplicationId && i.Type == MgmtInterfaceType.EnumKeyInterface && i.ReferencingColumn == null)
					.Select(i => new ERPTableColumPicker(i));
				// The no-reference entry has neither Column nor Interface, so it takes the last
				// branches in SelectedSubItem and NewCommand_Executed.
				var noGo = (new[] { new ERPTableColumPicker(ST._("Keine Referenzierung"), null, "None") }); // always available
				return tables.Concat(ifaces).Concat(noGo);
			}
		}
		/// <summary>
		/// The DisplayPath text depends on the picked entry: a column entry with TableName "Orders"
		/// and Info "Nr" gives "Orders (Spalte: Nr)", an interface gives its display name, and the
		/// no-reference entry gives its Name.
		/// </summary>
		public ERPTableColumPicker? SelectedSubItem
		{
			get
			{
				return m_selectedSubItem;
			}
			set
			{
				m_selectedSubItem = value;
				if (m_selectedSubItem != null)
				{
					if (m_selectedSubItem.Column != null)
					{
						DisplayPath = m_selectedSubItem.Column.TableName + " (Spalte: " + m_selectedSubItem.Info + ")";
					}
					else if (m_selectedSubItem.Interface != null)
					{
						DisplayPath = m_selectedSubItem.Interface.DisplayName;
					}
					else
					{
						DisplayPath = m_selectedSubItem.Name;
					}
				}
				else
				{
					DisplayPath = null;
				}
				// Closes the popup editor after every assignment, including when the selection is
				// cleared.
				popupEditChild.ClosePopup();

				// Raised on every set, even when the same item is assigned again.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSubItem)));
			}
		}
		public string? DisplayPath
		{
			get
			{
				return m_displayPath;
			}
			set
			{
				m_displayPath = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayPath)));
			}
		}
		public MgmtCache ElementCache { get; private set; }

		private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// For EnumKeyRef the chosen table writes its reference into Column via SetRefTable,
			// and its display name is stored as both the referenced table and column display name.
			if (Column.Type == ERPDataType.EnumKeyRef && RefTable != null)
			{
				RefTable.SetRefTable(Column);
                Column.ReferencedColumnDisplayName = RefTable.DisplayName;
                Column.ReferencedTableDisplayName = RefTable.DisplayName;
			}
			if (Column.Type == ERPDataType.EnumReference)
			{
				// SelectedSubItem is not null here when the command runs through New_CanExecute,
				// which blocks EnumReference without a selection.
				if (SelectedSubItem.Column != null)
				{
					Column.ReferencedColumnName = SelectedSubItem.Column.Column.ColumnName;
					Column.ReferencedTableId = SelectedSubItem.Column.TableId;
					Column.ReferencedTableDisplayName = SelectedSubItem.Column.TableName;
					Column.ReferencedColumnDisplayName = SelectedSubItem.Column.Column.DisplayName;
				}
				else if (SelectedSubItem.Interface != null)
				{
					Column.ReferencedInterfaceId = SelectedSubItem.Interface.Id;
					Column.ReferencedTableDisplayName = SelectedSubItem.Interface.DisplayName;
				}
				else
				{
					// Choosing no reference is stored as interface id -1 with the German caption
					// as display name.
					Column.ReferencedInterfaceId = -1;
					Column.ReferencedTableDisplayName = ST._("Keine Referenzierung");
				}
			}


			DialogResult = true;
		}

		private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Conditions are applied in sequence; each later check can only turn the result off,
			// never back on.
			e.CanExecute = !string.IsNullOrEmpty(Column.DisplayName);
			if (e.CanExecute && Column.Type == ERPDataType.EnumKeyRef && RefTable == null)
				e.CanExecute = false;
			if (e.CanExecute && Column.Type == ERPDataType.EnumReference && SelectedSubItem == null)
				e.CanExecute = false;
		}

		public ObservableCollection<DataTypeWrapper> DataTypes
		{
			get
			{
				// StaticTable is read on every access but only affects the first build, because
				// the list is cached; a later change to the table does not alter it.
				bool isStatic = m_table.StaticTable;
				if (m_dataTypes == null)
				{
					m_dataTypes = InitDataTypes();
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumText));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Text));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EmailAddress));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Number));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumVariant));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Date));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.DateTime));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Logic));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumValue));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Computed));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.FieldTransformation));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Enum));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumKeyVal));
					m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumKey));
					// Static tables get 14 types; other tables get 5 more (binary, image, color
					// data and the two reference types), 19 in total.
					if (!isStatic)
					{
						m_dataTypes.Add(new DataTypeWrapper(ERPDataType.BinData));
						m_dataTypes.Add(new DataTypeWrapper(ERPDataType.ImageData));
						m_dataTypes.Add(new DataTypeWrapper(ERPDataType.ColorData));
						m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumKeyRef));
						m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumReference));
					}
				}
				return m_dataTypes;
			}
		}

		/// <summary>
		/// Returns a new empty collection on each call; DataTypes fills it.
		/// </summary>
		private static ObservableCollection<DataTypeWrapper> InitDataTypes()
		{
			return new ObservableCollection<DataTypeWrapper>();
		}

		#endregion
	}
}
