/*
 * Edits the toolbar actions of a management dialog as a view model. UpdateData reads the dialog's
 * stored actions. It splits them into seven built-in actions, held in fields as an unchanged
 * baseline and shown through plain Show/Function properties, and a bindable list of the remaining
 * actions. HasChanges compares the current properties, list order and pending deletions with that
 * baseline. GetActions rebuilds the complete array to hand back, with changed built-in actions
 * marked Edited and removed list entries marked Deleted. ScriptFunctions parses the parent's
 * script and lists its parameterless top-level functions.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using DevExpress.CodeParser;
using DevExpress.CodeParser.JavaScript;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Built-in actions live in the m_ fields. User-defined actions live in Actions as
    /// MgmtDialogActionModel wrappers, which HasChanges and GetActions query through their own
    /// HasChanges and GetAction.
    /// </summary>
    internal class MgmtDialogActionsModel : ViewModelBase
    {
        /// <summary>
        /// Baseline for the seven built-in actions, replaced on every UpdateData. The Show/Function
        /// properties are compared against these fields, so the fields themselves are not written
        /// when the user toggles a checkbox.
        /// </summary>
        MgmtDialogAction m_prevAction;
        MgmtDialogAction m_nextAction;
        MgmtDialogAction m_newAction;
        MgmtDialogAction m_saveAction;
        MgmtDialogAction m_saveAndNewAction;
        MgmtDialogAction m_saveAndCloseAction;
        MgmtDialogAction m_scanAction;

        /// <summary>
        /// Removed actions that already existed before this edit, kept with State Deleted so
        /// GetActions still reports them. The list is emptied only by UpdateData.
        /// </summary>
        List<MgmtDialogAction> m_deletedActions = new List<MgmtDialogAction>();
        /// <summary>
        /// Names of the custom actions joined with ";" at load time. HasChanges uses it to notice
        /// pure reordering, for example "A;B" becoming "B;A".
        /// </summary>
        string m_actionOrder;

        /// <summary>
        /// UpdateData needs Parent, so Parent is assigned first. The commands are created
        /// afterwards, and all three become unavailable when the parent is read-only.
        /// </summary>
        public MgmtDialogActionsModel(MgmtEditDialogModel parent, MgmtDialog dlg)
        {
            Parent = parent;
            UpdateData(dlg);

            AddActionCommand = new DelegateCommand(PerformNew, () => !Parent.IsReadOnly);
            EditActionCommand = new DelegateCommand(PerformEdit, CanEdit);
            RemoveActionCommand = new DelegateCommand(PerformRemove, CanRemove);
        }

        public MgmtEditDialogModel Parent { get; private set; }
        public bool HasChanges
        {
            get
            {
                // Navigation is a single switch, compared only against the previous action; the
                // next action follows it in GetMainActions. A scan difference counts only while
                // IsScanSupported is true, which the getter below always returns.
                if (ShowNavigation != m_prevAction.ShowInToolbar ||
                    ShowNew != m_newAction.ShowInToolbar ||
                    ShowSave != m_saveAction.ShowInToolbar ||
                    ShowSaveAndNew != m_saveAndNewAction.ShowInToolbar ||
                    ShowSaveAndClose != m_saveAndCloseAction.ShowInToolbar ||
                    (ShowScan != m_scanAction.ShowInToolbar && IsScanSupported) ||
                    NewFunction != m_newAction.Function ||
                    SaveFunction != m_saveAction.Function)
                    return true;

                // Any removal of a pre-existing action is a change, even if the list now looks the
                // same as before.
                if (m_deletedActions.Count > 0)
                    return true;

                // Catches reordering, additions and removals of custom actions by comparing name
                // sequences rather than objects.
                if (m_actionOrder != string.Join(";", Actions.Select(a => a.Name)))
                    return true;

                // Per-action edits are delegated to each model. An empty list yields false here.
                return Actions.Any(a => a.HasChanges);
            }
        }
        public MgmtDialogAction[] GetActions()
        {
            // Result order is the built-in actions (prev, next, new, save, save-and-new,
            // save-and-close, scan), then the custom actions in list order, then the deleted ones.
            return GetMainActions().Concat(Actions.Select(a => a.GetAction())).Concat(m_deletedActions).ToArray();
        }

        public bool ShowNavigation { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowNew { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowSave { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowSaveAndNew { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowSaveAndClose { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowScan { get => GetValue<bool>(); set => SetValue(value); }
        public string NewFunction { get => GetValue<string>(); set => SetValue(value); }
        public string SaveFunction { get => GetValue<string>(); set => SetValue(value); }

        public ObservableBindingList<MgmtDialogActionModel> Actions { get => GetValue<ObservableBindingList<MgmtDialogActionModel>>(); set => SetValue(value); }
        public ERPDataInfo DataInfo { get { return Parent.GetDataInfo(false); } }
        public MgmtDialogActionModel SelectedAction { get => GetValue<MgmtDialogActionModel>(); set => SetValue(value); }

        public DelegateCommand AddActionCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }
        public DelegateCommand EditActionCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }
        public DelegateCommand RemoveActionCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }
        /// <summary>
        /// Always true. It gates ShowScan in UpdateData, HasChanges and GetMainActions.
        /// </summary>
        public bool IsScanSupported { get { return true; } }

        public void UpdateData(MgmtDialog dlg)
        {
            // A dialog without actions is treated like an empty array, so each built-in action
            // falls back to its default below.
            MgmtDialogAction[] actions = dlg.Actions ?? Array.Empty<MgmtDialogAction>();
            // The selected name is captured before Actions is replaced, so the selection can be
            // restored by name rather than by object.
            var selectedName = SelectedAction?.Name;

            // initialize main actions
            m_prevAction = GetInitialPrevAction(actions, Parent.Parent.ElementCache.Addon);
            // Each getter receives the same addon, which supplies the connection used to clone a
            // stored action.
            m_nextAction = GetInitialNextAction(actions, Parent.Parent.ElementCache.Addon);
            m_newAction = GetInitialNewAction(actions, Parent.Parent.ElementCache.Addon);
            m_saveAction = GetInitialSaveAction(actions, Parent.Parent.ElementCache.Addon);
            m_saveAndNewAction = GetInitialSaveAndNewAction(actions, Parent.Parent.ElementCache.Addon);
            m_saveAndCloseAction = GetInitialSaveAndCloseAction(actions, Parent.Parent.ElementCache.Addon);
            m_scanAction = GetInitialScanAction(actions, Parent.Parent.ElementCache.Addon);


            // Only the previous action's flag drives ShowNavigation, so a stored mismatch between
            // prev and next is not shown. Save-and-new and save-and-close have no function
            // property of their own here.
            ShowNavigation = m_prevAction.ShowInToolbar;
            ShowNew = m_newAction.ShowInToolbar;
            ShowSave = m_saveAction.ShowInToolbar;
            ShowSaveAndNew = m_saveAndNewAction.ShowInToolbar;
            ShowSaveAndClose = m_saveAndCloseAction.ShowInToolbar;
            ShowScan = m_scanAction.ShowInToolbar && IsScanSupported;
            NewFunction = m_newAction.Function;
            SaveFunction = m_saveAction.Function;

            // Entries whose name is listed in DialogActionHelper.IntActionNames are kept out of
            // the editable list. Every other stored action gets a model tied to this instance.
            Actions = new ObservableBindingList<MgmtDialogActionModel>((
                from a in actions
                where !DialogActionHelper.IntActionNames.Contains(a.Name)
                select new MgmtDialogActionModel(this, a)).ToList());

            // Resets the change baseline: the current order becomes the reference, and earlier
            // pending deletions are dropped because they no longer apply to the reloaded data.
            m_actionOrder = string.Join(";", Actions.Select(a => a.Name));
            m_deletedActions.Clear();

            // If the previously selected name no longer exists, FirstOrDefault yields null. The
            // fallback below then selects the first action, or null when the list is empty.
            if (selectedName != null)
                SelectedAction = Actions.FirstOrDefault(a => a.Name == selectedName);
            else
                SelectedAction = null;

            if (SelectedAction == null)
                SelectedAction = Actions.FirstOrDefault();

        }

        /// <summary>
        /// Returns the stored baseline object for a built-in action that is unchanged. For a
        /// changed one it returns the object from Clone with the new values. State stays New for an
        /// action that was never stored, so it is not reported as Edited.
        /// </summary>
        MgmtDialogAction[] GetMainActions()
        {
            List<MgmtDialogAction> actions = new List<MgmtDialogAction>();
            // update navigation
            if (ShowNavigation != m_prevAction.ShowInToolbar)
            {
                // Prev and next are emitted together when the navigation switch differs, both
                // carrying the same ShowInToolbar value.
                var prevAction = m_prevAction.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
                prevAction.ShowInToolbar = ShowNavigation;
                if (prevAction.State != MgmtChangeState.New)
                    prevAction.State = MgmtChangeState.Edited;
                actions.Add(prevAction);

                var nextAction = m_nextAction.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
                nextAction.ShowInToolbar = ShowNavigation;
                if (nextAction.State != MgmtChangeState.New)
                    nextAction.State = MgmtChangeState.Edited;
                actions.Add(nextAction);
            }
            else
            {
                actions.Add(m_prevAction);
                actions.Add(m_nextAction);
            }

            // update new
            if (ShowNew != m_newAction.ShowInToolbar || NewFunction != m_newAction.Function)
            {
                var newAction = m_newAction.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
                newAction.ShowInToolbar = ShowNew;
                newAction.Function = NewFunction;
                if (newAction.State != MgmtChangeState.New)
                    newAction.State = MgmtChangeState.Edited;
                actions.Add(newAction);
            }
            else
            {
                actions.Add(m_newAction);
            }

            // update save
            if (ShowSave != m_saveAction.ShowInToolbar || SaveFunction != m_saveAction.Function)
            {
                var saveAction = m_saveAction.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
                saveAction.ShowInToolbar = ShowSave;
                saveAction.Function = SaveFunction;
                if (saveAction.State != MgmtChangeState.New)
                    saveAction.State = MgmtChangeState.Edited;
                actions.Add(saveAction);
            }
            else
            {
                actions.Add(m_saveAction);
            }

            // update save and new
            if (ShowSaveAndNew != m_saveAndNewAction.ShowInToolbar || SaveFunction != m_saveAndNewAction.Function)
            {
                var saveAndNewAction = m_saveAndNewAction.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
                saveAndNewAction.ShowInToolbar = ShowSaveAndNew;
                saveAndNewAction.Function = SaveFunction;
                if (saveAndNewAction.State != MgmtChangeState.New)
                    saveAndNewAction.State = MgmtChangeState.Edited;
                actions.Add(saveAndNewAction);
            }
            else
            {
                actions.Add(m_saveAndNewAction);
            }

            // update save and close
            if (ShowSaveAndClose != m_saveAndCloseAction.ShowInToolbar || SaveFunction != m_saveAndCloseAction.Function)
            {
                var saveAndCloseAction = m_saveAndCloseAction.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
                saveAndCloseAction.ShowInToolbar = ShowSaveAndClose;
                saveAndCloseAction.Function = SaveFunction;
                if (saveAndCloseAction.State != MgmtChangeState.New)
                    saveAndCloseAction.State = MgmtChangeState.Edited;
                actions.Add(saveAndCloseAction);
            }
            else
            {
                actions.Add(m_saveAndCloseAction);
            }

            // update scan
            if (ShowScan != m_scanAction.ShowInToolbar && IsScanSupported)
            {
                var scanAction = m_scanAction.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
                scanAction.ShowInToolbar = ShowScan;
                if (scanAction.State != MgmtChangeState.New)
                    scanAction.State = MgmtChangeState.Edited;
                actions.Add(scanAction);
            }
            else
            {
                actions.Add(m_scanAction);
            }

            // Always seven entries, one per built-in action, in a fixed order.
            return actions.ToArray();
        }

        /// <summary>
        /// Looks up the stored action by name and returns the result of Clone on it. When none is
        /// found, or actions is null, it builds a default with State New. The ?. also skips
        /// evaluating addon.ERPConnection when nothing matched.
        /// </summary>
        public static MgmtDialogAction GetInitialPrevAction(MgmtDialogAction[] actions, ConnectionAddon addon)
        {
            var action = actions?.FirstOrDefault(x => x.Name == DialogActionHelper.CommandDlgPrev)?.Clone(addon.ERPConnection);
            if (action == null)
            {
                action = new MgmtDialogAction();
                action.Name = DialogActionHelper.CommandDlgPrev;
                action.DisplayName = "Vorherige";
                action.IconName = "Previous16.png";
                action.ShowInToolbar = true;
                action.ExportAction = false;
                action.ExportShowDialog = false;
                action.CloseDialog = false;
                action.Function = null;
                action.State = MgmtChangeState.New;
            }
            return action;
        }

        /// <summary>
        /// Same pattern as the previous-action getter, keyed by CommandDlgNext with its own icon.
        /// </summary>
        public static MgmtDialogAction GetInitialNextAction(MgmtDialogAction[] actions, ConnectionAddon addon)
        {
            var action = actions?.FirstOrDefault(x => x.Name == DialogActionHelper.CommandDlgNext)?.Clone(addon.ERPConnection);
            if (action == null)
            {
                action = new MgmtDialogAction();
                action.Name = DialogActionHelper.CommandDlgNext;
                action.DisplayName = "NЖchste";
                action.IconName = "Next16.png";
                action.ShowInToolbar = true;
                action.ExportAction = false;
                action.ExportShowDialog = false;
                action.CloseDialog = false;
                action.Function = null;
                action.State = MgmtChangeState.New;
            }
            return action;
        }

        /// <summary>
        /// Default differs from prev/next in that CloseDialog is true.
        /// </summary>
        public static MgmtDialogAction GetInitialNewAction(MgmtDialogAction[] actions, ConnectionAddon addon)
        {
            var action = actions?.FirstOrDefault(x => x.Name == DialogActionHelper.CommandDlgNewCurrent)?.Clone(addon.ERPConnection);
            if (action == null)
            {
                action = new MgmtDialogAction();
                action.Name = DialogActionHelper.CommandDlgNewCurrent;
                action.DisplayName = "Neu";
                action.IconName = "New16.png";
                action.ShowInToolbar = true;
                action.ExportAction = false;
                action.ExportShowDialog = false;
                action.CloseDialog = true;
                action.Function = null;
                action.State = MgmtChangeState.New;
            }
            return action;
        }

        /// <summary>
        /// Default keeps the dialog open, with CloseDialog false.
        /// </summary>
        public static MgmtDialogAction GetInitialSaveAction(MgmtDialogAction[] actions, ConnectionAddon addon)
        {
            var action = actions?.FirstOrDefault(x => x.Name == DialogActionHelper.CommandDlgSaveCurrent)?.Clone(addon.ERPConnection);
            if (action == null)
            {
                action = new MgmtDialogAction();
                action.Name = DialogActionHelper.CommandDlgSaveCurrent;
                action.DisplayName = "Speichern";
                action.IconName = "Save16.png";
                action.ShowInToolbar = true;
                action.ExportShowDialog = false;
                action.ExportAction = false;
                action.CloseDialog = false;
                action.Function = null;
                action.State = MgmtChangeState.New;
            }
            return action;
        }

        /// <summary>
        /// Shares the save icon. Its default keeps the dialog open.
        /// </summary>
        public static MgmtDialogAction GetInitialSaveAndNewAction(MgmtDialogAction[] actions, ConnectionAddon addon)
        {
            var action = actions?.FirstOrDefault(x => x.Name == DialogActionHelper.CommandDlgSaveNew)?.Clone(addon.ERPConnection);
            if (action == null)
            {
                action = new MgmtDialogAction();
                action.Name = DialogActionHelper.CommandDlgSaveNew;
                action.DisplayName = "Speichern und Neu";
                action.IconName = "Save16.png";
                action.ShowInToolbar = true;
                action.ExportShowDialog = false;
                action.ExportAction = false;
                action.CloseDialog = false;
                action.Function = null;
                action.State = MgmtChangeState.New;
            }
            return action;
        }

        /// <summary>
        /// Along with the new action, the only default here with CloseDialog true.
        /// </summary>
        public static MgmtDialogAction GetInitialSaveAndCloseAction(MgmtDialogAction[] actions, ConnectionAddon addon)
        {
            var action = actions?.FirstOrDefault(x => x.Name == DialogActionHelper.CommandDlgSaveClose)?.Clone(addon.ERPConnection);
            if (action == null)
            {
                action = new MgmtDialogAction();
                action.Name = DialogActionHelper.CommandDlgSaveClose;
                action.DisplayName = "Speichern und Schlie▀en";
                action.IconName = "Save16.png";
                action.ShowInToolbar = true;
                action.ExportShowDialog = false;
                action.ExportAction = false;
                action.CloseDialog = true;
                action.Function = null;
                action.State = MgmtChangeState.New;
            }
            return action;
        }

        /// <summary>
        /// Built like the others. Its stored ShowInToolbar is still combined with IsScanSupported
        /// in UpdateData.
        /// </summary>
        public static MgmtDialogAction GetInitialScanAction(MgmtDialogAction[] actions, ConnectionAddon addon)
        {
            var action = actions?.FirstOrDefault(x => x.Name == DialogActionHelper.CommandDlgScan)?.Clone(addon.ERPConnection);
            if (action == null)
            {
                action = new MgmtDialogAction();
                action.Name = DialogActionHelper.CommandDlgScan;
                action.DisplayName = "Scannen";
                action.IconName = "Scan16.png";
                action.ShowInToolbar = true;
                action.ExportShowDialog = false;
                action.ExportAction = false;
                action.CloseDialog = false;
                action.Function = null;
                action.State = MgmtChangeState.New;
            }
            return action;
        }

        /// <summary>
        /// Both edit and remove need a selection and a writable parent; the conditions are
        /// identical.
        /// </summary>
        bool CanEdit()
        {
            return SelectedAction != null && !Parent.IsReadOnly;
        }

        bool CanRemove()
        {
            return SelectedAction != null && !Parent.IsReadOnly;
        }

        /// <summary>
        /// Builds a fresh action marked New and visible, then shows it in the edit dialog.
        /// Cancelling leaves Actions untouched, so the draft is discarded.
        /// </summary>
        void PerformNew()
        {
            MgmtDialogAction action = new MgmtDialogAction();
            action.State = MgmtChangeState.New;
            action.ShowInToolbar = true;
            action.IconName = "Unchained.png";
            var actionModel = new MgmtDialogActionModel(this, action);

            var dlg = new EditDialogAction();
            dlg.DataContext = actionModel;
            if (Parent.HelperService.HostDialog(dlg) == true)
            {
                // Name is derived from the entered DisplayName by DBNameHelper.ConvertName, which
                // also receives every name already in Actions.
                actionModel.Name = DBNameHelper.ConvertName(actionModel.DisplayName, Actions.Select(x => x.Name).ToArray());

                Actions.Add(actionModel);
            }
        }

        /// <summary>
        /// Edits the selected model in place. StartEdit runs before the dialog is hosted, and the
        /// dialog's return value is not checked here.
        /// </summary>
        void PerformEdit()
        {
            var dlg = new EditDialogAction();
            dlg.DataContext = SelectedAction;
            SelectedAction.StartEdit();
            Parent.HelperService.HostDialog(dlg);
        }

        void PerformRemove()
        {
            if (SelectedAction == null)
                return;

            var action = SelectedAction.GetAction();
            var index = Actions.IndexOf(SelectedAction);
            Actions.RemoveAt(index);

            // The selection moves to the next item in the same position, or to the last item when
            // the removed one was at the end. An empty list leaves index at -1 and leaves the
            // selection cleared.
            if (index >= Actions.Count)
                index -= 1;
            SelectedAction = index >= 0 ? Actions[index] : null;

            // An action that was never stored has nothing to delete, so it simply disappears from
            // GetActions.
            if (action.State == MgmtChangeState.New)
                return;

            // The model has already left Actions, so the action is reported only through
            // m_deletedActions.
            action.State = MgmtChangeState.Deleted;
            m_deletedActions.Add(action);
        }

        /// <summary>
        /// Call after the parent's script text changes, so bindings re-read ScriptFunctions. The
        /// property has no backing value of its own to raise a change from.
        /// </summary>
        public void ScriptChanged()
        {
            RaisePropertyChanged(() => ScriptFunctions);
        }

        /// <summary>
        /// Parses the script with the DevExpress JavaScript parser on every read, without caching.
        /// Null or whitespace scripts, and any exception during parsing, yield an empty sequence.
        /// </summary>
        public IEnumerable<string> ScriptFunctions
        {
            get
            {
                var script = Parent.Script;
                if (!string.IsNullOrWhiteSpace(script))
                {
                    try
                    {
                        List<string> functions = new List<string>();
                        JavaScriptParser parser = new JavaScriptParser();
                        var reader = new SourceStringReader(script);

                        // Only the first child and its siblings are visited, so nested functions
                        // are not listed.
                        var item = parser.Parse(reader).FirstChild;
                        while (item != null)
                        {
                            if (item is DevExpress.CodeParser.Method)
                            {
                                var method = item as DevExpress.CodeParser.Method;
                                // Only parameterless functions qualify. For a script declaring
                                // "function a(){}" and "function b(x){}", the result is just "a".
                                if (method.ParameterCount == 0)
                                    functions.Add(method.Name);
                            }
                            item = item.NextSibling;
                        }
                        return functions;
                    }
                    catch { }
                }
                return Array.Empty<string>();
            }
        }
    }
}
