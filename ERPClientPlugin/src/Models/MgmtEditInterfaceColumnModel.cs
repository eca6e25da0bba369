/*
 * A view model for editing one field of the interface held by a parent MgmtEditInterfaceModel. The
 * constructor copies the field's display name, description, mandatory flag and mapping into
 * bindable properties. It also builds the sets of source types that fit the field's type and gives
 * a filter built from them to a column selector. Changing Mandatory or either mapping re-raises
 * MappingRequired, Status and StatusToolTip. HasChanges compares the edited values with the
 * wrapped field, and ToColumn writes them into a clone of that field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using MelnoTec.Common;
using MelnoTec.ERP.Connection;

using DevExpress.Mvvm;

using static MelnoTec.Common.tr;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class MgmtEditInterfaceColumnModel : MgmtConfigEditBase<MgmtEditInterfaceModel>
	{
		#region Felder
		/// <summary>
		/// Assigned only in the constructor and never modified here, so it stays the baseline for
		/// HasChanges and the template that ToColumn clones.
		/// </summary>
		private MgmtInterfaceField m_field;
		/// <summary>
		/// Set by Model_PropertyChanged when the extended-configuration model reports any change,
		/// and never reset here, so HasChanges stays true from then on.
		/// </summary>
		private bool m_hasChanged;
		/// <summary>
		/// Built once in the constructor from the field's type and read by FilterField for every
		/// candidate column.
		/// </summary>
		private HashSet<ERPDataType> m_allowedTypes;
		private HashSet<ERPExpressionDataType> m_allowedExprTypes;
		#endregion

		#region Konstruktoren
		public MgmtEditInterfaceColumnModel(MgmtEditInterfaceModel parent, MgmtInterfaceField field) : base(parent)
		{
			this.m_field = field;
			this.DisplayName = m_field.DisplayName;
			this.Description = m_field.Description;
			this.Mandatory = m_field.Mandatory;
			// Only one mapping property is seeded, chosen by MappingType; when the type is neither
			// Column nor Expression, both stay unset.
			if (field.MappingType == MgmtInterfaceFieldMappingType.Column)
				this.MappingColumnPath = field.Mapping;
			else if (field.MappingType == MgmtInterfaceFieldMappingType.Expression)
				this.MappingExpression = field.Mapping;

			// The iterators are turned into hash sets so that FilterField does not rerun the
			// switch for each candidate.
			this.m_allowedTypes = new HashSet<ERPDataType>(this.GetAllowedTypes());
			this.m_allowedExprTypes = new HashSet<ERPExpressionDataType>(this.GetAllowedExpressionTypes());

			this.ChildSelector = new TableColumnChildSelector(parent.ElementCache);
			// The selector offers columns from the parent's element cache, but only those that
			// pass FilterField.
			this.ChildSelector.FieldFilter = new Func<MgmtFieldWrapperBase, bool>(this.FilterField);

			// The CanExecute delegate disables the copy command when the field has no internal
			// name.
			this.CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);
			this.Init();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Asks the parent to refresh its columns, then finds this column's counterpart in the
		/// refreshed list so that its config model can be taken over. The index is read before the
		/// parent's check, so it is this column's position in the list as it was. The method
		/// returns false when this column is not in the list or the parent's check fails. It
		/// returns true otherwise, even when no counterpart is found and newConfig stays null.
		/// </summary>
		public override bool CheckForNewFields(out ConfigModelBase newConfig)
		{
			newConfig = null;
			int currentIndex = Parent.Columns.IndexOf(this);
			if (!Parent.CheckForNewFields() || currentIndex < 0)
				return false;

			if (string.IsNullOrEmpty(FieldName))
			{
				// Guards against a list that has shrunk: with an old index of 4 and only 3 columns
				// left, the method returns false.
				if (Parent.Columns.Count <= currentIndex)
					return false;
				var currentUpdatedColumn = Parent.Columns[currentIndex];
				// Without an internal name, the column at the same position counts as the
				// counterpart only when its display name matches.
				if (currentUpdatedColumn.DisplayName == DisplayName)
					newConfig = currentUpdatedColumn.ConfigModel;
			}
			else
			{
				// FirstOrDefault yields null when no column has this name, which leaves newConfig
				// null.
				var index = Parent.Columns.FirstOrDefault(c => c.FieldName == FieldName);
				newConfig = index?.ConfigModel;
			}

			return true;
		}
		public string FieldName => this.m_field.FieldName;
		/// <summary>
		/// Editing is blocked when the field itself is read-only or when the parent is in simple
		/// mode.
		/// </summary>
		public bool IsReadOnly => this.m_field.IsReadOnly || this.Parent.SimpleMode;
		public override ERPDataInfo DataInfo => ERPDataInfo.CreateFromTable(Parent.TableWrapper);

		public DelegateCommand CopyInternalNameCommand {get; private set; }

		public string DisplayName
		{
			get { return GetValue<string>(); }
			set { this.SetValue(value); }
		}

		public string Description
		{
			get { return GetValue<string>(); }
			set { this.SetValue(value); }
		}

		public bool Mandatory
		{
			get { return GetValue<bool>(); }
			set
			{
				if (SetValue(value))
				{
					RaisePropertiesChanged(() => MappingRequired, () => Status, () => StatusToolTip);
				}
			}
		}

		public string MappingColumnPath
		{
			get { return GetValue<string>(); }
			set
			{
				if (SetValue(value))
				{
					RaisePropertiesChanged(() => MappingRequired, () => Status, () => StatusToolTip);
				}
			}
		}

		public string MappingExpression
		{
			get { return GetValue<string>(); }
			set
			{
				if (SetValue(value))
				{
					RaisePropertiesChanged(() => MappingRequired, () => Status, () => StatusToolTip);
				}
			}
		}
		/// <summary>
		/// Maps the field's storage type to the result type an expression must produce. For
		/// example, Memo gives Text and Double gives DecimalNumber, while types with no case, such
		/// as Document or Image, give Undefined.
		/// </summary>
		public ERPExpressionDataType ExpressionReturnType
		{
			get
			{
				switch (m_field.Type)
				{
					case ERPDataType.Char:
					case ERPDataType.Byte:
					case ERPDataType.Guid:
					case ERPDataType.Memo:
					case ERPDataType.MemoLink:
					case ERPDataType.Binary:
						return ERPExpressionDataType.Text;
					case ERPDataType.Int32:
						return ERPExpressionDataType.Number;
					case ERPDataType.DateTime:
					case ERPDataType.Date:
					case ERPDataType.Time:
						return ERPExpressionDataType.Date;
					case ERPDataType.Double:
						return ERPExpressionDataType.DecimalNumber;
					case ERPDataType.Bool:
						return ERPExpressionDataType.Boolean;
					default:
						return ERPExpressionDataType.Undefined;
				}
			}
		}

		/// <summary>
		/// Depends only on the two mapping strings and Mandatory. If both strings are empty, a
		/// mandatory field reads "Mapping is Mandatory" and an optional one reads "Unmapped". If
		/// either string is set, the result is "Mapping OK" whatever Mandatory is.
		/// </summary>
		public string Status
		{
			get
			{
				if (string.IsNullOrEmpty(MappingExpression) && string.IsNullOrEmpty(MappingColumnPath))
				{
					if (Mandatory)
						return _("Mapping is Mandatory");
					else
						return _("Unmapped");
				}
				else
				{
					return _("Mapping OK");
				}
			}
		}

		/// <summary>
		/// Covers the same three cases as Status, but as a resource path; an unmapped optional
		/// field gets an empty string, meaning no icon.
		/// </summary>
		public string StatusIcon
		{
			get
			{
				if (string.IsNullOrEmpty(MappingExpression) && string.IsNullOrEmpty(MappingColumnPath))
				{
					if (Mandatory)
						return "/MelnoTec.DMS.ClientPlugin.ERP;component/Images/error16.png";
					else
						return string.Empty;
				}
				else
				{
					return "/MelnoTec.DMS.ClientPlugin.ERP;component/Images/check16.png";
				}
			}
		}

		public string StatusToolTip
		{
			get
			{
				if (string.IsNullOrEmpty(MappingExpression) && string.IsNullOrEmpty(MappingColumnPath))
				{
					if (Mandatory)
						return _("Mapping is Mandatory");
					else
						return _("Unmapped");
				}
				else
				{
					return _("Mapping OK");
				}
			}
		}
		private bool CanCopyInternalName()
		{
			return !string.IsNullOrEmpty(FieldName);
		}

		/// <summary>
		/// A clipboard failure is logged and swallowed, so the command never throws to its caller.
		/// </summary>
		private void DoCopyInternalName()
		{
			try
			{
				Clipboard.SetText(FieldName);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
			}
		}

		/// <summary>
		/// True only for a mandatory field that has neither a column path nor an expression.
		/// </summary>
		public bool MappingRequired => string.IsNullOrEmpty(MappingExpression) && string.IsNullOrEmpty(MappingColumnPath) && Mandatory;

		public TableColumnChildSelector ChildSelector
		{
			get { return GetValue<TableColumnChildSelector>(); }
			set { this.SetValue(value); }
		}

		public string TypeDisplayName => TypeHelpers.GetDisplayName(this.m_field.Type);

		/// <summary>
		/// Compares each edited value with the original field. For a stored Column mapping, the
		/// path must still equal Mapping and the expression must be empty; Expression mappings are
		/// checked the same way in reverse. With no stored mapping, any non-empty mapping counts as
		/// a change. For example, a stored path "A.B" plus a new expression "X" gives true. If
		/// nothing differs, the result falls back to m_hasChanged, which records edits to the
		/// extended configuration.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				if (DisplayName != m_field.DisplayName)
					return true;
				if (Description != m_field.Description)
					return true;
				if (Mandatory != m_field.Mandatory)
					return true;

				if (m_field.MappingType == MgmtInterfaceFieldMappingType.Column)
				{
					if (m_field.Mapping != MappingColumnPath)
						return true;
					if (!string.IsNullOrEmpty(MappingExpression))
						return true;
				}
				else if (m_field.MappingType == MgmtInterfaceFieldMappingType.Expression)
				{
					if (m_field.Mapping != MappingExpression)
						return true;
					if (!string.IsNullOrEmpty(MappingColumnPath))
						return true;
				}
				else
				{
					if (!string.IsNullOrEmpty(MappingExpression) ||
						!string.IsNullOrEmpty(MappingColumnPath))
						return true;
				}
				return m_hasChanged;
			}
		}
		#endregion

		#region Methoden
		/// <summary>
		/// Creates the extended-configuration model from the field's stored ExtendedConfiguration
		/// and subscribes to it, so any change to it marks this column as changed.
		/// </summary>
		protected override ConfigModelBase GetConfigModel()
		{
			InterfaceConfigModel configModel = new InterfaceConfigModel() { Parent = this };
			// The stored extended configuration is handed over under the key ExtConfig, which
			// InitFrom reads.
			configModel.InitFrom(new Dictionary<string, string>() { { nameof(ConfigModelBase.ExtConfig), m_field.ExtendedConfiguration } });
			configModel.PropertyChanged += Model_PropertyChanged;
			return configModel;
		}

		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			m_hasChanged = true;
		}

		/// <summary>
		/// Builds the result on a clone made with the connection from the parent's element cache,
		/// so m_field is left untouched.
		/// </summary>
		public MgmtInterfaceField ToColumn()
		{
			var field = m_field.Clone(Parent.ElementCache.Addon.ERPConnection);
			field.DisplayName = DisplayName;
			field.Description = Description;
			field.Mandatory = Mandatory;
			// A field in state New keeps that state; any other field becomes Changed only when
			// HasChanges is true.
			if (field.State != MgmtChangeState.New && HasChanges)
				field.State = MgmtChangeState.Changed;
			// The extended configuration is copied back every time, whether or not it was edited.
			field.ExtendedConfiguration = ConfigModel.ExtConfig;

			// An expression wins over a column path: with expression "X" and path "A.B", the
			// mapping becomes Expression "X". When both are empty, the mapping becomes None with a
			// null Mapping.
			if (!string.IsNullOrEmpty(MappingExpression))
			{
				field.MappingType = MgmtInterfaceFieldMappingType.Expression;
				field.Mapping = MappingExpression;
			}
			else if (!string.IsNullOrEmpty(MappingColumnPath))
			{
				field.MappingType = MgmtInterfaceFieldMappingType.Column;
				field.Mapping = MappingColumnPath;
			}
			else
			{
				field.MappingType = MgmtInterfaceFieldMappingType.None;
				field.Mapping = null;
			}

			return field;
		}

		/// <summary>
		/// Expression columns are judged by the type their expression computes, checked against
		/// m_allowedExprTypes; all other columns are judged by their storage type, checked against
		/// m_allowedTypes. For a Bool field, for example, an Int32 column is rejected, while an
		/// expression column that yields Boolean is accepted.
		/// </summary>
		private bool FilterField(MgmtFieldWrapperBase field)
		{
			if (field.Type == ERPDataType.ExpressionColumn)
				return m_allowedExprTypes.Contains(ERPItemHelper.GetExpressionDataType(field));
			else
				return m_allowedTypes.Contains(field.Type);
		}

		public IEnumerable<ERPDataType> GetAllowedTypes()
		{
			// ConfigurableValue is yielded for every field type, so a type with no case below
			// still accepts it and nothing else.
			yield return ERPDataType.ConfigurableValue;
			switch (m_field.Type)
			{
				case ERPDataType.Memo:
					yield return ERPDataType.Char;
					yield return ERPDataType.Memo;
					yield return ERPDataType.Guid;
					yield return ERPDataType.Byte;
					yield return ERPDataType.MemoLink;
					yield return ERPDataType.Bool;
					yield return ERPDataType.Int32;
					yield return ERPDataType.Double;
					yield return ERPDataType.Date;
					yield return ERPDataType.Time;
					yield return ERPDataType.DateTime;
					yield return ERPDataType.Binary;
					yield return ERPDataType.Null;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.Char:
					yield return ERPDataType.Char;
					yield return ERPDataType.Guid;
					yield return ERPDataType.Byte;
					yield return ERPDataType.MemoLink;
					yield return ERPDataType.Bool;
					yield return ERPDataType.Int32;
					yield return ERPDataType.Double;
					yield return ERPDataType.Date;
					yield return ERPDataType.Time;
					yield return ERPDataType.DateTime;
					yield return ERPDataType.Binary;
					yield return ERPDataType.Null;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.Byte:
					yield return ERPDataType.Byte;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.Guid:
					yield return ERPDataType.Guid;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.MemoLink:
					yield return ERPDataType.MemoLink;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.Bool:
					yield return ERPDataType.Bool;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.Int32:
					yield return ERPDataType.Int32;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.Double:
					// A Double field also accepts Int32 sources, but an Int32 field accepts only
					// Int32.
					yield return ERPDataType.Int32;
					yield return ERPDataType.Double;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.Date:
					yield return ERPDataType.Date;
					yield return ERPDataType.DateTime;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.Time:
					yield return ERPDataType.Time;
					yield return ERPDataType.DateTime;
					yield return ERPDataType.ExpressionColumn;
					break;
				case ERPDataType.DateTime:
					yield return ERPDataType.Date;
					yield return ERPDataType.Time;
					yield return ERPDataType.DateTime;
					yield return ERPDataType.ExpressionColumn;
					break;
				// A Document field also accepts DocumentLink sources, but it has no
				// ExpressionColumn entry.
				case ERPDataType.Document:
					yield return ERPDataType.DocumentLink;
					yield return ERPDataType.Document;
					break;
				case ERPDataType.Image:
					yield return ERPDataType.Image;
					break;
				case ERPDataType.DocumentLink:
					yield return ERPDataType.DocumentLink;
					break;
			}
		}

		/// <summary>
		/// Binary, Document, Image and DocumentLink have no case here, so their set is empty and no
		/// expression column passes FilterField for them. An Int32 field accepts Boolean and Number
		/// expressions but not DecimalNumber, while a Double field accepts all three.
		/// </summary>
		public IEnumerable<ERPExpressionDataType> GetAllowedExpressionTypes()
		{
			switch (m_field.Type)
			{
				case ERPDataType.Int32:
					yield return ERPExpressionDataType.Boolean;
					yield return ERPExpressionDataType.Number;
					break;
				case ERPDataType.DateTime:
				case ERPDataType.Date:
				case ERPDataType.Time:
					yield return ERPExpressionDataType.Date;
					break;
				case ERPDataType.Byte:
				case ERPDataType.Guid:
				case ERPDataType.Char:
				case ERPDataType.Memo:
				case ERPDataType.MemoLink:
					yield return ERPExpressionDataType.Text;
					yield return ERPExpressionDataType.Number;
					yield return ERPExpressionDataType.DecimalNumber;
					yield return ERPExpressionDataType.Date;
					yield return ERPExpressionDataType.Boolean;
					break;
				case ERPDataType.Bool:
					yield return ERPExpressionDataType.Boolean;
					break;
				case ERPDataType.Double:
					yield return ERPExpressionDataType.Boolean;
					yield return ERPExpressionDataType.Number;
					yield return ERPExpressionDataType.DecimalNumber;
					break;
			}
		}
		#endregion
	}
}
