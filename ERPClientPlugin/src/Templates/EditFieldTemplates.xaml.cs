/*
 * Event handlers behind a DevExpress WPF resource dictionary of edit-field templates. They keep
 * popups closed on read-only editors, and they build a lookup editor's display text from the
 * referenced row's unmodified view columns. They also filter pasted text and dates, check time
 * values against bounds, size and spell-check text fields, and reset scrolling. Most handlers read
 * settings from the editor's Tag, a dictionary keyed by RMDATypedDescs constants, or from the
 * model behind the DataContext. dateEdit_Loaded has to run before the custom date paste works, and
 * lue_Loaded attaches the lookup ItemsSource binding only once.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Helpers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.EditStrategy;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Internal;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Editors.Services;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.ReportDesigner;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.Templates {
	public partial class EditFieldTemplates : ResourceDictionary {

        public EditFieldTemplates() {
            // Loads the XAML part of the dictionary, which attaches the handlers below to the
            // template controls.
            InitializeComponent();
        }

        private void ComboBoxEdit_PopupOpening(object sender, OpenPopupEventArgs e) {
            // Cancelling the popup on a read-only combo box keeps the dropdown from offering a way
            // to change its value.
            e.Cancel = ((ComboBoxEdit)sender).IsReadOnly;
        }

        private void dateEdit_PopupOpening(object sender, OpenPopupEventArgs e) {
            e.Cancel = ((DateEdit)sender).IsReadOnly;
        }

        private void LookUpEdit_PopupOpening(object sender, OpenPopupEventArgs e) {
            // Lookups use a hidden default button, not IsReadOnly, as the signal that the dropdown
            // must stay closed.
            e.Cancel = ((LookUpEdit)sender).AllowDefaultButton == false;
        }

        /// <summary>
        /// ExpandoObject rows are read through their dictionary and give null for a missing key.
        /// Other types go through reflection and give null when the property is missing.
        /// </summary>
        private object GetValue(Type t, string field, object entity) {
            if (t == typeof(ExpandoObject)) {
                var dic = entity as IDictionary<string, object>;
                if (dic.ContainsKey(field))
                    return dic[field];
                
                return null;
            }

            return t.GetProperty(field)?.GetValue(entity);
        }

        private void LookUpEdit_CustomDisplayText(object sender, CustomDisplayTextEventArgs e) {
            // A LookUpEditableItem wraps the real key, so it is unwrapped first. The plain
            // ToString text then stands as the fallback display.
            var editValue = e.EditValue is LookUpEditableItem ? ((LookUpEditableItem)e.EditValue).EditValue : e.EditValue;
            e.DisplayText = editValue?.ToString();

            if (sender is LookUpEdit luEdit) {
                var referenceProperty = luEdit.DataContext.GetObject<EntityReferencePropertyModel>();
                // Returning here skips e.Handled, so without a reference model the editor keeps
                // its own default display text.
                if (referenceProperty == null)
                    return;

                // The key is resolved to the row object in the lookup's items. A null result means
                // the key is not in the loaded source.
                var item = luEdit.GetItemByKeyValue(editValue);
                List<string> entries = new List<string>();

                if (item != null) {
                    var itemT = item.GetType();
                    var deleted = GetValue(itemT, DBQueryGenerator.Columns.SOFTDELETED, item);
                    // Only a boxed true counts as deleted. A null value, a missing column or a
                    // false value goes on to the column text.
                    if (true.Equals(deleted)) {
                        e.DisplayText = Common.tr._("(Gelöschter Datensatz)");
                    }
                    else {
                        // Only view columns in Unmodified state add a part, in view order. Each
                        // column adds exactly one entry, even an empty one, so the separators stay
                        // aligned.
                        foreach (var col in referenceProperty.Field.ViewInfo.ViewColumns.Where(x => x.State == ColumnState.Unmodified)) {
                            var value = GetValue(itemT, col.FieldName, item);

                            switch (col.StorageType) {
                                case ERPStorageType.Guid:
                                case ERPStorageType.String:
                                    // Document and entry references show the link title from
                                    // DMSHelper.GetLinkParts. If there is none, the raw value is
                                    // shown, and if that is null too, an empty string.
                                    if (col.DataType == ERPDataType.DocumentOid || col.DataType == ERPDataType.VirtualDocumentProperty || col.DataType == ERPDataType.EntryOid) {
                                        string linkTitle, linkTarget;
                                        DMSHelper.GetLinkParts(referenceProperty.Parent.Addon.Connection, value?.ToString(), out linkTitle, out linkTarget);
                                        entries.Add(linkTitle ?? value?.ToString() ?? string.Empty);
                                    }
                                    else if (col.DataType == ERPDataType.CodeText) {
                                        string txt = value as string;
                                        // Rich text with no plain content shows a placeholder, so
                                        // the column does not look blank.
                                        if (string.IsNullOrEmpty(txt))
                                            entries.Add(Common.tr._("<Rich Text>"));
                                        else
                                            entries.Add(txt);
                                    }
                                    else
                                        entries.Add(value?.ToString() ?? string.Empty);

                                    break;

                                case ERPStorageType.Int:
                                    // Only a boxed int passes this cast. Any other numeric type
                                    // gives null and an empty entry.
                                    int? orderNumber = value as int?;

                                    if (!orderNumber.HasValue)
                                        entries.Add(string.Empty);
                                    else
                                        entries.Add(ApplyDecimalMask(orderNumber.Value, col.Configuration.GetStringValue(TemplateDictionary.MASK, null)));
                                    break;

                                case ERPStorageType.DateTime:
                                    DateTime? dateTimeVal = value as DateTime?;
                                    // The date 2000-01-01 marks a time-only value, so only the
                                    // short time is shown. A midnight time shows only the short
                                    // date, and any other value uses the general short
                                    // date-and-time pattern of the current culture.
                                    if (!dateTimeVal.HasValue)
                                        entries.Add(string.Empty);
                                    else if (dateTimeVal.Value.Date == new DateTime(2000, 1, 1))
                                        entries.Add(dateTimeVal.Value.ToString("t"));
                                    else if (dateTimeVal.Value.TimeOfDay == new TimeSpan())
                                        entries.Add(dateTimeVal.Value.ToString("d"));
                                    else
                                        entries.Add(dateTimeVal.Value.ToString("g"));
                                    break;

                                case ERPStorageType.Decimal:
                                    // Decimals follow the same optional mask path as ints, through
                                    // ApplyDecimalMask.
                                    decimal? d = value as decimal?;
                                    if (!d.HasValue)
                                        entries.Add(string.Empty);
                                    else
                                        entries.Add(ApplyDecimalMask(d.Value, col.Configuration.GetStringValue(TemplateDictionary.MASK, null)));
                                    break;
                                case ERPStorageType.Bool:
                                    // A nullable bool shows an empty entry for null and otherwise
                                    // a translated yes or no.
                                    bool? boolValue = value as bool?;
                                    if (!boolValue.HasValue)
                                        entries.Add(string.Empty);
                                    else
                                        entries.Add(boolValue.Value ? Common.tr._("Ja") :  Common.tr._("Nein"));
                                    break;
                            }
                        }
                        // Joining with " - " and turning every line break into two spaces keeps
                        // the text on one line. For example, entries "A" and "B\nC" give "A - B
                        // C".
                        e.DisplayText = string.Join(" - ", entries).Replace("\r\n", "  ").Replace("\n", "  ").Replace("\r", "  ");
                    }
                }
                else if (editValue != null) {
                    e.DisplayText = Common.tr._("<Undefiniert>");
                }
                else {
                    e.DisplayText = string.Empty;
                }
            }

            // Setting Handled makes DevExpress use the DisplayText set above instead of its own.
            e.Handled = true;
        }

        /// <summary>
        /// With no mask, plain ToString is used. Otherwise DevExpress's NumericMaskManager formats
        /// the value with de-DE culture whatever the UI culture is, and is given the int or decimal
        /// as its starting value.
        /// </summary>
        private string ApplyDecimalMask(object value, string mask) {
            if (string.IsNullOrEmpty(mask))
                return value.ToString();

            var manager = new DevExpress.Data.Mask.NumericMaskManager(mask, System.Globalization.CultureInfo.GetCultureInfo("de-DE"), false);
            manager.SetInitialEditValue(value);
            return manager.DisplayText;
        }

        private void BaseEdit_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Enter moves focus to the next control instead of reaching the editor, which gives
            // form-like navigation.
            if (e.Key == Key.Enter) {
                e.Handled = true;
                GlobalCommands.MoveFocusCommand.Execute(null);
            }
        }

        private void dateEdit_PreviewExecuted(object sender, ExecutedRoutedEventArgs e) {
            RoutedUICommand cmd = e.Command as RoutedUICommand;
            // Only the Paste command is taken over. Other commands go on to the editor unchanged.
            if (sender is DateEdit de && cmd.Name == "Paste") {

                string clipboardText = string.Empty;

                // GetText confuses some applications (because clipboard is used by all) or it is even locked by them ..
                try {
                    // The clipboard can be locked by another process, so any failure leaves the
                    // text empty and the paste does nothing.
                    clipboardText = Clipboard.GetText();
                }
                catch { } // windows encapsulates a Win32Exception into a ComponentModel.Win32Exception which is thrown as a COMException

                // Line breaks are removed and the text trimmed before parsing with the current
                // culture. Text that does not parse leaves EditValue as it was.
                if (DateTime.TryParse(clipboardText.Replace("\r\n", string.Empty).Trim(), out DateTime date))
                    de.EditValue = date;

                // Handled is set even when parsing fails, so the editor's own paste never inserts
                // raw text.
                e.Handled = true;
            }
        }

        /// <summary>
        /// The work is queued on the dispatcher so it runs after the current focus change is done.
        /// The handler fires on both gaining and losing focus.
        /// </summary>
        private void TextEdit_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (sender is TextEdit textEdit) {
                textEdit.Dispatcher.BeginInvoke(new System.Action(() => {
                    // Only masked editors are affected. An empty value puts the caret at the start
                    // of the mask, and a filled one is fully selected so typing replaces it.
                    if (!string.IsNullOrEmpty(textEdit.Mask)) {
                        if (string.IsNullOrEmpty(textEdit.EditValue as string))
                            textEdit.CaretIndex = 0;
                        else
                            textEdit.SelectAll();
                    }
                }));
            }
        }

        /// <summary>
        /// Helper.RemoveDate is applied to the value and to both bounds, so all of them are
        /// compared after the same step. If Tag is not a dictionary, every value passes.
        /// </summary>
        private void dateEdit_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e) {
            if (sender is DateEdit dateEdit && e.Value is DateTime) {
                DateTime value = (DateTime)e.Value;

                value = Helper.RemoveDate(value);

                if (dateEdit.Tag is IDictionary<string, object> tag) {
                    // The default window runs from 2000-01-01 through 2000-01-02, both ends
                    // included.
                    var min = new DateTime(2000, 1, 1);
                    var max = new DateTime(2000, 1, 2);

                    if (tag.TryGetValue(RMDATypedDescs.DATE_MAX, out object maxTag) && maxTag is DateTime) {
                        max = Helper.RemoveDate((DateTime)maxTag);
                        // A configured maximum equal to the default minimum is pushed one day
                        // later. A maximum that comes out as 2000-01-01 00:00, for example,
                        // becomes 2000-01-02 00:00, so the range does not shrink to one instant.
                        if (max == min)
                            max = max.AddDays(1);
                    }
                    if (tag.TryGetValue(RMDATypedDescs.DATE_MIN, out object minTag) && (minTag is DateTime)) {
                        min = Helper.RemoveDate((DateTime)minTag);
                    }

                    // The check is inclusive at both ends. A value outside the range is marked as
                    // a critical error with a translated message.
                    if (value < min || value > max) {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = Common.tr._("Datum außerhalb des Wertebereiches.");
                    }
                }
            }
        }

        private void TextEdit_Loaded(object sender, RoutedEventArgs e) {
            if (sender is DependencyObject) {
                // The pasting handler removes line breaks before the text reaches the single-line
                // editor.
                DataObject.AddPastingHandler(sender as DependencyObject, TextBoxPaste);
            }

            // enable spell check for multiline text
            if (sender is FrameworkElement) {
                var tag = (sender as FrameworkElement).Tag as IDictionary<string, object>;
                if (tag != null && tag.ContainsKey(RMDATypedDescs.MULTILINE)) {
                    // A MULTILINE entry that is not a bool counts as false.
                    var multiline = (tag[RMDATypedDescs.MULTILINE] as bool?).GetValueOrDefault();
                    if (multiline) {
                        // Spell checking belongs to the inner WPF TextBox in the DevExpress
                        // template, so that TextBox is looked up first. If none is found, nothing
                        // happens.
                        var tb = DevExpress.Xpf.Core.Native.LayoutHelper.FindElement(sender as FrameworkElement, (p => p is TextBox)) as TextBox;
                        if (tb == null)
                            return;
                        tb.SetValue(System.Windows.Controls.SpellCheck.IsEnabledProperty, true);
                    }
                }
            }
        }

        private void TextBoxPaste(object sender, DataObjectPastingEventArgs e) {
            // Data with no string form gives null, and then the paste is left as it is.
            var text = (string)e.DataObject.GetData(typeof(string));
            if (!string.IsNullOrEmpty(text) && (text.Contains('\n') || text.Contains('\r'))) {
                DataObject dataObject = new DataObject();
                // CRLF and a lone CR each become two spaces, while a lone LF is dropped. "a\r\nb"
                // gives "a  b", but "a\nb" gives "ab".
                dataObject.SetData(DataFormats.Text, text.Replace("\r\n", "  ").Replace("\r", "  ").Replace("\n", string.Empty));
                e.DataObject = dataObject;
            }
        }

        private void TextField_Loaded(object sender, RoutedEventArgs e) {
            var fe = sender as FrameworkElement;
            if (fe == null)
                return;

            // The nearest ContentControl ancestor decides whether an outer container already sets
            // the height.
            var parentRichTextField = FindParent<ContentControl>(fe);

            // The 40 to 200 limits apply only when neither the field nor that ancestor has an
            // explicit height. This lets the field grow with its content within those limits.
            if (double.IsNaN(fe.Height)) {
                if (parentRichTextField == null || double.IsNaN(parentRichTextField.Height)) {
                    fe.MinHeight = 40;
                    fe.MaxHeight = 200;
                }
            }

            // enable spell check for multiline text
            if (sender is FrameworkElement) {
                var tag = (sender as FrameworkElement).Tag as IDictionary<string, object>;
                if (tag != null && tag.ContainsKey(RMDATypedDescs.MULTILINE)) {
                    var multiline = (tag[RMDATypedDescs.MULTILINE] as bool?).GetValueOrDefault();
                    if (multiline) {
                        var tb = DevExpress.Xpf.Core.Native.LayoutHelper.FindElement(sender as FrameworkElement, p => p is TextBox) as TextBox;
                        if (tb == null)
                            return;

                        // Turning on spell check here is wrapped and logged, so a failure does not
                        // interrupt loading the template.
                        try {
                            tb.SetValue(System.Windows.Controls.SpellCheck.IsEnabledProperty, true);
                        }
                        catch (Exception ex) {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                }
            }
            
        }
        
        /// <summary>
        /// Repeats the height limits of TextField_Loaded for events fired after loading, without
        /// touching spell check.
        /// </summary>
        private void TextField_ResetSize(object sender, RoutedEventArgs e) {
            var fe = sender as FrameworkElement;
            if (fe == null)
                return;

            var parentRichTextField = FindParent<ContentControl>(fe);

            if (double.IsNaN(fe.Height)) {
                if (parentRichTextField == null || double.IsNaN(parentRichTextField.Height)) {
                    fe.MinHeight = 40;
                    fe.MaxHeight = 200;
                }
            }
        }

        private void TextEdit_SizeChanged(object sender, SizeChangedEventArgs e) {
            BaseEdit baseEdit = sender as BaseEdit;
            // A MinHeight of zero marks an editor without managed sizing, and such editors are
            // skipped.
            if (baseEdit != null && baseEdit.IsLoaded && e.HeightChanged && baseEdit.MinHeight != 0) {
                if (baseEdit.MinHeight != e.NewSize.Height) {
                    // MinHeight only ever grows. With MinHeight 40, a new height of 60 sets it to
                    // 60, while a new height of 30 leaves it at 40, so the field does not shrink
                    // back while in use.
                    baseEdit.MinHeight = Math.Max(e.NewSize.Height, baseEdit.MinHeight);
                }
            }
        }

        private void TextEdit_EditValueChanged(object sender, EditValueChangedEventArgs e) {
            BaseEdit baseEdit = sender as BaseEdit;
            // After each edit, the current rendered height becomes the new minimum, so the field
            // keeps its size as content changes.
            if (baseEdit != null && baseEdit.IsLoaded && baseEdit.MinHeight != 0 && baseEdit.MinHeight < baseEdit.ActualHeight) {
                baseEdit.MinHeight = baseEdit.ActualHeight;
            }
        }

        private void TextEdit_PreviewKeyDown(object sender, KeyEventArgs e) {
            var tb = sender as TextEdit;
            if (tb != null) {
                // Left Ctrl+T inserts a tab character at the caret or over the selection. All
                // other keys are passed on.
                bool handled = true;
                //make keys work in notepad mode
                if (e.Key == Key.T && Keyboard.IsKeyDown(Key.LeftCtrl))
                    InsertOrReplaceSelectedText(tb, "	", false);
                else
                    handled = false;
                e.Handled = handled;
            }
        }

        private void InsertOrReplaceSelectedText(TextEdit edit, string replacement, bool keepSelection) {
            // keepSelection matters only when text was selected. Otherwise the caret is placed
            // just after the inserted text.
            bool keepReplacementSelected = edit.SelectionLength > 0 && keepSelection;
            edit.SelectedText = replacement ?? string.Empty; //inserts by replacing selected text or inserting text on caret
            if (!keepReplacementSelected) { //keepSelection is meaningful only if selectionLength!=0
                edit.SelectionLength = 0;
                edit.CaretIndex += replacement.Length;
            }
        }
        /// <summary>
        /// Looks for the first ScrollViewer below the element and scrolls it to the top, either now
        /// or at its next visibility change.
        /// </summary>
        private static void ScrollToHome(FrameworkElement fe) {

            // With ContentPresenter and InfoPages, a ScrollViewer exists,
            // However, it is not scrolled to the top, perform the scrolling here
            // if the ScrollViewer is not visible, scroll to top when the visibility is changed
            var sv = GetChildOfType<ScrollViewer>(fe);
            if (sv != null) {
                // The handler variable is declared first so the action can refer to it and
                // unsubscribe itself.
                DependencyPropertyChangedEventHandler eh = null;

                var action = new Action(() => {
                    try {
                        if (sv.IsVisible)
                            sv.ScrollToHome();
                    } catch (Exception ex) {
                        MelnoTec.Common.Logging.WriteException(ex);
                    }
                    // remove the listener
                    sv.IsVisibleChanged -= eh;
                });
                // The first visibility change runs the action and removes the handler, even when
                // that change hides the viewer and no scrolling happens.
                eh = new DependencyPropertyChangedEventHandler((o, a) => action());
                sv.IsVisibleChanged += eh;

                // A viewer that is already visible is scrolled at once, which also removes the
                // handler.
                if (sv.IsVisible)
                    action();
            }
        }

        private void lue_Loaded(object sender, RoutedEventArgs e) {
            var lue = (LookUpEdit)sender;
            // The handler unsubscribes itself, so the ItemsSource binding is attached only once
            // even if the control loads again.
            lue.Loaded -= lue_Loaded;
            // Handler to stabilize the binding (need to invoke, otherwise firstQuery and controlQuery will not match)
            lue.Dispatcher.BeginInvoke(new Action(() => {
                var binding = new System.Windows.Data.Binding();
                // The path is resolved against the DataContext, and PropertyChanged updates carry
                // every source change through at once.
                binding.Path = new PropertyPath(RMDATypedDescs.LOOKUP_SELECTMANYSOURCE, new object[0]);
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding(lue, LookUpEditBase.ItemsSourceProperty, binding);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Lue_PopupOpened(object sender, RoutedEventArgs e) {
            LookUpEdit lue = (LookUpEdit)sender;

            var referenceProperty = lue.DataContext.GetObject<EntityReferencePropertyModel>();
            // A search string left on the model is moved into the grid's search box once. It is
            // cleared even when there is no grid, so it is never applied again.
            if (!string.IsNullOrEmpty(referenceProperty?.SearchString)){
                var grid = lue.GetGridControl();
                if (grid != null)
                    grid.View.SearchString = referenceProperty.SearchString;
                referenceProperty.SearchString = null;
            }
        }

        private void dateEdit_Loaded(object sender, RoutedEventArgs e) {
            // Removing before adding keeps repeated Loaded events from registering the paste
            // handler more than once.
            CommandManager.RemovePreviewExecutedHandler(sender as DevExpress.Xpf.Editors.DateEdit, new ExecutedRoutedEventHandler(dateEdit_PreviewExecuted));
            CommandManager.AddPreviewExecutedHandler(sender as DevExpress.Xpf.Editors.DateEdit, new ExecutedRoutedEventHandler(dateEdit_PreviewExecuted));
        }

        private void FrameworkElement_ResetScroll(object sender, RoutedEventArgs e) {
            var fe = sender as FrameworkElement;
            if (fe != null)
                ScrollToHome(fe);

        }
        private void ExtReferenceFieldEdit_ResetScroll(object sender, RoutedEventArgs e) {
            var fe = sender as FrameworkElement;
            // The DataContext is read dynamically for a GridModel. Only an ERPGridModelBase gets
            // its first row selected.
            if (fe!=null && fe.DataContext is DynamicObject dyn) {
                var gridModel = ((dynamic)dyn).GridModel as ERPGridModelBase;
                if (gridModel != null)
                    gridModel.SelectFirstRow();
            }
        }

        /// <summary>
        /// Walks visual parents upward and returns the nearest ancestor of type T, never the child
        /// itself. At the root it returns null.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject {
            //get parent item
            DependencyObject parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);
            //we've reached the end of the tree
            if (parentObject == null)
                return null;
            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
                return parent;
            //use recursion to proceed with next level
            return FindParent<T>(parentObject);
        }
        
        /// <summary>
        /// Depth-first search in child order. It returns the first descendant of type T, never
        /// depObj itself, or null when there is none.
        /// </summary>
        private static T GetChildOfType<T>(DependencyObject depObj) where T : class {
            if (depObj == null) return null;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++) {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);

                T result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
	}
}
