/*
 * Builds the editable list of dialog view actions for one management table and the toolbar items
 * that add new actions, and tracks whether that list differs from what it started with. The
 * constructor fills the add menu, loads the incoming actions, and records their names in order.
 * Adding and editing open an EditViewDialogAction through the grandparent's helper service.
 * Removing an action moves the selection and clears references to the removed action. Callers read
 * the result through GetActions and HasChanges, and every command is disabled while the parent
 * config is read-only.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.SME.SharedTypes;
using DevExpress.Xpf.Bars;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    class MgmtDialogViewActionsModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Holds the semicolon-joined names of the loaded actions, in load order. HasChanges
        /// compares the current names against it, so adding, removing, renaming or reordering all
        /// count as changes; for example "A;B" becomes "B;A" after a move.
        /// </summary>
        private string m_actionOrder;

        public MgmtDialogViewActionsModel(ConfigModelBase parent, FormsViewAction[] actions, MgmtTableWrapperBase table)
        {
            Parent = parent;
            Table = table.Clone();
            Actions = new ObservableBindingList<MgmtDialogViewActionModelBase>();
            AddActionItems = new ObservableBindingList<BarItem>();

            RemoveCommand = new DevExpress.Mvvm.DelegateCommand(PerformRemove, CanRemove);
            EditCommand = new DevExpress.Mvvm.DelegateCommand(PerformEdit, CanEdit);

            // Each button builds a new action model of its type only when clicked. These plain
            // types can be added any number of times while the dialog is not read-only.
            AddActionItems.Add(new BarButtonItem() { Content = "DB_Delete", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.Delete)), CanPerformAddAction) });
            AddActionItems.Add(new BarButtonItem() { Content = "DB_Select", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.Select)), CanPerformAddAction) });
            AddActionItems.Add(new BarButtonItem() { Content = "DB_GetNextNumber", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.GetNextNumber)), CanPerformAddAction) });
            AddActionItems.Add(new BarButtonItem() { Content = "DB_Print", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.Report)), CanPerformAddAction) });

            // The e-mail and SMS buttons are offered only when the server configuration has no
            // EMailOnEvent or SMSOnEvent key.
            if (!Parent.ElementCache.Addon.ERPConnection.ServerConfiguration.ContainsKey("EMailOnEvent"))
            {
                AddActionItems.Add(new BarButtonItem() { Content = "DB_SendEMail", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.SendEMail)), CanPerformAddAction) });
            }
            if (!Parent.ElementCache.Addon.ERPConnection.ServerConfiguration.ContainsKey("SMSOnEvent"))
            {
                AddActionItems.Add(new BarButtonItem() { Content = "DB_SendSMS", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.SendSMS)), CanPerformAddAction) });
            }

            // Prompt and Progress exclude each other, so once either one exists neither button can
            // execute. Prompt gets the default name "DB_Title" and Progress gets "DB_Progress".
            // PromptRow may exist at most once and has no default name, so its name always comes
            // from its display name.
            AddActionItems.Add(new BarButtonItem() { Content = "DB_Prompt", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.Prompt), "DB_Title"), () => { return !IsReadOnly && Actions.All(a => a.ActionType != MelnoTec.ERP.Connection.ERPActionType.Prompt && a.ActionType != MelnoTec.ERP.Connection.ERPActionType.Progress); }) });
            AddActionItems.Add(new BarButtonItem() { Content = "DB_PromptRow", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.PromptRow), null), () => { return !IsReadOnly && Actions.All(a => a.ActionType != MelnoTec.ERP.Connection.ERPActionType.PromptRow); }) });
            AddActionItems.Add(new BarButtonItem() { Content = "DB_Progress", Command = new DevExpress.Mvvm.DelegateCommand(() => PerformAddAction(new MgmtDialogViewActionModel(this, MelnoTec.ERP.Connection.ERPActionType.Progress), "DB_Progress"), () => { return !IsReadOnly && Actions.All(a => a.ActionType != MelnoTec.ERP.Connection.ERPActionType.Prompt && a.ActionType != MelnoTec.ERP.Connection.ERPActionType.Progress); }) });

            if (actions != null)
            {
                // Only allowed actions of the nine listed types are loaded. Any other action is
                // dropped and never returned by GetActions.
                foreach (var action in actions.Where(a => a.IsAllowed))
                {
                    if (action.ActionType == MelnoTec.ERP.Connection.ERPActionType.Delete ||
                        action.ActionType == MelnoTec.ERP.Connection.ERPActionType.Select ||
                        action.ActionType == MelnoTec.ERP.Connection.ERPActionType.GetNextNumber ||
                        action.ActionType == MelnoTec.ERP.Connection.ERPActionType.Report ||
                        action.ActionType == MelnoTec.ERP.Connection.ERPActionType.SendEMail ||
                        action.ActionType == MelnoTec.ERP.Connection.ERPActionType.SendSMS ||
                        action.ActionType == MelnoTec.ERP.Connection.ERPActionType.Prompt ||
                        action.ActionType == MelnoTec.ERP.Connection.ERPActionType.PromptRow ||
                        action.ActionType == MelnoTec.ERP.Connection.ERPActionType.Progress)
                    {
                        Actions.Add(new MgmtDialogViewActionModel(this, action));
                    }
                }
            }

            // The snapshot is taken after loading, so loading itself does not count as a change.
            m_actionOrder = string.Join(";", Actions.Select(a => a.Name));
            // Add, Remove, Replace and Move re-raise the "Actions" property, while a Reset does
            // not.
            Actions.CollectionChanged += (s, a) =>
            {
                if (a.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                  a.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ||
                  a.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace ||
                  a.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Move)
                    RaisePropertyChanged("Actions");
            };
        }

        public bool IsReadOnly
        {
            get { return Parent.IsReadOnly; }
        }

        public ConfigModelBase Parent { get; private set; }

        public ERPDataInfo DataInfo
        {
            get { return Parent.DataInfo; }
        }

        public MgmtTableWrapperBase Table { get; private set; }

        public DevExpress.Mvvm.DelegateCommand EditCommand { get; set; }
        public DevExpress.Mvvm.DelegateCommand RemoveCommand { get; set; }

        /// <summary>
        /// Returns, in the current list order, what each model's GetAction yields, skipping null
        /// results.
        /// </summary>
        public IEnumerable<FormsViewAction> GetActions()
        {
            return Actions.Select(a => a.GetAction()).Where(a => a != null).ToArray();
        }

        /// <summary>
        /// True when the order or the set of names differs from the snapshot, or when any single
        /// action reports its own changes.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (m_actionOrder != string.Join(";", Actions.Select(a => a.Name)))
                    return true;
                return Actions.Any(a => a.HasChanges);
            }
        }

        /// <summary>
        /// In the shown code the constructor always adds at least seven items, so this is true
        /// after construction.
        /// </summary>
        public bool CanAddAction { get { return AddActionItems.Count > 0; } }

        public ObservableBindingList<BarItem> AddActionItems { get { return GetValue<ObservableBindingList<BarItem>>(); } set { SetValue(value); } }
        public ObservableBindingList<MgmtDialogViewActionModelBase> Actions { get { return GetValue<ObservableBindingList<MgmtDialogViewActionModelBase>>(); } set { SetValue(value); } }
        public MgmtDialogViewActionModelBase SelectedAction { get { return GetValue<MgmtDialogViewActionModelBase>(); } set { SetValue(value); } }

        /// <summary>
        /// Shows the dialog for the new model; a null dialog result counts as cancel, and on cancel
        /// the list is left as it was. On OK the default name is used if no action already has it.
        /// Otherwise DBNameHelper.ConvertName derives a name from the display name and the existing
        /// names. For example, if an action named "DB_Title" already exists, a new prompt is named
        /// from its display name instead. The model is then added and selected.
        /// </summary>
        private void PerformAddAction(MgmtDialogViewActionModelBase model, string defaultActionName = null)
        {
            Func<MgmtDialogViewActionModelBase, bool> check = (a) => { return a.Name == defaultActionName; };

            var dialog = new EditViewDialogAction() { DataContext = model };
            if (Parent.Parent.HelperService.HostDialog(dialog).GetValueOrDefault())
            {
                if (defaultActionName != null && !Actions.Any(check))
                {
                    model.SetActionName(defaultActionName);
                }
                else
                {
                    model.SetActionName(DBNameHelper.ConvertName(model.DisplayName, Actions.Select(a => a.Name).ToArray()));
                }
                Actions.Add(model);
                SelectedAction = model;
                RaisePropertyChanged("Actions");
            }
        }

        private void PerformRemove()
        {
            if (SelectedAction == null)
                return;
            // The name is taken before removal so that actions pointing at the removed one can be
            // found afterwards.
            var name = SelectedAction.Name;
            int ix = Actions.IndexOf(SelectedAction);
            if (ix < 0)
                return;
            // After removal the selection moves to the item now at the same index, or to the
            // previous one when the last item was removed; with an empty list the selection is
            // cleared.
            Actions.RemoveAt(ix);
            if (ix >= Actions.Count)
                ix--;
            SelectedAction = ix >= 0 ? Actions[ix] : null;
            // Any action whose ParentName referred to the removed action is detached by setting
            // ParentName to null, so no reference to the vanished name is left.
            foreach (var action in Actions)
            {
                if (action.ParentName == name)
                    action.ParentName = null;
            }

            // Raised again after the ParentName updates, which the collection event alone does not
            // report.
            RaisePropertyChanged("Actions");
        }

        private bool CanRemove()
        {
            return !IsReadOnly && SelectedAction != null;
        }

        private bool CanPerformAddAction()
        {
            return !IsReadOnly;
        }

        /// <summary>
        /// StartEdit is called on the selected model before the dialog opens. On OK the "Actions"
        /// property is re-raised; on cancel nothing is raised here.
        /// </summary>
        private void PerformEdit()
        {
            if (SelectedAction == null)
                return;

            var dialog = new EditViewDialogAction() { DataContext = SelectedAction };
            SelectedAction.StartEdit();
            if (Parent.Parent.HelperService.HostDialog(dialog).GetValueOrDefault())
            {
                RaisePropertyChanged("Actions");
            }
        }

        private bool CanEdit()
        {
            return !IsReadOnly && SelectedAction != null;
        }
    }
}
