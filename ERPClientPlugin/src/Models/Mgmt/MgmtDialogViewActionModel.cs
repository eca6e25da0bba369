/*
 * Edits one action of a dialog view in the management UI, either a standard action built from an
 * ERPActionType or one loaded from a FormsViewAction. Both constructors store the type, wire
 * ChangeIconCommand and apply per-type flags in UpdateDialogParams. When a DialogAction is
 * selected, its icon replaces the model's own icon, so the icon command is disabled and IconName
 * change notifications are raised on each new selection. Assigning a Dialog clears the selected
 * DialogAction and rebuilds the list of selectable export actions. GetAction writes the type and
 * the effective icon back into the FormsViewAction built by the base class.
 */
using System;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    /// <summary>
    /// ViewModel für Dialog-Sicheransichts-Aktionen im Management UI
    /// </summary>
    internal class MgmtDialogViewActionModel : MgmtDialogViewActionModelBase
    {
        /// <summary>
        /// Set by whichever constructor runs; all type-dependent properties switch on this copy.
        /// </summary>
        private ERPActionType m_type;

        /// <summary>
        /// Konstruktor für Standard-Aktion
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="type"></param>
        public MgmtDialogViewActionModel(MgmtDialogViewActionsModel parent, ERPActionType type) : base(parent, null)
        {
            // No FormsViewAction is passed to the base here, so names and icon come from the
            // switch below; a type without a case keeps the base defaults for DisplayName,
            // IconName and ContextMenuDisplayName.
            m_type = type;

            // Email and Mailworks share the DMS_Mail icon and the "Email" context-menu name, and
            // ExportOffice and XRechnungReceive share DMS_BigBubusForm.
            switch (m_type)
            {
                case ERPActionType.NewVersion:
                    DisplayName = "Neue Version";
                    IconName = "DMS_NewVersion";
                    ContextMenuDisplayName = "Neue Version";
                    break;

                case ERPActionType.CreateSerialDocument:
                    DisplayName = "Serien-Dokumente";
                    IconName = "DMS_SerialDocument";
                    ContextMenuDisplayName = "Serien-Dokumente erstellen";
                    break;

                case ERPActionType.ExportOfficeMerger:
                    DisplayName = "Merger ausführen";
                    IconName = "DMS_OffsetDevice";
                    ContextMenuDisplayName = "Dokumente Merger";
                    break;

                case ERPActionType.EBillRequest:
                    DisplayName = "Rechnungsanforderung";
                    IconName = "DMS_EBillRequest";
                    ContextMenuDisplayName = "Rechnungsanforderung";
                    break;

                case ERPActionType.Email:
                    DisplayName = "Senden an...";
                    IconName = "DMS_Mail";
                    ContextMenuDisplayName = "Email";
                    break;

                case ERPActionType.Mailworks:
                    DisplayName = "Mailworks";
                    IconName = "DMS_Mail";
                    ContextMenuDisplayName = "Email";
                    break;

                case ERPActionType.ExportOffice:
                    DisplayName = "In DMSOffice exportieren";
                    IconName = "DMS_BigBubusForm";
                    ContextMenuDisplayName = "Export nach Dokumente DMS";
                    break;

                case ERPActionType.RemoveFromMainGroup:
                    DisplayName = "Aus der Hauptgruppe entfernen";
                    IconName = "Action_Remove";
                    ContextMenuDisplayName = "Aus der Hauptgruppe entfernen";
                    break;

                case ERPActionType.XRechnungReceive:
                    DisplayName = "XRechnung Empfang";
                    IconName = "DMS_BigBubusForm";
                    ContextMenuDisplayName = "Receive XRechnung";
                    break;
            }

            // Edit-Command anpassen
            ChangeIconCommand = new DelegateCommand(PerformChangeIcon,
                () => DialogAction == null);

            // Dialog-Parameter setzen
            UpdateDialogParams();
        }

        /// <summary>
        /// Konstruktor für Aktion aus Action
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="action"></param>
        public MgmtDialogViewActionModel(MgmtDialogViewActionsModel parent, FormsViewAction action)
            : base(parent, action)
        {
            // Display names and icon are left to the base class, which receives the action; only
            // the type is copied here. The icon command that follows can run only while no
            // DialogAction is selected, because IconName then returns the action's icon and an
            // edited base icon would not show.
            m_type = action.ActionType;

            // Edit-Command anpassen
            ChangeIconCommand = new DelegateCommand(PerformChangeIcon,
                () => DialogAction == null);

            // Dialog-Parameter setzen
            UpdateDialogParams();
        }

        /// <summary>
        /// Ob die "Selektion verwendet"-Checkbox angezeigt werden soll
        /// </summary>
        public Boolean ShowUseSelection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Verwendet die Selektion oder nicht?
        /// </summary>
        public Boolean UseSelection
        {
            get
            {
                return false;
            }
        }

        private void UpdateDialogParams()
        {
            // Only these three types change flags; the rest keep the base defaults, including
            // visible dialog selection and dialog actions.
            switch (m_type)
            {
                case ERPActionType.ExportOffice:
                    ShowDialogSelection = false;
                    ShowDialogActions = false;
                    ShowDefaultActionConfig = false;
                    break;

                case ERPActionType.RemoveFromMainGroup:
                    ShowDialogSelection = false;
                    ShowDialogActions = false;
                    // RemoveFromMainGroup is the only type here that also turns the filter editor
                    // on.
                    ShowFilterEditor = true;
                    ShowDefaultActionConfig = false;
                    break;

                case ERPActionType.XRechnungReceive:
                    ShowDialogSelection = false;
                    ShowDialogActions = false;
                    ShowDefaultActionConfig = false;
                    break;
            }
        }

        /// <summary>
        /// Das Icon
        /// </summary>
        public override String IconName
        {
            get
            {
                // A selected DialogAction takes precedence; with none selected the model's own
                // icon applies.
                return (DialogAction != null) ? DialogAction.IconName : base.IconName;
            }
            set
            {
                base.IconName = value;
            }
        }

        /// <summary>
        /// Der Dialog
        /// </summary>
        public override DialogSelectionHelper Dialog
        {
            get
            {
                return base.Dialog;
            }
            set
            {
                // Same reset order as in the action model: the old selection is dropped before the
                // action list is rebuilt from the new dialog.
                if (Dialog != value)
                {
                    base.Dialog = value;
                    DialogAction = null;
                    UpdateActions();
                }
            }
        }

        /// <summary>
        /// Die dazugehörige Dialogaktion
        /// </summary>
        public override MgmtDialogAction DialogAction
        {
            get
            {
                return base.DialogAction;
            }
            set
            {
                if (DialogAction != value)
                {
                    base.DialogAction = value;
                    // IconName is derived from DialogAction, so bindings must be told it changed
                    // whenever the selection changes.
                    RaisePropertyChanged(() => IconName);
                }
            }
        }

        /// <summary>
        /// Aktualisiert die verfügbaren Aktionen
        /// </summary>
        protected void UpdateActions()
        {
            // Keeps only ExportAction entries not named in DialogActionHelper.IntActionNames; a
            // null dialog, inner dialog or action list produces an empty array.
            DialogActions = Dialog?.Dialog?.Actions?.Where(
                    a => !DialogActionHelper.IntActionNames.Contains(a.Name) && a.ExportAction)
                .ToArray()
                          ?? Array.Empty<MgmtDialogAction>();
        }

        /// <summary>
        /// Gibt an ob der Dialog über Aktionen verfügt
        /// </summary>
        public override bool HasDialogActions
        {
            get
            {
                // False when actions are hidden by UpdateDialogParams, when the list is empty, or
                // when DialogActions is null.
                return ShowDialogActions && (DialogActions?.Any() ?? false);
            }
        }

        /// <summary>
        /// Hat die Aktion eine Bedingung?
        /// </summary>
        public override Boolean HasCondition
        {
            get
            {
                // Only NewVersion and RemoveFromMainGroup report no condition; every other type,
                // including types without a label, reports true.
                return m_type != ERPActionType.NewVersion && m_type != ERPActionType.RemoveFromMainGroup;
            }
        }

        /// <summary>
        /// Der Name des Typs
        /// </summary>
        public override String Type
        {
            get
            {
                switch (m_type)
                {
                    case ERPActionType.NewVersion:
                        return "Neue Version";

                    case ERPActionType.CreateSerialDocument:
                        return "Serien-Dokumente erstellen";

                    case ERPActionType.ExportOfficeMerger:
                        return "Dokumente Merger";

                    case ERPActionType.EBillRequest:
                        return "Rechnungsanforderung";

                    case ERPActionType.Email:
                        return "Email";

                    case ERPActionType.Mailworks:
                        return "Mailworks";

                    case ERPActionType.ExportOffice:
                        return "Export nach Dokumente DMS";

                    case ERPActionType.RemoveFromMainGroup:
                        return "Aus der Hauptgruppe entfernen";

                    case ERPActionType.XRechnungReceive:
                        return "Receive XRechnung";
                }

                // Any type not listed above has no label and yields null.
                return null;
            }
        }

        /// <summary>
        /// Der Typ
        /// </summary>
        public override ERPActionType ActionType => m_type;

        /// <summary>
        /// Ermittelt die FormsViewAction
        /// </summary>
        /// <returns></returns>
        public override FormsViewAction GetAction()
        {
            // The base class builds the FormsViewAction; this method then adjusts type and icon on
            // it.
            var action = base.GetAction();

            // The type is written only when no Action is held, as when the standard-action
            // constructor passed null to the base.
            if (Action == null)
                action.ActionType = m_type;
            // Always stores the effective icon, which is the selected DialogAction's icon when one
            // is set.
            action.IconName = IconName;

            return action;
        }
    }
}
