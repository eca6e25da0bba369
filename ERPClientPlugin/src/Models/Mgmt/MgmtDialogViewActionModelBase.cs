/*
 * Abstract view model for editing one view action in a management dialog, either an existing
 * FormsViewAction or a new one. The constructor copies the action's values into bindable
 * properties through UpdateData, and GetAction writes them back into a clone or a fresh
 * FormsViewAction. StartEdit snapshots the state so that Cancel can restore it, and Save and
 * Cancel close the hosting window through its DialogResult. HasChanges compares each edited
 * property with the wrapped action. Table and DataInfo come from Parent, which must therefore be
 * set before UpdateData runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using DevExpress.Mvvm;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    internal abstract class MgmtDialogViewActionModelBase : ViewModelBase, IViewDialogActionModel
    {
        /// <summary>
        /// Cached result of TableDataInfo; built once from Parent.Table on first read and not
        /// rebuilt afterwards.
        /// </summary>
        private ERPDataInfo m_dataInfo;
        /// <summary>
        /// Snapshot taken by StartEdit; if StartEdit was never called it stays null, and Cancel
        /// then falls into the new-action defaults of UpdateData.
        /// </summary>
        private FormsViewAction m_backup;
        /// <summary>
        /// Name for a new action while Action is null; Name falls back to it and GetAction copies
        /// it into the created action.
        /// </summary>
        private string m_actionName;

        public abstract string Type { get; }
        public abstract ERPActionType ActionType { get; }
        public abstract bool HasDialogActions { get; }

        protected MgmtDialogViewActionModelBase(MgmtDialogViewActionsModel parent, FormsViewAction action)
        {
            Action = action;
            Parent = parent;

            // Parent must be assigned first because UpdateData reads Table, which goes through
            // Parent.Table; as a virtual call from the constructor, an override runs before the
            // subclass constructor body.
            UpdateData(action);

            ChangeIconCommand = new DelegateCommand(PerformChangeIcon);
            CancelCommand = new DelegateCommand(PerformCancel);
            // Save is enabled only while CanSave sees a non-blank DisplayName.
            SaveCommand = new DelegateCommand(PerformSave, CanSave);

            // Default
            ShowDialogSelection = true;
            // These visibility flags are virtual, so subclasses can fix them to other values
            // regardless of these defaults.
            ShowContextMenuConfig = false;
            ShowDefaultActionConfig = false;
            ShowDialogActions = true;
            ShowToolbarConfig = true;
            ShowFilterEditor = false;

            CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);
        }

        public MgmtDialogViewActionsModel Parent { get; private set; }

        protected ISMEHelperService HelperService
        {
            get { return GetService<ISMEHelperService>(); }
        }

        protected FormsViewAction Action { get; private set; }

        public DelegateCommand CopyInternalNameCommand { get; private set; }
        public string Name
        {
            // Uses the wrapped action's stored name and falls back to the name given by
            // SetActionName when there is no action or its name is null.
            get { return Action?.ActionName ?? m_actionName; }
        }

        public void SetActionName(string name)
        {
            m_actionName = name;
        }

        /// <summary>
        /// A new action (Action is null) always counts as changed; otherwise any single differing
        /// property returns true.
        /// </summary>
        public virtual bool HasChanges
        {
            get
            {
                if (Action == null)
                {
                    return true;
                }

                if (DisplayName != Action.DisplayName)
                {
                    return true;
                }

                if (ActionParameter != Action.ActionParameter)
                {
                    return true;
                }

                // Reads the stored icon value directly rather than through the virtual IconName,
                // so a subclass override of the getter does not affect the comparison.
                if (GetValue<string>(nameof(IconName)) != Action.IconName)
                {
                    return true;
                }

                if (Condition != Action.Condition)
                {
                    return true;
                }

                if (AvailableExpression != Action.AvailableExpression)
                {
                    return true;
                }

                if (DialogAction?.Name != Action.DialogAction)
                {
                    return true;
                }

                if (ContextMenuDisplayName != Action.ContextMenuDisplayName)
                {
                    return true;
                }

                if (ShowInToolbar != Action.ShowInToolbar)
                {
                    return true;
                }

                if (ShowInContextMenu != Action.ShowInContextMenu)
                {
                    return true;
                }

                if (IsDefault != Action.IsDefault)
                {
                    return true;
                }

                if (IsAllowed != Action.IsAllowed)
                {
                    return true;
                }

                // Catches the case where the action names a dialog but no dialog is selected, e.g.
                // DialogName "Orders" with an empty selection.
                if (Dialog.Dialog == null && !string.IsNullOrEmpty(Action.DialogName))
                {
                    return true;
                }

                if (Dialog.Dialog?.Name != Action.DialogName)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Guards the copy, since there is nothing useful to put on the clipboard without a name.
        /// </summary>
        private bool CanCopyInternalName()
        {
            return !string.IsNullOrEmpty(Name);
        }

        private void DoCopyInternalName()
        {
            try
            {
                // Clipboard access can throw when the clipboard is held elsewhere; the error is
                // only logged, so the command fails quietly.
                Clipboard.SetText(Name);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// With a null action it sets the defaults for a new action (empty dialog selection, shown
        /// in toolbar and context menu, allowed); all other properties keep their current values.
        /// </summary>
        protected virtual void UpdateData(FormsViewAction action)
        {
            if (action == null)
            {
                Dialog = new DialogSelectionHelper(true, true);
                ShowInToolbar = true;
                ShowInContextMenu = true;
                IsAllowed = true;
                return;
            }

            DisplayName = action.DisplayName;
            // Writes the backing value directly, bypassing a possible override of IconName.
            SetValue(action.IconName, nameof(IconName));
            Condition = action.Condition;
            AvailableExpression = action.AvailableExpression;
            ContextMenuDisplayName = action.ContextMenuDisplayName;
            ShowInToolbar = action.ShowInToolbar;
            ShowInContextMenu = action.ShowInContextMenu;
            IsDefault = action.IsDefault;
            IsAllowed = action.IsAllowed;
            ActionParameter = action.ActionParameter;

            MgmtDialog dialog = null;
            if (!string.IsNullOrWhiteSpace(action.DialogName))
            {
                // The dialog is found by exact name among the table's dialogs; a blank name or no
                // match leads to the empty selection below.
                dialog = Table.Dialogs.FirstOrDefault(a => a.Name == action.DialogName);
            }

            if (dialog != null)
            {
                Dialog = new DialogSelectionHelper(dialog);
            }
            else
            {
                Dialog = new DialogSelectionHelper(true, true);
            }

            // Matches the stored dialog action name against DialogActions; if that list is null or
            // holds no match, DialogAction becomes null.
            DialogAction = DialogActions?.FirstOrDefault(a => a.Name == action.DialogAction);
        }

        public virtual MgmtTableWrapperBase Table
        {
            get { return Parent.Table; }
        }

        /// <summary>
        /// The attribute rejects empty names for validation display, while CanSave additionally
        /// rejects whitespace-only names.
        /// </summary>
        [Required (AllowEmptyStrings = false, ErrorMessage = "Der Name darf nicht leer sein.")]
        public string DisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ActionParameter
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public virtual string IconName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public DelegateCommand ChangeIconCommand
        {
            get { return GetValue<DelegateCommand>(); }
            protected set { SetValue(value); }
        }

        public DelegateCommand SaveCommand
        {
            get { return GetValue<DelegateCommand>(); }
            set { SetValue(value); }
        }

        public DelegateCommand CancelCommand
        {
            get { return GetValue<DelegateCommand>(); }
            set { SetValue(value); }
        }

        public virtual bool ShowDialogSelection
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public virtual bool ShowContextMenuConfig
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public virtual bool ShowToolbarConfig
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public virtual bool ShowDefaultActionConfig
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public virtual bool ShowFilterEditor
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool ShowDialogActions
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Comes from the grandparent model, unlike TableDataInfo, which is built from this table.
        /// </summary>
        public ERPDataInfo DataInfo
        {
            get { return Parent.Parent.DataInfo; }
        }

        public DelegateCommand ResetScanProfileCommand { get; private set; }
       
        public virtual bool HasCondition { get { return false; } }

        public string Condition
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string AvailableExpression
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public virtual MgmtDialogAction DialogAction
        {
            get { return GetValue<MgmtDialogAction>(); }
            set { SetValue(value); }
        }

        public IEnumerable<MgmtDialogAction> DialogActions
        {
            get { return GetValue<IEnumerable<MgmtDialogAction>>(); }
            set { SetValue(value); }
        }

        public string ContextMenuDisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool ShowInToolbar
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool ShowInContextMenu
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsAllowed
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsDefault
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }      

        public virtual DialogSelectionHelper Dialog
        {
            get { return GetValue<DialogSelectionHelper>(); }
            set { SetValue(value); }
        }
        
        public string ParentName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Cloning keeps any fields this model does not edit; a new action gets the name from
        /// SetActionName. Every edited property is then written over, so the IsAllowed default
        /// below is replaced by the current value.
        /// </summary>
        public virtual FormsViewAction GetAction()
        {
            FormsViewAction action;

            if (Action != null)
            {
                action = Action.Clone();
            }
            else
            {
                // create new action
                action = new FormsViewAction();
                action.ActionName = m_actionName;
                action.IsAllowed = true;
            }

            action.AvailableExpression = AvailableExpression;
            action.DisplayName = DisplayName;
            // Stores the raw backing value so that what is saved matches what HasChanges compares.
            action.IconName = GetValue<string>(nameof(IconName));
            action.Condition = Condition;
            // A missing selection yields a null DialogName.
            action.DialogName = Dialog?.Dialog?.Name;
            action.DialogAction = DialogAction?.Name;
            action.ContextMenuDisplayName = ContextMenuDisplayName;
            action.ShowInToolbar = ShowInToolbar;
            action.ShowInContextMenu = ShowInContextMenu;
            action.IsDefault = IsDefault;
            action.IsAllowed = IsAllowed;
            action.ActionParameter = ActionParameter;

            return action;
        }

        /// <summary>
        /// Built lazily on first access so the table metadata is only computed when something reads
        /// it.
        /// </summary>
        public ERPDataInfo TableDataInfo
        {
            get
            {
                if (m_dataInfo == null)
                {
                    m_dataInfo = ERPDataInfo.CreateFromTable(Parent.Table, true, null, true);
                }
                return m_dataInfo;
            }
        }

        /// <summary>
        /// Call before editing begins; GetAction returns a separate object, so later edits to the
        /// properties do not alter the snapshot.
        /// </summary>
        public void StartEdit()
        {
            m_backup = GetAction();
        }

        private bool CanSave()
        {
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only closes the window with a positive result; collecting the edited values through
        /// GetAction is left to whoever opened the dialog.
        /// </summary>
        private void PerformSave()
        {
            if (HelperService != null)
            {
                HelperService.CurrentWindow.DialogResult = true;
            }
        }

        private void PerformCancel()
        {
            // Restores the properties from the snapshot first, so the model shows the pre-edit
            // values after the dialog closes.
            UpdateData(m_backup);
            if (HelperService != null)
            {
                HelperService.CurrentWindow.DialogResult = false;
            }
        }

        protected void PerformChangeIcon()
        {
            var view = new IconNameSelection();
            var model = new IconNameSelectionModel(IconName, view, true);
            view.DataContext = model;

            // The icon changes only when the hosted dialog returns true; a null selection becomes
            // an empty string.
            if (HelperService.HostDialog(view) == true)
            {
                IconName = model.SelectedIconName ?? string.Empty;
            }
        }

        /// <summary>
        /// This model is never part of an action parent/child hierarchy.
        /// </summary>
        public bool IsActionParent { get { return false; } }
        public bool IsActionChild { get { return false; } }
    }
}
