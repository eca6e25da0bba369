/*
 * Backs the editor for one management dialog. UpdateData copies a MgmtDialog into bindable
 * properties and field models, and Dialog stays the last loaded or saved state that HasChanges and
 * Revert compare against. Saving builds a modified clone with GetDialog, saves it through the
 * element cache in a wait window, then reloads the result through UpdateData and hands it to the
 * tree item. The layout commands parse, validate, generate and preview the LayoutConfig text, and
 * the preview is built from the nested DialogModel and FieldModel wrappers. The two tree item
 * lists are built lazily under a lock, and UpdateData clears the script list.
 */
using MelnoTec.Common;
using MelnoTec.Common.Base;
using MelnoTec.Common.Dynamic;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using MelnoTec.SME.SharedTypes.Layout;
using DevExpress.Mvvm;
using DevExpress.Xpf.PropertyGrid.Designer;
using ICSharpCode.AvalonEdit.Document;
using NGettext;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using System.Windows.Forms;
using MelnoTec.DMS.PAC;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Keeps the edited values apart from Dialog: the properties hold the user's input and Dialog
    /// holds the baseline, so reverting is just reloading from Dialog.
    /// </summary>
    internal class MgmtEditDialogModel : ViewModelBase, IDisposable, IConfigEditParent
    {
        /// <summary>
        /// Guards the lazy creation of both tree lists and the reset of the script list in
        /// UpdateData, so a getter never builds a list while it is being cleared.
        /// </summary>
        private object m_lockObject = new object();
        /// <summary>
        /// Tree node for this dialog; after each save it receives the saved dialog so the tree
        /// matches the editor.
        /// </summary>
        private MgmtDialogItem m_treeItem;
        /// <summary>
        /// Set only when Script really changes value; the SelectedTab setter consumes it, so
        /// DialogActions hears about script edits on a tab switch rather than on every edit.
        /// </summary>
        private bool m_scriptChanged;
        /// <summary>
        /// Null means "build on next get"; both lists are cached as ObservableCollection instances
        /// once built.
        /// </summary>
        private IEnumerable<ERPTreeItem> m_layoutTreeItems, m_scriptTreeItems;

        /// <summary>
        /// Order matters: m_treeItem, ElementCache, Parent and Dialog must be set before
        /// UpdateData, which reads ElementCache in AddNewFields and creates DialogActions with this
        /// model.
        /// </summary>
        public MgmtEditDialogModel(MgmtCache elementCache, AppManagementModel parent, MgmtDialog dialog, MgmtDialogItem treeItem)
        {
            m_treeItem = treeItem;
            ElementCache = elementCache;
            Parent = parent;
            Dialog = dialog;
            UpdateData(dialog);

            // Worked case: Script starts null, so UpdateData setting a non-null script marks
            // m_scriptChanged; SelectedTab then changes from 0 to 1, SetValue returns true, and
            // DialogActions.ScriptChanged runs once and the flag is cleared.
            SelectedTab = 1;
            // The can-execute delegates recompute HasChanges on each query, so the buttons follow
            // the current edits.
            SaveCommand = new DelegateCommand(PerformSave, CanPerformSave);
            RevertCommand = new DelegateCommand(PerformRevert, CanPerformRevert);
            // Takes the raw mouse arguments so DoSelectIcon can react only to a left button press.
            SelectIconCommand = new DelegateCommand<MouseButtonEventArgs>(DoSelectIcon);

            LayoutValidateCommand = new DelegateCommand<JsonEditValidationArgs>(PerformLayoutValidation);
            CreateDefaultLayoutConfigCommand = new DelegateCommand(PerformCreateDefaultLayoutConfig, CanPerformCreateDefaultLayoutConfig);
            ShowLayoutPreviewCommand = new DelegateCommand(PerformShowLayoutPreview, CanPerformShowLayoutPreview);
        }

        public event EventHandler ColumnsChanged;

        public MgmtCache ElementCache { get; private set; }

        public MgmtDialog Dialog { get; private set; }

        /// <summary>
        /// DataInfo comes from the parent for the whole application; the two table variants are
        /// built from the dialog's table with the flag false or true. Each read builds a new
        /// instance.
        /// </summary>
        public ERPDataInfo DataInfo => GetDataInfo(false);

        public ERPDataInfo TableDataInfo => GetDataInfo(true);

        public ERPDataInfo TableDataInfoExt => GetDataInfoExt();

        public object Image
        {
            get { return GetValue<object>(); }
            private set { SetValue(value); }
        }

        /// <summary>
        /// Read from Dialog each time, so it follows the dialog that UpdateData last loaded.
        /// </summary>
        public bool IsReadOnly => Dialog.IsReadOnly;

        /// <summary>
        /// Picks IconName: a custom icon gets "_gray" appended when read-only (for example
        /// "invoice" becomes "invoice_gray"); without a custom icon it uses the read-only or normal
        /// table package icon.
        /// </summary>
        private void SetImage()
        {
            if (!String.IsNullOrEmpty(DialogIconName))
            {
                var iconName = DialogIconName;

                if (IsReadOnly)
                {
                    iconName += "_gray";
                }

                IconName = iconName;
                return;
            }

            if (IsReadOnly)
            {
                IconName = IconNames.TablePackageReadOnly;
                return;
            }

            IconName = IconNames.TablePackage;
        }

        /// <summary>
        /// Prefers a helper service registered on this view model and falls back to the parent's.
        /// </summary>
        public ISMEHelperService HelperService => this.GetService<ISMEHelperService>() ?? Parent.HelperService;

        public AppManagementModel Parent
        {
            get { return GetValue<AppManagementModel>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand SaveCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand RevertCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand<JsonEditValidationArgs> LayoutValidateCommand
        {
            get { return GetValue<DelegateCommand<JsonEditValidationArgs>>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand CreateDefaultLayoutConfigCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand ShowLayoutPreviewCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand<JsonTokenRange> EditExpressionCommand
        {
            get { return GetValue<DelegateCommand<JsonTokenRange>>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand<MouseButtonEventArgs> SelectIconCommand { get; private set; }

        public String DisplayName
        {
            // Built from Dialog, the stored state, so the caption does not change while Name is
            // being edited.
            get { return tr._("Configuration of the dialog \"{0}\" in table \"{1}\"", Dialog.Name, Dialog.TableName); }
        }

        public String Name
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public string HelpText
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ExtConfiguration
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string LayoutConfig
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool SingleEntityOnly
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public String Script
        {
            get { return GetValue<String>(); }
            // SetValue returns true only when the value differs, so setting the same script text
            // leaves the flag untouched.
            set
            {
                if (SetValue(value))
                {
                    m_scriptChanged = true;
                }
            }
        }

        public bool ShowSystemFields
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public String Title
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String DialogIconName
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String IconName
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public int SelectedTab
        {
            get { return GetValue<int>(); }
            set
            {
                // The script notification is sent only on a real tab change and only if the script
                // changed since the last one.
                if (SetValue(value))
                {
                    if (m_scriptChanged)
                    {
                        DialogActions?.ScriptChanged();
                        m_scriptChanged = false;
                    }
                }
            }
        }

        public ObservableCollection<MgmtEditDialogFieldModel> Fields
        {
            get { return GetValue<ObservableCollection<MgmtEditDialogFieldModel>>(); }
            private set { SetValue(value); }
        }

        public MgmtDialogActionsModel DialogActions
        {
            get { return GetValue<MgmtDialogActionsModel>(); }
            private set { SetValue(value); }
        }

        /// <summary>
        /// Asks for confirmation with No as the default. On Yes it marks Dialog itself as Deleted
        /// and saves it through the cache in a background task shown in a wait window. It returns
        /// true once the wait window call returns without throwing, and false on No or on an
        /// exception.
        /// </summary>
        public bool DeleteDialog()
        {
            var result = HelperService.ShowMessage(
                tr._("Attention! The dialog \"{0}\" is automatically generated but you deleted it. You have to manually remove it to prevent new dialogs with the same name. Do you really want to delete this dialog?", Dialog.Name),
                tr._("Remove dialog"), MessageButton.YesNo, MessageIcon.Warning, MessageResult.No);

            if (result == MessageResult.Yes)
            {
                try
                {
                    var status = new WaitWindowStatus()
                    {
                        WaitMessage = tr._("Delete dialog...")
                    };

                    var task = Task.Run(async () =>
                    {
                        // The Deleted state is set on Dialog itself, the same instance this model
                        // compares against, before it is passed to SaveDialog.
                        Dialog.State = MgmtChangeState.Deleted;
                        await Parent.ElementCache.SaveDialog(Dialog, new WaitWindowProgressModel(status, ParentWindow));
                    });

                    WaitWindow.Show(status, task, ParentWindow.ToIWindow());

                    return true;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    HelperService.ShowMessage(ex.Message, tr._("Error while reading data"), MessageButton.OK, MessageIcon.Error);
                }
            }

            return false;
        }

        /// <summary>
        /// Three checks in order: the scalar values against Dialog, each field model's own
        /// HasChanges, and field order by name. Then the actions are checked.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (Name != (Dialog.Name) || (Title != Dialog.Title) || (HelpText != Dialog.HelpText) || (ExtConfiguration != Dialog.ExtendedConfiguration) || (LayoutConfig != Dialog.LayoutConfig) || (Script != Dialog.Script) || (DialogIconName != Dialog.IconName) || (ShowSystemFields != Dialog.ShowSystemFields) || (SingleEntityOnly != Dialog.SingleEntityOnly))
                {
                    return true;
                }

                if (Fields != null)
                {
                    if (Fields.Any((a) => a.HasChanges))
                    {
                        return true;
                    }
                }
                
                // Detects reordering: stored [A, B] against edited [B, A] differs at index 0. Only
                // indexes present in both lists are compared; with 3 edited and 2 stored fields,
                // indexes 0 and 1 are checked.
                if (Fields != null)
                {
                    int i, l;

                    // A null Dialog.Fields gives a bound of 0, so the loop is skipped.
                    for (i = 0, l = System.Math.Min(Fields.Count, Dialog.Fields?.Length ?? 0); i < l; i++)
                    {
                        if (Fields[i].Name != Dialog.Fields[i].Name)
                        {
                            return true;
                        }
                    }
                }

                if (DialogActions?.HasChanges ?? false)
                {
                    return true;
                }

                return false;
            }
        }

        public MgmtEditDialogFieldModel SelectedField
        {
            get { return GetValue<MgmtEditDialogFieldModel>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Reloads every editable value from the given dialog and makes it the new baseline. It
        /// then rebuilds the field models, appends missing table columns, restores the selection by
        /// name, refreshes the icon, updates or creates DialogActions and drops the cached script
        /// tree.
        /// </summary>
        private void UpdateData(MgmtDialog dialog)
        {
            // Captured before Fields is replaced, because the new field models are new instances
            // and can only be matched by name.
            var selectedColumnName = SelectedField?.Name;

            Dialog = dialog;

            Name = dialog.Name;
            HelpText = dialog.HelpText;
            ExtConfiguration = dialog.ExtendedConfiguration;
            LayoutConfig = dialog.LayoutConfig;
            Script = dialog.Script;
            ShowSystemFields = dialog.ShowSystemFields;
            Title = dialog.Title;
            DialogIconName = dialog.IconName;
            SingleEntityOnly = dialog.SingleEntityOnly;

            // HasChanges is computed, so its change has to be announced explicitly for bindings to
            // re-read it.
            RaisePropertyChanged("HasChanges");

            // A null Dialog.Fields yields an empty collection, so Fields is never null after this.
            Fields = new ObservableCollection<MgmtEditDialogFieldModel>(Dialog.Fields?.Select((MgmtDialogField a) => new MgmtEditDialogFieldModel(this, a)) ?? Enumerable.Empty<MgmtEditDialogFieldModel>());
            // Must run after Fields is assigned, because it looks up and appends to that
            // collection.
            AddNewFields();

            // Cleared first so that a model from the old collection never stays selected; with no
            // fields at all it stays null.
            SelectedField = null;
            if (!String.IsNullOrEmpty(selectedColumnName))
            {
                SelectedField = Fields.FirstOrDefault(a => a.Name == selectedColumnName);
            }

            if (SelectedField == null)
            {
                SelectedField = Fields.FirstOrDefault();
            }

            SetImage();

            // DialogActions is created once and then reused, so bindings to it survive reloads.
            if (DialogActions == null)
            {
                DialogActions = new MgmtDialogActionsModel(this, dialog);
            }
            else
            {
                DialogActions.UpdateData(dialog);
            }

            // Only the script list is dropped and announced; the next ScriptTreeItems get rebuilds
            // it from the new Dialog.
            lock (m_lockObject)
            {
                m_scriptTreeItems = null;
            }

            RaisePropertyChanged("ScriptTreeItems");
        }

        /// <summary>
        /// Appends a default field model for each table column that is neither an Object type nor a
        /// system field and has no model with the same name yet. Existing models keep their order,
        /// and new ones go to the end. Example: with table columns Id (system), Name and Amount and
        /// stored fields [Name], only Amount is appended.
        /// </summary>
        private void AddNewFields()
        {
            foreach (var column in Dialog.GetTable(ElementCache).Fields.Where((a) => a.Type != ERPDataType.Object && !a.IsSystemField))
            {
                var field = Fields.FirstOrDefault((a) => a.Name == column.ColumnName);

                if (field == null)
                {
                    MgmtDialogField info = FormsHelper.GetFieldConfiguration(column, false);

                    Fields.Add(new MgmtEditDialogFieldModel(this, info));
                }
            }
        }

        /// <summary>
        /// Clones Dialog with the addon's ERP connection and overwrites the clone with the edited
        /// values, so Dialog itself is left unchanged. The state becomes Modified only when
        /// HasChanges is true; otherwise the clone keeps the state it was cloned with.
        /// </summary>
        public MgmtDialog GetDialog()
        {
            var result = Dialog.Clone(Parent.ElementCache.Addon.ERPConnection);

            result.Name = Name;
            result.Script = Script;
            result.LayoutConfig = LayoutConfig;
            result.ShowSystemFields = ShowSystemFields;

            result.HelpText = HelpText;
            result.ExtendedConfiguration = ExtConfiguration;
            result.IconName = DialogIconName;
            result.Title = Title;
            result.SingleEntityOnly = SingleEntityOnly;

            // Field order follows the edited collection; a null collection gives an empty array
            // instead of null.
            result.Fields = Fields?.Select((m) => m.ToField()).ToArray() ?? new MgmtDialogField[0];

            // Without an actions model the saved dialog carries null actions.
            if (DialogActions != null)
            {
                result.Actions = DialogActions.GetActions();
            }
            else
            {
                result.Actions = null;
            }

            if (HasChanges)
            {
                result.State = MgmtChangeState.Modified;
            }

            return result;
        }

        /// <summary>
        /// Save is enabled only with changes, a non-null field list and a non-empty DisplayName on
        /// every field. An empty field list passes All, so the changes alone decide. Any exception
        /// disables the command rather than escaping from the can-execute check.
        /// </summary>
        private bool CanPerformSave()
        {
            try
            {
                if (HasChanges && (Fields != null) && Fields.All((a) =>
                {
                    if (String.IsNullOrEmpty(a.DisplayName))
                    {
                        return false;
                    }

                    return true;
                }))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        private bool CanPerformRevert()
        {
            return HasChanges;
        }

        /// <summary>
        /// Builds the dialog to save from the current edits, saves it in a wait window, then
        /// reloads the model from the returned dialog and passes it to the tree item.
        /// </summary>
        private void PerformSave()
        {
            try
            {
                var newDialog = GetDialog();
                var status = new WaitWindowStatus()
                {
                    WaitMessage = tr._("Save dialog...")
                };

                var task = Task.Run(async () =>
                {
                    // The dialog returned by SaveDialog replaces newDialog, so the steps after the
                    // wait window use the cache's result.
                    newDialog = await Parent.ElementCache.SaveDialog(newDialog, new WaitWindowProgressModel(status, HelperService));
                });

                WaitWindow.Show(status, task, HelperService);
                // Makes the saved dialog the new baseline, so HasChanges is measured against it
                // from now on.
                UpdateData(newDialog);
                m_treeItem.SetDialog(newDialog);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Error while writing data: {0}", ex.Message), tr._("Error while reading data"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Reloading from the unchanged Dialog discards every edit, including the field models and,
        /// through DialogActions.UpdateData, the actions.
        /// </summary>
        public void PerformRevert()
        {
            UpdateData(Dialog);
        }

        /// <summary>
        /// Only a left button press opens the selection dialog, preloaded with the current icon and
        /// name. Only an explicit true result applies both the new name and icon and recomputes
        /// IconName; false or no result changes nothing.
        /// </summary>
        private void DoSelectIcon(MouseButtonEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            if (args.ButtonState == MouseButtonState.Pressed && args.ChangedButton == MouseButton.Left)
            {
                var dlg = new IconNameSelection();
                var vm = new IconNameSelectionModel(DialogIconName, dlg, true);
                vm.WithNameEditor = true;
                vm.Name = Name;
                dlg.DataContext = vm;

                var ok = Parent.HelperService.HostDialog(dlg);

                if (ok == true)
                {
                    Name = vm.Name;
                    DialogIconName = vm.SelectedIconName;
                    SetImage();
                }
            }
        }

        /// <summary>
        /// Built once under the lock from the dialog's control root and the control template root.
        /// UpdateData does not clear it.
        /// </summary>
        public IEnumerable<ERPTreeItem> LayoutTreeItems
        {
            get
            {
                lock (m_lockObject)
                {
                    if (m_layoutTreeItems == null)
                    {
                        ObservableCollection<ERPTreeItem> result = new ObservableCollection<ERPTreeItem>();

                        result.Add(new DialogControlRootItem(Dialog, ElementCache, false, false));
                        result.Add(new ControlTemplateRootItem(ElementCache));

                        m_layoutTreeItems = result;
                    }
                }

                return m_layoutTreeItems;
            }
        }

        /// <summary>
        /// Built once per Dialog under the lock, with items added in this order: current entity,
        /// read-only application configuration entries, virtual groups, toolbar actions when
        /// present, scripts, dialog controls and preview.
        /// </summary>
        public IEnumerable<ERPTreeItem> ScriptTreeItems
        {
            get
            {
                lock (m_lockObject)
                {
                    if (m_scriptTreeItems == null)
                    {
                        ObservableCollection<ERPTreeItem> result = new ObservableCollection<ERPTreeItem>();

                        result.Add(new DialogCurrentEntityItem(Dialog, ElementCache, true));

                        // App configuration
                        var app = ElementCache.GetMgmtApplications(new int[] { Dialog.ApplicationId })?.FirstOrDefault();

                        if (app != null)
                        {
                            if (!String.IsNullOrEmpty(app.ConfigurationTemplate))
                            {
                                var templ = new Models.Configuration.AppConfigurationTemplateModel(ElementCache.Addon);
                                templ.IsReadOnly = true;
                                // The template is parsed read-only, so the configuration entries
                                // in the tree only show values.
                                templ.Parse(app.ConfigurationTemplate);

                                if ((templ?.SubItems?.Any()).GetValueOrDefault())
                                {
                                    foreach (var item in templ.SubItems)
                                    {
                                        result.Add(new ERPConfigTreeItem(item, ElementCache));
                                    }
                                }
                            }

                            // Virtual group:
                            if ((app.VirtualGroups?.Any()).GetValueOrDefault())
                            {
                                result.Add(new VirtualGroupContainerTreeItem(app, ElementCache));
                            }
                        }

                        // The toolbar node is added only when at least one action is not an
                        // internal action name and is shown in the toolbar; null Actions counts as
                        // none.
                        if ((Dialog.Actions?.Any((MgmtDialogAction a) => (!DialogActionHelper.IntActionNames.Contains(a.Name) && a.ShowInToolbar))).GetValueOrDefault())
                        {
                            result.Add(new DialogToolbarRootItem(Dialog, ElementCache));
                        }

                        result.Add(new ScriptTreeItem(ElementCache));
                        result.Add(new DialogControlRootItem(Dialog, ElementCache, true, true));
                        result.Add(new DialogPreviewRootItem(Dialog, ElementCache));

                        m_scriptTreeItems = result;
                    }
                }

                return m_scriptTreeItems;
            }
        }
        #region Layout support

        /// <summary>
        /// Empty or whitespace text counts as valid and leaves args untouched. Otherwise the JSON
        /// is parsed and validated against the current field names, and any exception from either
        /// step marks the text invalid with its message.
        /// </summary>
        private void PerformLayoutValidation(JsonEditValidationArgs args)
        {
            if (String.IsNullOrWhiteSpace(LayoutConfig)) {
                return;
            }

            try
            {
                var dialog = LayoutParsing.GetDialogFromString(LayoutConfig);
                dialog.Validate(Fields.Select((a) => a.Name), false);
            }
            catch (Exception ex)
            {
                args.IsValid = false;
                args.ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Generation is disabled for read-only dialogs.
        /// </summary>
        private bool CanPerformCreateDefaultLayoutConfig()
        {
            return !IsReadOnly;
        }

        private void PerformCreateDefaultLayoutConfig()
        {
            // Confirmation is asked only when there is something to overwrite; any answer except
            // Yes aborts.
            if ((!String.IsNullOrWhiteSpace(LayoutConfig)) && HelperService.ShowMessage(
                    tr._("Do you really want to override an existing configuration?"),
                    tr._("Generate layout"), MessageButton.YesNo, MessageIcon.Question) != MessageResult.Yes)
            {
                return;
            }

            try
            {
                // Example: fields A, B with IsVisibleExpr ":none", and C of type Bool give the
                // names [A, C] and true for the Bool flag.
                var dialog = DialogLayoutManagement.CreateFallbackLayout(Fields.Where((m)=> (m.IsVisibleExpr != ":none")).Select((m) => m.Name), Fields.Any((a) => a.Type == ERPDataType.Bool));

                // Writing LayoutConfig through its setter raises the change, so the editor and the
                // preview command's can-execute state update.
                LayoutConfig = LayoutParsing.GetStringFromDialog(dialog);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Error while creating the layout configuration: {0}",
                    ex.Message), tr._("Error while reading data"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Only checks for text; an unparsable layout is reported by the preview's own error
        /// handling.
        /// </summary>
        private bool CanPerformShowLayoutPreview()
        {
            return !String.IsNullOrWhiteSpace(LayoutConfig);
        }

        /// <summary>
        /// Wraps each field model in a FieldModel carrying its non-group configuration and adds the
        /// extra fields that the layout itself defines. It then names the layout elements, computes
        /// the minimum width and DPI mode, and shows a modal preview bound to a DialogModel with JS
        /// control wrappers.
        /// </summary>
        private void PerformShowLayoutPreview()
        {
            try
            {
                var fields = Fields.Select((m) =>
                {
                    var fieldModel = new FieldModel(m);
                    // A field without ConfigModel passes null; duplicate configuration keys make
                    // ToDictionary throw, and that error is reported by the catch below.
                    var fieldConfig = m.ConfigModel?.SaveTo(false).Where((p) => p.Type != ERPConfigType.Group).ToDictionary((p) => p.Key, (p) => p.Value);
                    EntityDialogPropertyModelBase.AssignFieldConfig(fieldModel, fieldConfig);
                    return (IEntityPropertyFieldInfo)fieldModel;
                }).ToList();
              
                var dialog = LayoutParsing.GetDialogFromString(LayoutConfig);
                foreach (var dialogField in dialog.DialogFields)
                {
                    // Layout-defined fields join the same list, so a name that duplicates an
                    // existing field makes the DialogModel's dictionary throw and is reported as a
                    // loading error.
                    var assignedField = DialogLayoutManagement.CreateDialogField(dialogField, null);
                    if (assignedField != null)
                    {
                        fields.Add(assignedField);
                    }
                }

                DialogLayoutManagement.AssignStableElementNames(dialog);

                var minWidth = DialogLayoutManagement.ComputeLayoutWidth(dialog.Size, HelperService.Handle,
                    false, out var isLowDPI);
                var dlg = new DialogPreviewDialog(Parent.HelperService, isLowDPI);

                var dataModel = new DialogModel(fields, HelpText)
                {
                    DialogLayoutConfig = new DialogLayoutConfig(dialog, fields, true, true), MinDialogWidth = minWidth
                };

                JSControlWrapperHelper.GetJSControlWrapper(dialog, dataModel);

                dlg.DataContext = dataModel;
                Parent.HelperService.HostDialog(dlg);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                // Example: an AggregateException wrapping another one that wraps an
                // InvalidOperationException shows the InvalidOperationException's message; the log
                // still gets the full exception.
                while (ex is AggregateException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }

                HelperService.ShowMessage(tr._("Error while loading the layout configuration: {0}",
                    ex.Message), tr._("Error while reading data"), MessageButton.OK, MessageIcon.Error);
            }
        }
        #endregion

        #region JSControlWrapper support
        /// <summary>
        /// Dialog model used to show the preview of the layout configuration.
        /// </summary>
        private class DialogModel : IDialogModel, INotifyPropertyChanged
        {
            /// <summary>
            /// Holds the preview's help text, a notification flag and the field list in its
            /// original order plus by name.
            /// </summary>
            private string m_helpText;
            private bool m_surpressChangeNotifications = false;
            /// <summary>
            /// Starts with an empty delegate, so invoking it never needs a subscriber and removing
            /// handlers never leaves it null.
            /// </summary>
            private PropertyChangedEventHandler m_propertyChanged = delegate { };

            private IEnumerable<IEntityPropertyFieldInfo> m_fieldList;
            private IDictionary<string, IEntityPropertyFieldInfo> m_fields;
            /// <summary>
            /// Starts empty and is handed out by reference through Controls, so other code can fill
            /// it.
            /// </summary>
            private Dictionary<string, IJSControlWrapper> m_controls = new Dictionary<string, IJSControlWrapper>();

            public DialogModel(IEnumerable<IEntityPropertyFieldInfo> fields, string helpText)
            {
                m_fieldList = fields;
                // Keyed by FieldName; duplicate names throw ArgumentException here.
                m_fields = fields.ToDictionary((a) => a.FieldName);
                HelpText = helpText;
            }

            #region Tab Fields
            /// <summary>
            /// The tab fields report no translations, history or archive data and return empty
            /// texts, because the preview has no stored entity.
            /// </summary>
            public bool HasTranslations
            {
                get
                {
                    return false;
                }
            }

            public bool HasCreatedOnBehalf
            {
                get
                {
                    return false;
                }
            }

            public bool HasModifiedOnBehalf
            {
                get
                {
                    return false;
                }
            }

            public bool HasArchivedOnBehalf
            {
                get
                {
                    return false;
                }
            }

            public bool IsArchived
            {
                get
                {
                    return false;
                }
            }

            public bool IsModified
            {
                get
                {
                    return false;
                }
            }

            public string CreatedText
            {
                get
                {
                    return String.Empty;
                }
            }

            public string CreatedByText
            {
                get
                {
                    return String.Empty;
                }
            }

            public string CreatedOnBehalfText
            {
                get
                {
                    return String.Empty;
                }
            }

            public string ModifiedText
            {
                get
                {
                    return String.Empty;
                }
            }

            public string ModifiedByText
            {
                get
                {
                    return String.Empty;
                }
            }

            public string ModifiedOnBehalfText
            {
                get
                {
                    return string.Empty;
                }
            }

            public string ArchivedText
            {
                get
                {
                    return String.Empty;
                }
            }
            
            public string ArchivedByText
            {
                get
                {
                    return String.Empty;
                }
            }

            public string ArchivedOnBehalfText
            {
                get
                {
                    return String.Empty;
                }
            }

            public string ExpirationDateText
            {
                get
                {
                    return String.Empty;
                }
            }

            public string ExpirationDurationText
            {
                get
                {
                    return String.Empty;
                }
            }

            /// <summary>
            /// No button handler is offered in the preview.
            /// </summary>
            public DelegateCommand<string> ButtonClickCommand
            {
                get
                {
                    return null;
                }
            }
            #endregion

            public IEnumerable<IEntityPropertyFieldInfo> FieldList
            {
                get { return m_fieldList; }
            }

            public IDictionary<string, IEntityPropertyFieldInfo> Fields
            {
                get { return m_fields; }
            }

            public Dictionary<string, IJSControlWrapper> Controls { get { return m_controls; } }

            public string HelpText
            {
                get { return m_helpText; }
                private set { m_helpText = value; }
            }

            /// <summary>
            /// Performs no lookup: a null or empty key comes back as is, otherwise the key is used
            /// as a format string with the current UI culture. Example: Translate("{0} items", 3)
            /// gives "3 items"; a malformed format string throws FormatException.
            /// </summary>
            public String Translate(String key, params object[] parms)
            {
                if (String.IsNullOrEmpty(key))
                {
                    return key;
                }

                return String.Format(CultureInfo.CurrentUICulture, key, parms);
            }

            public bool MultiEdit
            {
                get
                {
                    return true;
                }
            }

            public bool SurpressChangeNotifications
            {
                get { return m_surpressChangeNotifications; }
                // PropertyChanged is raised only when the value actually flips.
                set
                {
                    if(m_surpressChangeNotifications != value)
                    {
                        m_surpressChangeNotifications = value;
                        m_propertyChanged?.Invoke(this, new PropertyChangedEventArgs("SurpressChangeNotifications"));
                    }
                }
            }

            /// <summary>
            /// Explicit accessors route subscribers into m_propertyChanged so the setter above can
            /// invoke it directly.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged
            {
                add { m_propertyChanged += value; }
                remove { m_propertyChanged -= value; }
            }

            public event System.EventHandler ContentUpdated;

            public ERPDialogConfig DialogConfig { get; set; }

            public DialogLayoutConfig DialogLayoutConfig { get; set; }

            public double MinDialogWidth { get; set; }

            // A layout preview shows the fields without their values to edit.
            public bool DisplayOnly => true;
        }

        /// <summary>
        /// This class wraps Fields for the EntityEdit UI
        /// </summary>
        private class FieldModel : IEntityPropertyFieldInfo, IJSControlWrapper
        {
            /// <summary>
            /// The wrapped field model; DataType, FieldName and DisplayName read from it live.
            /// </summary>
            private MgmtEditDialogFieldModel m_assignedField;

            /// <summary>
            /// FieldConfig gets neutral defaults (no length limit, no pattern, no mask, the full
            /// decimal range) before AssignFieldConfig receives this model.
            /// </summary>
            public FieldModel(MgmtEditDialogFieldModel assignedField)
            {
                m_assignedField = assignedField;
                FieldConfig = new System.Dynamic.ExpandoObject();
                dynamic dynObj = FieldConfig;

                dynObj.MaxLength = 0;
                dynObj.RegEx = null;
                dynObj.MaskType = DevExpress.Xpf.Editors.MaskType.None;
                dynObj.MinValue = decimal.MinValue;
                dynObj.MaxValue = decimal.MaxValue;
            }

            public ERPDataType DataType { get { return m_assignedField.Type; } }

            // The preview runs no field actions.
            public string OnChangeAction { get; set; }

            public System.Dynamic.ExpandoObject FieldConfig { get; set; }

            public string FieldName
            {
                get { return m_assignedField.Name; }
            }

            public string DisplayName { get { return m_assignedField.DisplayName; } }

            // currently not in use for MGMT
            public string Type { get { throw new NotSupportedException(); } }

            public bool IsReadOnly { get; set; }
            /// <summary>
            /// IsVisible is always true and IsMandatory always false; their setters ignore the
            /// value.
            /// </summary>
            public bool IsVisible { get { return true; } set { } }
            public bool IsMandatory { get { return false; } set { } }

            public Func<System.Windows.Threading.Dispatcher> GetDispatcher
            {
                get; set;
            }

            public string Background { get; set; }

            public string Foreground { get; set; }

            /// <summary>
            /// Any call throws NotSupportedException; the same holds for Reset.
            /// </summary>
            public void Reload()
            {
                throw new NotSupportedException();
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public object GridModel { get; set; }

            public object DataSource { get; set; }

            public object Value { get; set; }

            public int ValueId { get; set; }

            public bool IsFocussed { get; set; }
        }
        
        #endregion

        /// <summary>
        /// Taken from the addon of the parent's element cache.
        /// </summary>
        public CustomFunctionCollection CustomFunctions
        {
            get { return Parent.ElementCache.Addon.CustomFunctions; }
        }

        /// <summary>
        /// The helper service doubles as the parent window for dialogs opened from this model.
        /// </summary>
        public IParentWindow ParentWindow
        {
            get { return HelperService; }
        }

        /// <summary>
        /// True returns table-based info built with the flag false; false returns the parent's info
        /// for the dialog's application.
        /// </summary>
        public ERPDataInfo GetDataInfo(bool allowFieldsInExpression)
        {
            if (allowFieldsInExpression)
            {
                return ERPDataInfo.CreateFromTable(Dialog.GetTable(ElementCache), false);
            }

            return Parent.GetDataInfo(Dialog.ApplicationId);
        }

        /// <summary>
        /// Same table as TableDataInfo but built with the flag true.
        /// </summary>
        public ERPDataInfo GetDataInfoExt()
        {
            return ERPDataInfo.CreateFromTable(Dialog.GetTable(ElementCache), true);
        }

        #region IDisposable Support
        /// <summary>
        /// Only records disposal; later calls do nothing because the flag is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        private bool disposedValue = false;

        /// <summary>
        /// A container that refuses everything: it cannot create or edit entities, offers no
        /// navigation, reports values as valid and hands back the entities given to SaveEntities.
        /// </summary>
        private class EntityContainer : IEntityContainer
        {
            public bool CanCreateEntities
            {
                get { return false; }
            }

            public bool CanEditEntities(ERPEntity[] entities) { return false; }

            public ERPTranslationInfo TranslationInfo
            {
                get { return null; }
            }

            public IParentWindow ParentWindow
            {
                get { return null; }
            }

            public bool HasValidValues(EntityPropertyList propertyList) { return true; }

            public bool HasNextEntity => false;

            public ERPScanProfile[] ScanProfiles => new ERPScanProfile[0];

            public bool HasPrevEntity => false;

            public bool IsChildContainer => true;

            public string PathElement => string.Empty;

            public ERPEntity CreateNewEntity()
            {
                return null;
            }

            /// <summary>
            /// Returns 0 rather than null for every entity.
            /// </summary>
            public int? GetActionRef(ERPEntity entity)
            {
                return 0;
            }

            public int SourceId => 0;

            public string SourceName => string.Empty;

            public bool IsCurrentEntity(ERPEntity entity)
            {
                return false;
            }

            public ERPEntity MoveToNextEntity()
            {
                return null;
            }

            public Task<ERPEntity>  MoveToEntity(int id)
            {
                return null;
            }

            public ERPEntity MoveToPrevEntity()
            {
                return null;
            }

            public int? GetNextEntityId()
            {
                return null;
            }

            public int? GetPrevEntityId()
            {
                return null;
            }

            /// <summary>
            /// Saves nothing and returns the same array instance it was given.
            /// </summary>
            public ERPEntity[] SaveEntities(int layoutId, ERPEntity[] entities, IProgressStatus status)
            {
                return entities;
            }

            public void SetCurrentEntity(ERPEntity entity)
            {
            }
        }
    }
}
