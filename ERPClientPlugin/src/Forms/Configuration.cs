/*
 * Defines the serializable shape of a forms view: a versioned set of columns, an ERP view
 * configuration and a list of actions. Each class carries a Newtonsoft extension-data dictionary,
 * so JSON properties without a matching member survive a read and write round trip. FormsHelper
 * adds extension methods that turn a field wrapper into a dialog field for insertion, and that map
 * setting kinds to expression data types. KeyValuePair is a bindable key, value and expression
 * flag whose setters notify through the ObservableObject base.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using System.Runtime.CompilerServices;
using MelnoTec.ERP.Connection;
using DevExpress.Data;
using DevExpress.Printing.ServiceModel.DataContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Forms
{
	/// <summary>
	/// Closes the generic view configuration over the base column class, for callers that need no
	/// derived column type.
	/// </summary>
	public class FormsViewConfiguration : FormsViewConfiguration<FormsColumnConfiguration>
	{}
	
	public class FormsViewConfiguration<T> where T : FormsColumnConfiguration
	{
		/// <summary>
		/// This constant belongs to the type and is separate from the Version property, which holds
		/// whatever a given instance was built or deserialized with.
		/// </summary>
		public const int CurrentVersion = 1;
		public int Version { get; set; }
		public List<T> Columns { get; set; }
		public ERPViewConfiguration Configuration { get; set; }
		public FormsViewAction[] Actions { get; set; }
		/// <summary>
		/// On deserialization Newtonsoft puts each JSON property without a matching member here,
		/// and it writes these entries back out on serialization.
		/// </summary>
		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData;
	}
	
	public class FormsColumnConfigKeyValuePair
	{
		public string Key { get; set; }
		public string Value { get; set; }
		[JsonExtensionData] public IDictionary<string, JToken> AdditionalData;
	}
	
	public class FormsColumnConfiguration
	{
		public string DisplayName { get; set; }
		public string ColumnName { get; set; }
		public double Width { get; set; }
		public SortOrder SortOrder { get; set; }
		public bool Hidden { get; set; }
		public bool ShowMemo { get; set; }
		public string AvailableExpression { get; set; }
		public FormsColumnType Type { get; set; }
		public FormsColumnConfigKeyValuePair[] Configuration { get; set; }
		[JsonExtensionData] public IDictionary<string, JToken> AdditionalData;
	}

	/// <summary>
	/// Kind of a form column (stored with the column; a column is a plain value column unless set).
	/// </summary>
	public enum FormsColumnType
	{
		Default
	}

	internal static class FormsHelper
	{
		/// <summary>
		/// Builds a dialog field that is always editable and marked for insertion. isCreate only
		/// decides the visibility expression, giving "True" when true and "False" when false.
		/// </summary>
		public static MgmtDialogField GetFieldConfiguration(this MgmtFieldWrapperBase column, bool isCreate = true)
		{
			var field = new MgmtDialogField();
			field.DisplayName = column.DisplayName;
			field.Name = column.ColumnName;
			column.SetTabColumn(field);
			field.IsReadOnlyExpr = "False";
			field.IsVisibleExpr = isCreate ? "True" : "False";
			field.State = MgmtChangeState.Insert;
			return field;
		}

		/// <summary>
		/// Any setting kind not listed below falls through to Undefined, and EnumValue is treated
		/// as a number.
		/// </summary>
		public static ERPExpressionDataType GetExpressionValueType(this SettingsType st)
		{
			switch (st)
			{
				case SettingsType.IntNumber:
				case SettingsType.NonNegIntNumber:
				case SettingsType.EnumValue:
					return ERPExpressionDataType.Number;
				case SettingsType.Date:
					return ERPExpressionDataType.Date;
				case SettingsType.StringList:
				case SettingsType.String:
				case SettingsType.Mask:
				case SettingsType.DecimalMask:
				case SettingsType.ExtractionConfig:
					return ERPExpressionDataType.Text;
				case SettingsType.Decimal:
					return ERPExpressionDataType.DecimalNumber;
				case SettingsType.Boolean:
					return ERPExpressionDataType.Boolean;
				default:
					return ERPExpressionDataType.Undefined;
			}
		}
	}

	public class FormsViewAction
	{
		public ERPActionType ActionType { get; set; }
		public string ActionName { get; set; }
		public string ActionParameter { get; set; }
		public string DisplayName { get; set; }
		public string DialogName { get; set; }
		public string DialogAction { get; set; }
		public bool IsAllowed { get; set; }
		public string ExportType { get; set; }
		public string Condition { get; set; }
		public string AvailableExpression { get; set; }
		public bool ShowInToolbar { get; set; }
		public bool ShowInContextMenu { get; set; }
		public string ContextMenuDisplayName { get; set; }
		public string IconName { get; set; }
		public bool IsDefault { get; set; }
		public string GroupName { get; set; }
		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData;

		/// <summary>
		/// Makes a shallow copy: the clone shares the AdditionalData dictionary with the original,
		/// so changing its entries affects both, while string and value-type properties are
		/// independent.
		/// </summary>
		public FormsViewAction Clone()
		{
			return (FormsViewAction) MemberwiseClone();
		}
	}

	/// <summary>
	/// Each setter raises PropertyChanged even when the new value equals the old one.
	/// </summary>
	public class KeyValuePair : ObservableObject
	{
		private string _Key;
		private string _Value;
		private bool _IsExpression;

		public string Key
		{
			get => _Key;
			set
			{
				_Key = value;
				OnPropertyChanged(nameof(Key));
			}
		}

		public string Value
		{
			get => _Value;
			set
			{
				_Value = value;
				OnPropertyChanged(nameof(Value));
			}
		}

		public bool IsExpression
		{
			get => _IsExpression;
			set
			{
				_IsExpression = value;
				OnPropertyChanged(nameof(IsExpression));
			}
		}
	}

	public abstract class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string property)
		{
			// The null-conditional call raises nothing when no handler is attached.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
