/*
 * Resolves the standard dialog actions (previous, next, new, save, save-and-new, save-and-close,
 * scan) from a configured action array, and separates out the actions that are not standard. Each
 * getter returns the first configured action with its name. If the array is null or has no such
 * entry, it builds a default whose DisplayName is a localization key and whose Function is null.
 * Getters are independent, so callers can pass the same array to each of them and to
 * GetAdditionalActions to split it into standard and extra actions.
 */
using MelnoTec.ERP.Connection;
using System;
using System.Linq;
using System.Security.Policy;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class DialogActionHelper
    {
        // The names of the standard actions as the dialog designer uses them.
        public const string CommandDlgPrev = ActionNames.GetPrev;
        public const string CommandDlgNext = ActionNames.GetNext;
        public const string CommandDlgNewCurrent = ActionNames.New;
        public const string CommandDlgSaveCurrent = ActionNames.Save;
        public const string CommandDlgSaveNew = ActionNames.SaveNew;
        public const string CommandDlgSaveClose = ActionNames.SaveClose;
        public const string CommandDlgScan = ActionNames.Scan;

        /// <summary>
        /// GetAdditionalActions filters against this list, so it must hold every name that has a
        /// getter above; otherwise that action would be returned both as a standard and as an
        /// additional action.
        /// </summary>
        public static readonly string[] IntActionNames = new string[] {
            ActionNames.GetPrev, ActionNames.GetNext, ActionNames.New,
            ActionNames.Save, ActionNames.SaveNew, ActionNames.SaveClose,
            ActionNames.Scan
        };

        public static ERPDialogAction GetPrevAction(ERPDialogAction[] actions)
        {
            // With duplicate names the first match wins. The fallback is a new instance on every
            // call, so changes made to a returned default are not kept between calls.
            return actions?.FirstOrDefault(a => a.Name == ActionNames.GetPrev) ?? new ERPDialogAction()
            {
                Name = ActionNames.GetPrev,
                DisplayName = "ERP.Action.GetPrevDisplay",
                IconName = "Action_GetPrevious",
                ShowInToolbar = true,
                ExportAction = false,
                CloseDialog = false,
                Function = null
            };
        }

        public static ERPDialogAction GetNextAction(ERPDialogAction[] actions)
        {
            return actions?.FirstOrDefault(a => a.Name == ActionNames.GetNext) ?? new ERPDialogAction()
            {
                Name = ActionNames.GetNext,
                DisplayName = "ERP.Action.GetNextDisplay",
                IconName = "Action_GetNext",
                ShowInToolbar = true,
                ExportAction = false,
                CloseDialog = false,
                Function = null
            };
        }

        public static ERPDialogAction GetNewAction(ERPDialogAction[] actions)
        {
            // Unlike the default Save and Scan actions, the default New action closes the dialog
            // (CloseDialog = true). The default save-and-close action is the only other one that
            // does.
            return actions?.FirstOrDefault(a => a.Name == ActionNames.New) ?? new ERPDialogAction()
            {
                Name = ActionNames.New,
                DisplayName = "ERP.Action.NewDisplay",
                IconName = "MelnoTec_Button_New_blueA.ico",
                ShowInToolbar = true,
                ExportAction = false,
                CloseDialog = true,
                Function = null
            };
        }

        public static ERPDialogAction GetSaveAction(ERPDialogAction[] actions)
        {
            return actions?.FirstOrDefault(a => a.Name == ActionNames.Save) ?? new ERPDialogAction()
            {
                Name = ActionNames.Save,
                DisplayName = "ERP.Action.SaveDisplay",
                IconName = "SaveDisk",
                ShowInToolbar = true,
                ExportAction = false,
                CloseDialog = false,
                Function = null
            };
        }

        public static ERPDialogAction GetSaveAndNewAction(ERPDialogAction[] actions)
        {
            return actions?.FirstOrDefault(a => a.Name == ActionNames.SaveNew) ?? new ERPDialogAction()
            {
                Name = ActionNames.SaveNew,
                DisplayName = "ERP.Action.SaveAndNewDisplay",
                IconName = "SaveDisk",
                ShowInToolbar = true,
                ExportAction = false,
                CloseDialog = false,
                Function = null
            };
        }

        public static ERPDialogAction GetSaveAndCloseAction(ERPDialogAction[] actions)
        {
            // Both this action and New default to CloseDialog = true, while the default Save and
            // Save-and-new leave the dialog open.
            return actions?.FirstOrDefault(a => a.Name == ActionNames.SaveClose) ?? new ERPDialogAction()
            {
                Name = ActionNames.SaveClose,
                DisplayName = "ERP.Action.SaveAndCloseDisplay",
                IconName = "SaveDisk",
                ShowInToolbar = true,
                ExportAction = false,
                CloseDialog = true,
                Function = null
            };
        }

        public static ERPDialogAction GetScanAction(ERPDialogAction[] actions)
        {
            return actions?.FirstOrDefault(a => a.Name == ActionNames.Scan) ?? new ERPDialogAction()
            {
                Name = ActionNames.Scan,
                DisplayName = "ERP.Action.ScanDisplay",
                IconName = "ICO_ActionScan",
                ShowInToolbar = true,
                ExportAction = false,
                CloseDialog = false,
                Function = null
            };
        }

        public static ERPDialogAction[] GetAdditionalActions(ERPDialogAction[] actions)
        {
            // Names are compared by exact, case-sensitive string equality, so an action named
            // "save" counts as additional. For example, {Save, "Print"} yields {"Print"}. An
            // action with a null name is kept, and a null array gives an empty array rather than
            // null.
            return actions?.Where(a => !IntActionNames.Contains(a.Name)).ToArray() ?? Array.Empty<ERPDialogAction>();            
        }
    }
}
