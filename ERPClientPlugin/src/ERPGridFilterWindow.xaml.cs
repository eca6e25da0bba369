/*
 * Lets the user edit a grid filter in a DevExpress filter control while showing the connection's
 * custom filter functions as plain string values. Each constructor fills a name-to-function table
 * from the addon, builds the filter columns, and gives string columns a popup editor with a clear
 * button. It then converts the incoming filter with FunctionSwitchVisitor, so each known
 * one-operand function call appears as its name plus the function suffix. On OK the edited tree is
 * read back, and FunctionReplaceVisitor turns those suffixed strings into custom function
 * operators before the result is stored in Filter.
 */
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using MelnoTec.ERP.Connection;
using System.Data.Common;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaction logic for GridFilterWindow.xaml
    /// </summary>
    internal partial class ERPGridFilterWindow : DXWindow
    {
        /// <summary>
        /// Turns string constants that end with the function suffix and name a known function back
        /// into custom function operators, so the editor's text values become real function calls
        /// again.
        /// </summary>
        public class FunctionReplaceVisitor : ClientCriteriaVisitorBase
        {
            private Dictionary<string, IERPCustomFunction> KnownFunctions;

            public FunctionReplaceVisitor(Dictionary<string, IERPCustomFunction> knownFunctions)
            {
                KnownFunctions = knownFunctions;
            }

            /// <summary>
            /// Strings that don't end with the suffix, strings whose name part is unknown, and
            /// non-string operands fall through unchanged to the base visitor.
            /// </summary>
            protected override CriteriaOperator Visit(OperandValue theOperand)
            {
                if (KnownFunctions != null && theOperand.Value is string)
                {
                    string value = theOperand.Value as string;
                    if (value.EndsWith(CustomFunctionHelper.FunctionSuffix))
                    {
                        // Drops the last two characters to get the name. For example, a
                        // 13-character value becomes the 11-character name at positions 0 to 10,
                        // which is then looked up in the table.
                        value = value.Substring(0, value.Length - 2);
                        if (KnownFunctions.ContainsKey(value))
                        {
                            // The result is a Custom-type function whose single operand is the
                            // function name as a constant, the same shape that
                            // FunctionSwitchVisitor matches in the other direction.
                            return new FunctionOperator(FunctionOperatorType.Custom, new ConstantValue(value));
                        }
                    }
                }

                return base.Visit(theOperand);
            }
        }

        /// <summary>
        /// Converts in either direction depending on ToFunction. With false, function calls become
        /// suffixed strings for display; with true, suffixed strings become function operators
        /// built from the name alone.
        /// </summary>
        public class FunctionSwitchVisitor : ClientCriteriaVisitorBase
        {
            private bool ToFunction;
            private Dictionary<string, IERPCustomFunction> KnownFunctions;

            public FunctionSwitchVisitor(Dictionary<string, IERPCustomFunction> knownFunctions, bool toFunction)
            {
                KnownFunctions = knownFunctions;
                ToFunction = toFunction;
            }

            protected override CriteriaOperator Visit(FunctionOperator theOperator)
            {
                // Only a function with exactly one operand, a string constant naming a known
                // function, is rewritten. Calls with more operands or unknown names are left to
                // the base visitor.
                if (KnownFunctions != null && !ToFunction &&
                    theOperator.Operands.Count == 1)
                {
                    var operand = theOperator.Operands[0];
                    if (operand is ConstantValue && (operand as ConstantValue).Value is string)
                    {
                        string value = (operand as ConstantValue).Value as string;
                        if (KnownFunctions.ContainsKey(value))
                        {
                            // The call is replaced by a plain value holding the name plus the
                            // suffix, which is the text the string editors show and the insert
                            // command writes.
                            return new OperandValue(value + CustomFunctionHelper.FunctionSuffix);
                        }
                    }
                }

                return base.Visit(theOperator);
            }

            protected override CriteriaOperator Visit(OperandValue theOperand)
            {
                if (KnownFunctions != null && ToFunction && theOperand.Value is string)
                {
                    string value = theOperand.Value as string;
                    if (value.EndsWith(CustomFunctionHelper.FunctionSuffix))
                    {
                        // Same two-character strip as in FunctionReplaceVisitor, so both visitors
                        // read a suffixed value the same way.
                        value = value.Substring(0, value.Length - 2);
                        if (KnownFunctions.ContainsKey(value))
                        {
                            return new FunctionOperator(value);
                        }
                    }
                }

                return base.Visit(theOperand);
            }
        }

        /// <summary>
        /// Shared by both visitors and by every string column's editor settings. It stays empty
        /// when no addon is given, and then the visitors rewrite nothing.
        /// </summary>
        readonly Dictionary<string, IERPCustomFunction> knownFunctions = new Dictionary<string, IERPCustomFunction>();

        /// <summary>
        /// Known custom functions.
        /// </summary>
        public Dictionary<string, IERPCustomFunction> KnownFunctions { get { return knownFunctions; } }

        /// <summary>
        /// Creates a new instance of this dialog.
        /// </summary>
        /// <param name="filter">The filter to edit.</param>
        /// <param name="columns">Available filter columns.</param>
        public ERPGridFilterWindow(CriteriaOperator filter, IEnumerable<ColumnBase> columns, ConnectionAddon addon)
        {
            if (addon != null)
            {
                foreach (var item in addon.CustomFilterFunctions)
                {
                    // The indexer is used instead of Add, so a duplicate key takes the later value
                    // and does not throw.
                    KnownFunctions[item.Key] = item.Value;
                }
            }

            // Filter starts as the incoming criteria, so Cancel leaves the caller's filter as it
            // was.
            this.Filter = filter;

            // Expects a two-item array: the chosen name/function pair and the popup editor. Any
            // other shape, or items of the wrong type, makes the command do nothing.
            this.InsertCommand = new DelegateCommand<object[]>(x =>
            {
                if (x == null || x.Length != 2)
                    return;

                var func = x[0] as KeyValuePair<string, IERPCustomFunction>?;
                var edit = x[1] as PopupBaseEdit;

                if (!func.HasValue || edit == null)
                    return;

                // Writes the function's name plus the suffix as the editor's text, the form that
                // FunctionReplaceVisitor later turns into a function call.
                edit.EditValue = func.Value.Key + CustomFunctionHelper.FunctionSuffix;
                edit.ClosePopup();
            });

            // Empties the value of the editor the settings object is currently attached to. It is
            // passed the settings object itself through the cancel button's CommandParameter.
            this.ClearCommand = new DelegateCommand<GridFilterWindowEditorSettings>(x =>
            {
                if (x != null && x.CurrentEditor != null)
                {
                    x.CurrentEditor.EditValue = null;
                }
            });

            // The commands are created before the XAML is loaded, and the PopupContentTemplate
            // resource is read only after this call, once the window's resources exist.
            InitializeComponent();
            var list = new List<FilterColumn>();
            foreach (var column in columns)
            {
                FilterColumn filterColumn = new GridFilterColumn(column, false, false);
                filterColumn.FieldName = column.FieldName;
                filterColumn.ColumnCaption = column.HeaderCaption;
                filterColumn.ColumnType = column.FieldType;
                filterColumn.EditSettings = column.EditSettings;
                filterColumn.HeaderTemplate = column.HeaderTemplate;
                filterColumn.HeaderTemplateSelector = column.HeaderTemplateSelector;

                // Only string columns get the popup editor, because a function reference is stored
                // as a string until OK converts it.
                if (filterColumn.ColumnType == typeof(string))
                {
                    GridFilterWindowEditorSettings editor = new GridFilterWindowEditorSettings();
                    editor.KnownFunctions = KnownFunctions;
                    editor.PopupContentTemplate = this.Resources["PopupContentTemplate"] as ControlTemplate;
                    editor.AllowDefaultButton = true;
                    ButtonInfo btn = new ButtonInfo()
                    {
                        GlyphKind = GlyphKind.Cancel,
                        Command = ClearCommand,
                        CommandParameter= editor
                    };
                    // After this binding, the default button's visibility follows the editor's
                    // IsPopupOpen state instead of the true set above.
                    editor.SetBinding(ButtonEditSettings.AllowDefaultButtonProperty, new Binding()
                    {
                        Source= editor,
                        Path = new PropertyPath("IsPopupOpen"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });

                    editor.Buttons.Add(btn);

                    filterColumn.EditSettings = editor;
                }

                list.Add(filterColumn);
            }

            filterControl.FilterColumns = list;

            CriteriaOperator current = filter;
            if (current != null)
            {
                // The filter is shown in its string form. A null filter leaves the control's
                // criteria unset, so the tree starts empty.
                ERPGridFilterWindow.FunctionSwitchVisitor visitor = new FunctionSwitchVisitor(KnownFunctions, false);
                filterControl.FilterCriteria = current.Accept(visitor);
            }
        }

        /// <summary>
        /// Creates a new instance of this dialog.
        /// </summary>
        /// <param name="filter">The filter to edit.</param>
        /// <param name="columns">Available filter columns.</param>
        public ERPGridFilterWindow(CriteriaOperator filter, IEnumerable<IColumnInfo> columns, ConnectionAddon addon)
        {
            if (addon != null)
            {
                foreach (var item in addon.CustomFilterFunctions)
                {
                    KnownFunctions[item.Key] = item.Value;
                }
            }

            this.Filter = filter;

            this.InsertCommand = new DelegateCommand<object[]>(x =>
            {
                if (x == null || x.Length != 2)
                    return;

                var func = x[0] as KeyValuePair<string, IERPCustomFunction>?;
                var edit = x[1] as PopupBaseEdit;

                if (!func.HasValue || edit == null)
                    return;

                edit.EditValue = func.Value.Key + CustomFunctionHelper.FunctionSuffix;
                edit.ClosePopup();
            });

            this.ClearCommand = new DelegateCommand<GridFilterWindowEditorSettings>(x => 
            {
                if (x != null && x.CurrentEditor != null)
                {
                    x.CurrentEditor.EditValue = null;
                }
            });

            InitializeComponent();
            var list = new List<FilterColumn>();
            foreach (var column in columns)
            {
                // Columns from IColumnInfo carry no grid settings, so the caption, type and editor
                // are all derived here.
                FilterColumn filterColumn = new FilterColumn();
                filterColumn.FieldName = column.FieldName;
                filterColumn.ColumnCaption = column.DisplayName;
                filterColumn.ColumnType = ConvertStorageTypeToType(column.StorageType);
                // The editor comes from the column type, so a string column gets this default
                // editor and then has it replaced below.
                filterColumn.EditSettings = GridColumnTypeHelper.CreateEditSettings(filterColumn.ColumnType);

                if (filterColumn.ColumnType == typeof(string))
                {
                    GridFilterWindowEditorSettings editor = new GridFilterWindowEditorSettings();
                    editor.KnownFunctions = KnownFunctions;
                    editor.PopupContentTemplate = this.Resources["PopupContentTemplate"] as ControlTemplate;
                    editor.AllowDefaultButton = true;

                    ButtonInfo btn = new ButtonInfo()
                    {
                        GlyphKind = GlyphKind.Cancel,
                        Command = ClearCommand,
                        CommandParameter= editor
                    };
                    editor.SetBinding(ButtonEditSettings.AllowDefaultButtonProperty, new Binding()
                    {
                        Source= editor,
                        Path = new PropertyPath("IsPopupOpen"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });

                    editor.Buttons.Add(btn);

                    filterColumn.EditSettings = editor;
                }

                list.Add(filterColumn);
            }

            filterControl.FilterColumns = list;

            CriteriaOperator current = filter;
            if (current != null)
            {
                ERPGridFilterWindow.FunctionSwitchVisitor visitor = new FunctionSwitchVisitor(KnownFunctions, false);
                filterControl.FilterCriteria = current.Accept(visitor);
            }
        }

        /// <summary>
        /// Value types map to nullable types, so a filter value can also be empty. Double maps to
        /// decimal, and Unknown or any unlisted value falls back to string, which then gets the
        /// function popup editor.
        /// </summary>
        private static Type ConvertStorageTypeToType(ERPStorageType type)
        {
            switch (type)
            {
                case ERPStorageType.Boolean:
                    return typeof(System.Boolean?);
                case ERPStorageType.DateTime:
                    return typeof(System.DateTime?);
                case ERPStorageType.Double:
                    return typeof(System.Decimal?);
                case ERPStorageType.Integer:
                    return typeof(System.Int32?);
                case ERPStorageType.String:
                    return typeof(System.String);
                case ERPStorageType.Unknown:
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Gets the <see cref="FilterControl"/> used for this criterion editor.
        /// </summary>
        public FilterControl FilterControl { get; private set; }

        /// <summary>
        /// Gets the filter criteria created by this dialog box when the user has pressed the OK button.
        /// </summary>
        public CriteriaOperator Filter { get; private set; }

        /// <summary>
        /// The XAML is expected to bind to these. InsertCommand takes a two-item array and
        /// ClearCommand takes a column's editor settings.
        /// </summary>
        public DelegateCommand<object[]> InsertCommand { get; set; }
        public DelegateCommand<GridFilterWindowEditorSettings> ClearCommand { get; set; }

        #region Event Handlers
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the criteria from the control's node tree. An empty tree yields null, which
            // becomes a null Filter below.
            var current = FilterControlHelpers.ToCriteria(filterControl.RootNode);
            if (current != null)
            {
                // Turns suffixed strings back into custom function operators before the result is
                // stored.
                ClientCriteriaVisitorBase visitor = new FunctionReplaceVisitor(KnownFunctions);
                current = current.Accept(visitor);
                Filter = current;
            }
            else
            {
                Filter = null;
            }

            // Setting DialogResult closes the window and tells the caller to read Filter.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Filter keeps the value set in the constructor.
            this.DialogResult = false;
        }
        #endregion
    }
}
