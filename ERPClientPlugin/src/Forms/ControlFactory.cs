/*
 * Builds the WPF and DevExpress editor control for one settings value, picked by its SettingsType.
 * CreateControl dispatches to a private builder, and each builder reads the bindings array by
 * position, with a meaning that depends on the type. Index 0 is usually the edited value; later
 * slots carry limits, masks, lookup lists or context objects. Several builders set Converter,
 * TargetNullValue or Mode on the caller's Binding objects before attaching them, so those objects
 * are changed by the call. The stored model is used only by the extraction and expression
 * builders, to reach the parent's services and data info.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;


namespace MelnoTec.DMS.ClientPlugin.ERP.Forms
{
    /// <summary>
    /// Stateless apart from the model given at construction, so one factory can build any number of
    /// controls for the same model.
    /// </summary>
    internal class ControlFactory
    {
        /// <summary>
        /// Read only by ExtractionEdit, ExpressionEdit and TableRefExpressionEdit, which go through
        /// model.Parent for the helper service, element cache and data info; other builders work
        /// without it.
        /// </summary>
        private readonly ConfigModelBase model;

        public ControlFactory(ConfigModelBase model)
        {
            this.model = model;
        }

        /// <summary>
        /// The layout of bindings depends on type: most builders read bindings[0] without a length
        /// check, so the array must hold at least that slot. hasExpression is used only for String
        /// and Boolean, and toolTipBinding only for Boolean.
        /// </summary>
        public FrameworkElement CreateControl(SettingsType type, Binding[] bindings, bool isReadonly, bool hasExpression, Binding toolTipBinding)
        {

            #region Integer numbers
            switch (type)
            {
                case SettingsType.IntNumber:
                    // IntNumber allows negative input, and its lower limit can come from
                    // bindings[1].
                    return IntNumberEdit(bindings, true, isReadonly);
                case SettingsType.NonNegIntNumber:
                    // NonNegIntNumber fixes the lower limit at 0, and bindings[1] is ignored.
                    return IntNumberEdit(bindings, false, isReadonly);
                #endregion

                #region Decimal number
                case SettingsType.Decimal:
                    return DecimalNumberEdit(bindings, isReadonly);
                #endregion

                #region Date
                case SettingsType.Date:
                    // Date passes true so time-of-day is stripped from the value and limits;
                    // DateTime below keeps it and uses the date-time display format.
                    return DateTimeEdit(bindings, FormatTextHelper.GetDateDisplayFormat(), true, isReadonly);
                case SettingsType.DateTime:
                    return DateTimeEdit(bindings, FormatTextHelper.GetDateTimeDisplayFormat(), false, isReadonly);
                #endregion
                #region Time
                case SettingsType.Time:
                    return TimeEdit(bindings, isReadonly);
                #endregion

                #region Tablecolumnnames and Tables
                case SettingsType.TableColumnsRef:
                    return TableColumnSelector(bindings, isReadonly);
                case SettingsType.TableColumnsExRef:
                    // Both table-column reference kinds get the same selector control.
                    return TableColumnSelector(bindings, isReadonly);
                #endregion

                #region Additional actions
                case SettingsType.AdditionalActions:
                    return AdditionalActionConfEdit(bindings, isReadonly);
                #endregion

                #region View action
                case SettingsType.ViewAction:
                    return ViewActionEdit(bindings, isReadonly);
                #endregion

                #region Table column
                case SettingsType.TableColumn:
                    return ColumnEdit(bindings, isReadonly);
                #endregion

                #region String
                case SettingsType.String:
                    return StringEdit(bindings, isReadonly, hasExpression);
                #endregion

                #region Mask
                case SettingsType.Mask:
                    return MaskEdit(bindings, isReadonly);
                #endregion

                #region Decimal masks
                case SettingsType.DecimalMask:
                    return DecimalMaskEdit(bindings, isReadonly);
                #endregion

                #region Boolean
                case SettingsType.Boolean:
                    return BoolEdit(bindings, isReadonly, hasExpression, toolTipBinding);
                #endregion

                #region Enum
                case SettingsType.Enum:
                    return EnumEdit(bindings, isReadonly);
                #endregion

                case SettingsType.StringList:
                    return StringListEdit(bindings, isReadonly);
                case SettingsType.Expression:
                    return ExpressionEdit(bindings, isReadonly);

                #region Table ref
                case SettingsType.TableRefExpression:
                    return TableRefExpressionEdit(bindings, isReadonly);
                #endregion

                #region Element selector
                case SettingsType.Dialog:
                    return DialogSelector(bindings, isReadonly);
                case SettingsType.FilterDialog:
                    return FilterDialogValues(bindings, isReadonly);
                #endregion

                #region Extraction configuration
                case SettingsType.ExtractionConfig:
                    return ExtractionEdit(bindings, isReadonly);
                #endregion

                #region Tag Column
                case SettingsType.TagColumn:
                    return TagColumnEdit(bindings, isReadonly);
                #endregion

                #region Enum lists
                case SettingsType.EnumValue:
                    return EnumValueEdit(bindings, isReadonly);
                default:
                    // Unknown types still yield an element, an empty Label, so the caller never
                    // gets null.
                    return new Label();
                    #endregion
            }
        }

        /// <summary>
        /// Binding slots: 0 value, 1 minimum (used only when negativeFlag is true), 2 maximum, 3
        /// display mask. Each of slots 1 to 3 is optional and skipped when missing or null. The
        /// value is a decimal but IsFloatValue is false, so the spinner steps whole numbers.
        /// </summary>
        private SpinEdit IntNumberEdit(Binding[] bindings, bool negativeFlag, bool isReadonly)
        {
            var edit = new SpinEdit
            {
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                IsFloatValue = false,
                InvalidValueBehavior = DevExpress.Xpf.Editors.Validation.InvalidValueBehavior.AllowLeaveEditor,
                EditValueType = typeof(decimal),
                AllowNullInput = true,
                MaskShowPlaceHolders = false,
                MaskType = MaskType.Numeric,
                IsReadOnly = isReadonly
            };

            if (!isReadonly)
            {
                // The clear button nulls the value; its CanExecute turns it off while the value is
                // already null. It is added only to editable controls.
                edit.Buttons.Add(new ButtonInfo()
                {
                    GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel,
                    Command = new DelegateCommand(() => { edit.EditValue = null; }, () => edit.EditValue != null),
                });
            }

            edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);
            // With negativeFlag false the minimum is fixed at 0 and bindings[1] is never read,
            // even if supplied.
            if (!negativeFlag)
            {
                edit.MinValue = 0;
            }
            else if (bindings.Length > 1 && bindings[1] != null)
            {
                edit.SetBinding(SpinEdit.MinValueProperty, bindings[1]);
            }

            if (bindings.Length > 2 && bindings[2] != null)
            {
                edit.SetBinding(SpinEdit.MaxValueProperty, bindings[2]);
            }

            if (bindings.Length > 3 && bindings[3] != null)
            {
                // TargetNullValue must be set before SetBinding, because WPF does not allow a
                // binding to be changed once it is in use. When the bound mask is null, the editor
                // falls back to the decimal mask from FormatTextHelper.
                bindings[3].TargetNullValue = FormatTextHelper.GetDecimalMask();
                edit.SetBinding(TextEdit.MaskProperty, bindings[3]);
            }
            // With this set, the mask also formats the value shown outside editing, so the bound
            // mask controls display as well as input.
            edit.MaskUseAsDisplayFormat = true;

            return edit;
        }

        /// <summary>
        /// Same slot layout as IntNumberEdit (0 value, 1 minimum, 2 maximum, 3 mask), but the
        /// minimum always comes from bindings[1] and IsFloatValue allows fractions. The mask
        /// binding gets no TargetNullValue here.
        /// </summary>
        private SpinEdit DecimalNumberEdit(Binding[] bindings, bool isReadonly)
        {
            var edit = new SpinEdit
            {
                InvalidValueBehavior = DevExpress.Xpf.Editors.Validation.InvalidValueBehavior.AllowLeaveEditor,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                IsFloatValue = true,
                EditValueType = typeof(decimal),
                AllowNullInput = true,
                MaskType = MaskType.Numeric,
                IsReadOnly = isReadonly
            };

            if (!isReadonly)
            {

                edit.Buttons.Add(new ButtonInfo()
                {
                    GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel,
                    Command = new DelegateCommand(() => { edit.EditValue = null; }, () => edit.EditValue != null),
                });

            }

            edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);
            if (bindings.Length > 1 && bindings[1] != null)
            {
                edit.SetBinding(SpinEdit.MinValueProperty, bindings[1]);
            }

            if (bindings.Length > 2 && bindings[2] != null)
            {
                edit.SetBinding(SpinEdit.MaxValueProperty, bindings[2]);
            }

            if (bindings.Length > 3 && bindings[3] != null)
            {
                edit.SetBinding(TextEdit.MaskProperty, bindings[3]);
            }
            edit.MaskUseAsDisplayFormat = true;
            return edit;
        }

        /// <summary>
        /// Slots: 0 value, 1 minimum date, 2 maximum date, where 1 and 2 are optional. The mask
        /// doubles as the display format, and the built-in clear button is off in favour of the
        /// Cancel button added below.
        /// </summary>
        private DateEdit DateTimeEdit(Binding[] bindings, string mask, bool removeTimePart, bool isReadonly)
        {
            var edit = new DateEdit
            {
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                AllowNullInput = true,
                EditValueType = typeof(DateTime),
                InvalidValueBehavior = DevExpress.Xpf.Editors.Validation.InvalidValueBehavior.AllowLeaveEditor,
                Mask = mask,
                MaskUseAsDisplayFormat = true,
                ShowWeekNumbers = true,
                IsReadOnly = isReadonly,
                AllowDefaultButton = !isReadonly,
                ShowClearButton = false,
            };

            // Cancels the calendar popup in read-only mode, along with hiding the default dropdown
            // button through AllowDefaultButton.
            edit.PopupOpening += (s, ev) => { ev.Cancel = isReadonly; };

            if (!isReadonly)
            {
                edit.Buttons.Add(new ButtonInfo()
                {
                    GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel,
                    Command = new DelegateCommand(() => { edit.EditValue = null; }, () => edit.EditValue != null),
                });
            }

            // One RemoveTimeConverter instance is shared by the value, minimum and maximum
            // bindings, so all three compare on the same date-only basis. It is null, and never
            // assigned, when the time part is kept.
            var timeConverter = removeTimePart ? new RemoveTimeConverter() : null;

            if (removeTimePart)
            {
                // The converter is assigned before SetBinding, because a binding cannot be changed
                // once it is in use.
                bindings[0].Converter = timeConverter;
            }

            edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);
            if (bindings.Length > 1 && bindings[1] != null)
            {
                if (removeTimePart)
                {
                    bindings[1].Converter = timeConverter;
                }
                edit.SetBinding(DateEdit.MinValueProperty, bindings[1]);
            }

            if (bindings.Length > 2 && bindings[2] != null)
            {
                if (removeTimePart)
                {
                    bindings[2].Converter = timeConverter;
                }
                edit.SetBinding(DateEdit.MaxValueProperty, bindings[2]);
            }

            return edit;
        }

        /// <summary>
        /// Only bindings[0] is read: there are no time limits. AllowDefaultButton is always false,
        /// so no dropdown button appears even when editable.
        /// </summary>
        private DateEdit TimeEdit(Binding[] bindings, bool isReadonly)
        {
            var edit = new DateEdit
            {
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                AllowNullInput = true,
                EditValueType = typeof(DateTime),
                InvalidValueBehavior = DevExpress.Xpf.Editors.Validation.InvalidValueBehavior.AllowLeaveEditor,
                Mask = FormatTextHelper.GetTimeDisplayFormat(),
                MaskUseAsDisplayFormat = true,
                IsReadOnly = isReadonly,
                AllowDefaultButton = false,
                ShowClearButton = false,
            };


            if (!isReadonly)
            {
                edit.Buttons.Add(new ButtonInfo()
                {
                    GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel,
                    Command = new DelegateCommand(() => { edit.EditValue = null; }, () => edit.EditValue != null),
                });
            }

            var removeDateConverter = new RemoveDateConverter();
            // RemoveDateConverter is attached to the caller's value binding before it is used.
            bindings[0].Converter = removeDateConverter;
            edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);

            return edit;
        }

        /// <summary>
        /// With hasExpression a BoolSelection editor is used, otherwise a plain CheckEdit. Both get
        /// EditValueType string and accept null. Slot 1, when present and the editor is editable,
        /// drives IsEnabled in inverted form.
        /// </summary>
        private BaseEdit BoolEdit(Binding[] bindings, bool isReadonly, bool hasExpression, Binding toolTipBinding)
        {
            BaseEdit edit;

            if (hasExpression)
            {
                edit = new BoolSelection();
                edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);
            }
            else
            {
                edit = new CheckEdit();
                edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);
            }

            edit.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            edit.EditValueType = typeof(string);
            edit.AllowNullInput = true;

            // Read-only wins: when isReadonly is true, bindings[1] is not attached at all.
            if (isReadonly)
            {
                edit.IsReadOnly = true;
            }
            else if (bindings.Length > 1)
            {
                // Inverted so that a true source value disables the editor and false enables it.
                // The converter is set before SetBinding.
                bindings[1].Converter = new DevExpress.Xpf.Grid.InverseBooleanConverter();
                edit.SetBinding(UIElement.IsEnabledProperty, bindings[1]);
            }
            else
            {
                edit.IsReadOnly = false;
            }

            if (toolTipBinding != null)
            {
                // A disabled control shows no tooltip by default; this keeps the tooltip visible
                // when bindings[1] has disabled the editor.
                ToolTipService.SetShowOnDisabled(edit, true);
                edit.SetBinding(FrameworkElement.ToolTipProperty, toolTipBinding);
            }

            return edit;

        }

        /// <summary>
        /// A non-typeable combo box: slot 0 is the selected value and slot 1 the item list, and
        /// both are required. It has no clear button, unlike EnumEdit.
        /// </summary>
        private BaseEdit EnumValueEdit(Binding[] bindings, bool isReadonly)
        {
            bool isReadonlyInternal = isReadonly;
            var edit = new ComboBoxEdit() { AllowNullInput = true, ApplyItemTemplateToSelectedItem = true, Padding = new System.Windows.Thickness(5, 0, 5, 0), IsTextEditable = false, IsReadOnly = isReadonlyInternal, AllowDefaultButton = !isReadonly };
            // The captured flag cancels the popup in read-only mode, so no other item can be
            // picked.
            edit.PopupOpening += (s, ev) => { ev.Cancel = isReadonlyInternal; };
            edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);
            // Mode is forced to OneWay before use, so the combo box never writes back to the
            // source of the item list.
            bindings[1].Mode = BindingMode.OneWay;
            edit.SetBinding(LookUpEditBase.ItemsSourceProperty, bindings[1]);

            return edit;
        }

        /// <summary>
        /// Only slot 0 is bound, to the control's Model property; isReadonly is not applied to this
        /// control.
        /// </summary>
        private MgmtEditDialogColumnViewControl TableColumnSelector(Binding[] bindings, bool isReadonly)
        {
            var edit = new MgmtEditDialogColumnViewControl();
            edit.SetBinding(MgmtEditDialogColumnViewControl.ModelProperty, bindings[0]);
            return edit;
        }

        /// <summary>
        /// Slot 0 becomes the DataContext of the actions editor; isReadonly is not applied.
        /// </summary>
        private EditViewActionsControl AdditionalActionConfEdit(Binding[] bindings, bool isReadonly)
        {
            var edit = new EditViewActionsControl();
            edit.SetBinding(FrameworkElement.DataContextProperty, bindings[0]);
            return edit;
        }

        /// <summary>
        /// Slot 0 becomes the DataContext of the single-action editor; isReadonly is not applied.
        /// </summary>
        private EditViewActionControl ViewActionEdit(Binding[] bindings, bool isReadonly)
        {
            var edit = new EditViewActionControl();
            edit.SetBinding(FrameworkElement.DataContextProperty, bindings[0]);
            return edit;
        }

        /// <summary>
        /// Text editor whose help content is the mask help resource; only slot 0 is bound.
        /// </summary>
        private HelpTextEdit MaskEdit(Binding[] bindings, bool isReadonly)
        {
            var helpEdit = new HelpTextEdit
            {
                HtmlHelp = Properties.Resources.mask_help,
                IsReadOnly = isReadonly
            };

            helpEdit.SetBinding(HelpTextEdit.EditValueProperty, bindings[0]);
            return helpEdit;
        }

        /// <summary>
        /// Same as MaskEdit, but shows the decimal help resource.
        /// </summary>
        private HelpTextEdit DecimalMaskEdit(Binding[] bindings, bool isReadonly)
        {
            var helpEdit = new HelpTextEdit
            {
                HtmlHelp = Properties.Resources.decimal_help,
                IsReadOnly = isReadonly
            };

            helpEdit.SetBinding(HelpTextEdit.EditValueProperty, bindings[0]);
            return helpEdit;
        }

        /// <summary>
        /// Slots: 0 value, 1 optional maximum length. With hasExpression a ButtonEdit with its
        /// default button removed is used instead of a plain TextEdit.
        /// </summary>
        private TextEdit StringEdit(Binding[] bindings, bool isReadonly, bool hasExpression)
        {
            TextEdit edit;
            if (hasExpression)
            {
                edit = new ButtonEdit() { AllowDefaultButton = false };
            }
            else
            {
                edit = new TextEdit();
            }

            edit.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            edit.EditValueType = typeof(string);
            edit.AllowNullInput = true;
            edit.MaskType = MaskType.None;
            edit.MaskUseAsDisplayFormat = true;
            edit.IsReadOnly = isReadonly;
            edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);
            if (bindings.Length > 1 && bindings[1] != null)
            {
                // Set before SetBinding, because a binding in use cannot be changed. If the source
                // length is null, the editor limit becomes 65536, so a missing limit still allows
                // long text.
                bindings[1].TargetNullValue = 65536;
                edit.SetBinding(TextEditBase.MaxLengthProperty, bindings[1]);
            }
            return edit;
        }

        /// <summary>
        /// The extraction configuration string is held in the button's Tag through bindings[0]. A
        /// click opens a JSON editor on that string. Only a true dialog result copies the edited
        /// text back into Tag, the property the binding is attached to; a cancelled dialog leaves
        /// Tag as it was.
        /// </summary>
        private FrameworkElement ExtractionEdit(Binding[] bindings, bool isReadonly)
        {
            bool readOnly = isReadonly;

            var button = new DevExpress.Xpf.Core.SimpleButton { Content = "Extraktionskonfiguration", Width = 150 };
            button.SetBinding(FrameworkElement.TagProperty, bindings[0]);
            button.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            button.IsEnabled = !readOnly;
            button.Command = new DelegateCommand(() =>
            {
                // Reads Tag when clicked rather than when built, so the dialog starts from the
                // current bound value; a non-string Tag gives null.
                string config = button.Tag as string;
                var window = new Dialogs.JsonEditorWindow();
                window.IsEnabled = !readOnly;
                window.Value = config;
                window.Title = "Extraktionskonfiguration:";
                // The owner and the modal hosting both come from the parent's helper service, so
                // model.Parent must be set before the button is clicked.
                window.Owner = model.Parent.HelperService.CurrentWindow;
                if (model.Parent.HelperService.HostDialog(window) == true)
                {
                    button.Tag = window.Value;
                }
            });
            return button;
        }

        /// <summary>
        /// Slots: 0 column name, 1 table, 2 child selector. Each is optional and skipped when
        /// missing or null, and isReadonly is not applied.
        /// </summary>
        private Dialogs.SelectTableColumnControl ColumnEdit(Binding[] bindings, bool isReadonly)
        {
            var columnSelector = new Dialogs.SelectTableColumnControl();
            if (bindings.Length > 0 && bindings[0] != null)
            {
                columnSelector.SetBinding(Dialogs.SelectTableColumnControl.ColumnNameProperty, bindings[0]);
            }
            if (bindings.Length > 1 && bindings[1] != null)
            {
                columnSelector.SetBinding(Dialogs.SelectTableColumnControl.TableProperty, bindings[1]);
            }
            if (bindings.Length > 2 && bindings[2] != null)
            {
                columnSelector.SetBinding(Dialogs.SelectTableColumnControl.ChildSelectorProperty, bindings[2]);
            }
            return columnSelector;
        }

        /// <summary>
        /// Slots: 0 selection-enabled flag, 1 model, both optional. Read-only is set directly on
        /// the control.
        /// </summary>
        private Dialogs.SelectTagColumnControl TagColumnEdit(Binding[] bindings, bool isReadonly)
        {
            var columnSelector = new Dialogs.SelectTagColumnControl();
            columnSelector.IsReadOnly = isReadonly;
            if (bindings.Length > 0 && bindings[0] != null)
            {
                columnSelector.SetBinding(Dialogs.SelectTagColumnControl.SelectionEnabledProperty, bindings[0]);
            }
            if (bindings.Length > 1 && bindings[1] != null)
            {
                columnSelector.SetBinding(Dialogs.SelectTagColumnControl.ModelProperty, bindings[1]);
            }
            return columnSelector;
        }

        /// <summary>
        /// Six optional slots, each skipped when missing or null: 0 dialog, 1 application id, 2
        /// element cache, 3 is-dialog flag, 4 table, 5 dialog list.
        /// </summary>
        private Dialogs.SelectDialogControl DialogSelector(Binding[] bindings, bool isReadonly)
        {
            var dlgSelector = new Dialogs.SelectDialogControl();
            dlgSelector.IsReadOnly = isReadonly;
            if (bindings.Length > 0 && bindings[0] != null)
            {
                dlgSelector.SetBinding(Dialogs.SelectDialogControl.DialogProperty, bindings[0]);
            }
            if (bindings.Length > 1 && bindings[1] != null)
            {
                dlgSelector.SetBinding(Dialogs.SelectDialogControl.ApplicationIdProperty, bindings[1]);
            }
            if (bindings.Length > 2 && bindings[2] != null)
            {
                dlgSelector.SetBinding(Dialogs.SelectDialogControl.ElementCacheProperty, bindings[2]);
            }
            if (bindings.Length > 3 && bindings[3] != null)
            {
                dlgSelector.SetBinding(Dialogs.SelectDialogControl.IsDialogProperty, bindings[3]);
            }
            if (bindings.Length > 4 && bindings[4] != null)
            {
                dlgSelector.SetBinding(Dialogs.SelectDialogControl.TableProperty, bindings[4]);
            }
            if (bindings.Length > 5 && bindings[5] != null)
            {
                dlgSelector.SetBinding(Dialogs.SelectDialogControl.DialogsProperty, bindings[5]);
            }
            return dlgSelector;
        }

        /// <summary>
        /// Slot 0 becomes the FilterPanel's DataContext; isReadonly is not applied.
        /// </summary>
        private FrameworkElement FilterDialogValues(Binding[] bindings, bool isReadonly)
        {
            var filterView = new FilterPanel();
            filterView.SetBinding(FrameworkElement.DataContextProperty, bindings[0]);
            return filterView;
        }

        /// <summary>
        /// Items must expose a member named "text", which serves as both display and value, so the
        /// stored value is the item's text. Slot 0 is the value and slot 1 the item list, both
        /// required. A Cancel button clears the selection when the control is editable.
        /// </summary>
        private ComboBoxEdit EnumEdit(Binding[] bindings, bool isReadonly)
        {
            bool isReadonlyInternal = isReadonly;
            var edit = new ComboBoxEdit { DisplayMember = "text", ValueMember = "text", AllowNullInput = true, ApplyItemTemplateToSelectedItem = true, Padding = new System.Windows.Thickness(5, 0, 5, 0), IsTextEditable = false, IsReadOnly = isReadonlyInternal, AllowDefaultButton = !isReadonly };
            edit.PopupOpening += (s, ev) => { ev.Cancel = isReadonlyInternal; };
            if (!isReadonly)
            {
                edit.Buttons.Add(new ButtonInfo()
                {
                    GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel,
                    Command = new DelegateCommand(() => { edit.EditValue = null; }, () => edit.EditValue != null),
                });
            }

            edit.SetBinding(BaseEdit.EditValueProperty, bindings[0]);
            // Unlike EnumValueEdit, the items binding keeps whatever mode the caller gave it.
            edit.SetBinding(LookUpEditBase.ItemsSourceProperty, bindings[1]);

            return edit;
        }

        /// <summary>
        /// Slot 0 supplies the list of strings shown and edited.
        /// </summary>
        private Dialogs.StringListBox StringListEdit(Binding[] bindings, bool isReadonly)
        {
            var edit = new Dialogs.StringListBox
            {
                IsReadOnly = isReadonly
            };
            edit.SetBinding(Dialogs.StringListBox.ItemsSourceProperty, bindings[0]);
            return edit;
        }

        /// <summary>
        /// Slot 0 is the expression and slot 1 its return type, passed through NullableConverter
        /// before it is attached. The data info comes from model.Parent rather than from the
        /// bindings, and the user can pick the return type.
        /// </summary>
        private FrameworkElement ExpressionEdit(Binding[] bindings, bool isReadonly)
        {

            var control = new Dialogs.ExpressionValueEditor
            {
                ValueEditor = null,
                ShowTypeSelection = true,
                CustomFunctions = model.Parent.ElementCache.Addon.CustomFunctions
            };

            var dataInfo = new Binding();
            // nameof ties the path to the interface member, so renaming that property updates this
            // binding.
            dataInfo.Path = new PropertyPath(nameof(IConfigModelParent.DataInfo));
            dataInfo.Source = model.Parent;

            control.SetBinding(Dialogs.ExpressionValueEditor.DataInfoProperty, dataInfo);

            control.SetBinding(Dialogs.ExpressionValueEditor.ExpressionProperty, bindings[0]);
            control.IsReadOnly = isReadonly;
            bindings[1].Converter = new NullableConverter();
            control.SetBinding(Dialogs.ExpressionValueEditor.ExpressionReturnTypeProperty, bindings[1]);


            return control;

        }

        /// <summary>
        /// Editor for a table-reference condition: slot 0 is the expression and its return type is
        /// fixed to Boolean. Data info comes from the model's ReferenceDataInfo instead of the
        /// parent's DataInfo.
        /// </summary>
        private FrameworkElement TableRefExpressionEdit(Binding[] bindings, bool isReadonly)
        {

            var control = new Dialogs.ExpressionValueEditor
            {
                CustomFunctions = model.Parent.ElementCache.Addon.CustomFunctions,
                IsReadOnly = isReadonly
            };
            var dataInfo = new Binding();
            // A plain string path is not checked at compile time; if the model lacks this
            // property, WPF reports a binding error in its trace output and does not throw.
            dataInfo.Path = new PropertyPath("ReferenceDataInfo");
            dataInfo.Source = model;
            control.SetBinding(Dialogs.ExpressionValueEditor.DataInfoProperty, dataInfo);
            control.ValueEditor = null;
            control.SetBinding(Dialogs.ExpressionValueEditor.ExpressionProperty, bindings[0]);
            // Fixed, not bound, so a table-reference expression is always edited as a boolean
            // condition.
            control.ExpressionReturnType = ERPExpressionDataType.Boolean;
            return control;

        }
    }
}
