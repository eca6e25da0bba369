/*
 * Two context-menu wrappers around an ERPViewAction and a TableViewModel. DialogContextMenuAction
 * chooses its behaviour by ActionType: DELETE and DESTROY go straight to DoDelete or DoDestroy,
 * and every other type opens the edit dialog asynchronously for the model's active version of the
 * action. DirectScanContextMenuAction instead hands the action itself to DirectScan. Both show
 * ContextMenuDisplayName when it has non-whitespace text and fall back to DisplayName. Both also
 * build a new DelegateCommand on each read of Command.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Context menu action for an ERPAction in WPF context menus
    /// </summary>
    internal class DialogContextMenuAction : ContextMenuAction
    {
        private TableViewModel model;
        private ERPViewAction action;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="action">the ERPAction for which to create the context-menu action</param>
        /// <param name="model">the table view-model in which the ERPAction is used</param>
        public DialogContextMenuAction(ERPViewAction action, TableViewModel model)
        {
            this.model = model;
            this.action = action;
        }

        public override string Name
        {
            get
            {
                // Example: a ContextMenuDisplayName of "  " is whitespace only, so DisplayName is
                // shown instead.
                if (!string.IsNullOrWhiteSpace(action.ContextMenuDisplayName))
                    return action.ContextMenuDisplayName;

                return action.DisplayName;
            }
        }

        public override bool NeedsEntry
        {
            get
            {
                // True only for the twelve listed types; any other ActionType reports false.
                return  action.ActionType == ERPActionType.SHOW_DIALOG || 
                    action.ActionType == ERPActionType.SCAN_EDIT || 
                    action.ActionType == ERPActionType.DRAW_EDIT ||
                    action.ActionType == ERPActionType.PAC_EDIT ||
                    action.ActionType == ERPActionType.AVDATA_EDIT ||
                    action.ActionType == ERPActionType.DRAW ||
                    action.ActionType == ERPActionType.PAC ||
                    action.ActionType == ERPActionType.AVDATA ||
                    action.ActionType == ERPActionType.DMS_SEARCH_AND_SET ||
                    action.ActionType == ERPActionType.DELETE ||
                    action.ActionType == ERPActionType.SCAN_DIRECT ||
                    action.ActionType == ERPActionType.DESTROY;
            }
        }

        public override ICommand<object> Command
        {
            get
            {
                return new DelegateCommand<object>((a) => {
                    // The branch order matches the can-execute delegate below, so each type is run
                    // and checked against the same pair of model methods. Execution takes
                    // GetEntities with UseWholeView, while the check reads SelectedEntities.
                    if(action.ActionType == ERPActionType.DELETE)
                        model.DoDelete(model.GetEntities(action.UseWholeView));
                    else if(action.ActionType == ERPActionType.DESTROY)
                        model.DoDestroy(model.GetEntities(action.UseWholeView));
                    else
                        model.DoEditDialogAsync(model.GetActiveViewAction(action), model.GetEntities(action.UseWholeView));
                }, a =>
                {
                    if (action.ActionType == ERPActionType.DELETE)
                        return model.CanDelete(model.SelectedEntities.ToArray());
                    else if(action.ActionType == ERPActionType.DESTROY)
                        return model.CanDestroy(model.SelectedEntities.ToArray());

                    // Reached for every type other than DELETE and DESTROY, including SCAN_DIRECT
                    // when this class wraps such an action.
                    return model.CanEditDialog(model.GetActiveViewAction(action), model.SelectedEntities.ToArray());
                });
            }
        }

        public override string IconName
        {
            get
            {
                return action.IconName;
            }
        }
    }

    /// <summary>
    /// Context menu action for an ERPAction of type SCAN_DIRECT in WPF context menus
    /// </summary>
    internal class DirectScanContextMenuAction : ContextMenuAction
    {
        private TableViewModel model;
        private ERPViewAction action;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="action">the ERPAction for which to create the context-menu action</param>
        /// <param name="model">the table view-model in which the ERPAction is used</param>
        public DirectScanContextMenuAction(ERPViewAction action, TableViewModel model)
        {
            this.model = model;
            this.action = action;
        }

        public override ICommand<object> Command
        {
            get
            {
                return new DelegateCommand<object>((a) => {
                    // No entity list is gathered here; the whole ERPViewAction goes to the model.
                    model.DirectScan(action);
                }, a =>
                {
                    return model.CanDirectScan(action);
                });
            }
        }

        public override string IconName
        {
            get
            {
                return action.IconName;
            }
        }

        public override string Name
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(action.ContextMenuDisplayName))
                    return action.ContextMenuDisplayName;

                return action.DisplayName;
            }
        }

        public override bool NeedsEntry
        {
            get
            {
                // Nothing in the constructor checks the type, so this class can wrap other action
                // types, which then report false.
                if (action.ActionType == ERPActionType.SCAN_DIRECT)
                    return true;
                else
                    return false;
            }
        }
    }

}
