/*
 * Holds the management-UI settings for one configured action and turns its stored action type into
 * UI flags, a type label and the list of dialog actions it can pick from. The constructor copies
 * the action type and an optional label postfix, then hides the dialog selection and
 * default-action config for a fixed set of types. Assigning a Dialog clears the selected
 * DialogAction and rebuilds DialogActions from that dialog's export actions; choosing a
 * DialogAction copies its icon. The visibility and selection properties read only the stored type,
 * plus the parent's whole-view support for ShowUseWholeView.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    /// <summary>
    /// ViewModel für Dialog-Aktionen im Management UI
    /// </summary>
    internal class MgmtDialogActionModel : MgmtViewActionModelBase
    {
        /// <summary>
        /// Copied once from the action in the constructor; every switch and comparison in this
        /// class reads this copy, not the action.
        /// </summary>
        private ERPActionType m_type;
        /// <summary>
        /// Optional text appended to the Type label; null or empty leaves the label unchanged.
        /// </summary>
        private string m_typePostfix;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="action"></param>
        public MgmtDialogActionModel(MgmtViewActionsModelBase parent, MgmtViewAction action, 
            ObservableCollection<MgmtScanProfile> scanProfiles = null,
            string typePostfix = null) : base(parent, action)
        {
            m_type = action.ActionType;
            m_typePostfix = typePostfix;

            // Only the listed types change the flags; any other type keeps whatever
            // ShowDialogSelection and ShowDefaultActionConfig the base class starts with.
            switch (m_type)
            {
                case ERPActionType.ExportOffice:
                case ERPActionType.PrintEnvelope:
                case ERPActionType.ExportZipEncrypted:
                case ERPActionType.ExportZipClear:
                case ERPActionType.RemoveFromMainGroup:
                case ERPActionType.XRechnungReceive:
                case ERPActionType.ParallelApproval:
                case ERPActionType.PaperApproval:
                case ERPActionType.Email:
                case ERPActionType.Mailworks:
                case ERPActionType.ExportOfficeMerger_044:
                case ERPActionType.TransferToDevice:
                case ERPActionType.PrintEnvelopeDialog:
                    ShowDialogSelection = false;
                    ShowDefaultActionConfig = false;
                    break;
            }
            
        }

        /// <summary>
        /// Der dazugehörige Dialog
        /// </summary>
        public override DialogSelectionHelper Dialog
        {
            get
            {
                return base.Dialog;
            }
            set
            {
                // The equality check skips the reset below when the same dialog is assigned again,
                // so an existing DialogAction selection survives a redundant assignment.
                if (Dialog != value)
                {
                    base.Dialog = value;
                    // Cleared before the list is rebuilt so no action from the previous dialog
                    // stays selected against the new one.
                    DialogAction = null;
                    UpdateActions();
                }
            }
        }

        /// <summary>
        /// Die dazugehörige Dialog-Aktion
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

                    // A null or icon-less action leaves IconName as it was, so clearing the
                    // selection does not reset the icon.
                    if (value != null && !String.IsNullOrEmpty(value.IconName))
                        IconName = value.IconName;
                }
            }
        }

        private void UpdateActions()
        {
            // Keeps only actions flagged as ExportAction whose names are not in
            // DialogActionHelper.IntActionNames; a missing dialog or action list yields an empty
            // array, never null.
            DialogActions = Dialog?.Dialog?.Actions?.Where(
                a => !DialogActionHelper.IntActionNames.Contains(a.Name) && a.ExportAction).ToArray()
                          ?? Array.Empty<MgmtDialogAction>();
        }

        /// <summary>
        /// Hat die Aktion eine Bedingung?
        /// </summary>
        public override Boolean HasCondition
        {
            get
            {
                // False only for the listed types; for example ExportZipEncrypted has no condition
                // while ExportZipClear does, and every unlisted type reports true.
                return m_type != ERPActionType.NewVersion &&
                       m_type != ERPActionType.ChangeState &&
                       m_type != ERPActionType.ExportZipEncrypted &&
                       m_type != ERPActionType.RemoveFromMainGroup &&
                       m_type != ERPActionType.PrintEnvelope &&
                       m_type != ERPActionType.ParallelApproval &&
                       m_type != ERPActionType.PaperApproval &&
                       m_type != ERPActionType.Email &&
                       m_type != ERPActionType.Mailworks && m_type != ERPActionType.TransferToDevice;
            }
        }

        /// <summary>
        /// Der Name des Typs
        /// </summary>
        public override String Type
        {
            get
            {
                String res = null;

                // Types without a case, such as None or Close, leave res null, so the postfix step
                // below is skipped and null is returned.
                switch (m_type)
                {
                    case ERPActionType.NewVersion:
                        res = tr._("Neue Version");
                        break;

                    case ERPActionType.CreateSerialDocument:
                        res = tr._("Serien-Dokumente erstellen");
                        break;

                    case ERPActionType.ExportOffice:
                        res = tr._("Export nach Dokumente DMS");
                        break;

                    case ERPActionType.PrintEnvelope:
                        res = tr._("Umschlag drucken");
                        break;

                    case ERPActionType.PrintEnvelopeDialog:
                        res = tr._("Umschlagdruck-Dialog");
                        break;

                    // Both ZIP variants share one label; the postfix is the only way to tell them
                    // apart in the UI.
                    case ERPActionType.ExportZipEncrypted:
                    case ERPActionType.ExportZipClear:
                        res = tr._("Export als ZIP");
                        break;

                    case ERPActionType.EBillRequest:
                        res = tr._("Rechnungsanforderung");
                        break;

                    case ERPActionType.ExportOfficeMerger:
                        res = tr._("Dokumente Merger");
                        break;

                    case ERPActionType.ParallelApproval:
                        res = tr._("Freigaberunde erstellen");
                        break;

                    case ERPActionType.PaperApproval:
                        res = tr._("Freigabe mit Archivexport");
                        break;

                    case ERPActionType.Email:
                        res = tr._("E-Mail senden");
                        break;

                    case ERPActionType.Mailworks:
                        res = tr._("Mailworks DMSStar");
                        break;

                    case ERPActionType.RemoveFromMainGroup:
                        res = tr._("Aus der Hauptgruppe entfernen");
                        break;

                    case ERPActionType.XRechnungReceive:
                        res = tr._("Receive XRechnung");
                        break;

                    case ERPActionType.ChangeState:
                        res = tr._("Statuswechsel ausführen");
                        break;

                    case ERPActionType.ExportOfficeMerger_044:
                        res = tr._("Dokumente Merger 044");
                        break;

                    case ERPActionType.TransferToDevice:
                        res = tr._("Transfer to device");
                        break;
                }

                // The postfix is added only when the type produced a label and the postfix is
                // non-empty.
                if (!String.IsNullOrEmpty(res) && !String.IsNullOrEmpty(m_typePostfix))
                    res = res + " (" + m_typePostfix;

                return res;
            }
        }

        /// <summary>
        /// Ob die "Selektion verwendet"-Checkbox angezeigt werden soll
        /// </summary>
        public Boolean ShowUseSelection
        {
            get
            {
                // Whole-view support forces the checkbox on; for example ExportOffice shows it
                // with or without whole-view support, while PrintEnvelope never reaches true here
                // because it is neither whole-view capable nor in the default branch.
                if (ShowUseWholeView)
                    return true;

                switch (m_type)
                {
                    case ERPActionType.None:
                    case ERPActionType.NewVersion:
                    case ERPActionType.PrintEnvelope:
                    case ERPActionType.ParallelApproval:
                    case ERPActionType.PaperApproval:
                    case ERPActionType.AttributeToFileName:
                    case ERPActionType.AttributeToFileNameCheckSearch:
                    case ERPActionType.AttributeToFileNameNoSearch:
                    case ERPActionType.Email:
                    case ERPActionType.ChangeState:
                    case ERPActionType.TransferToDevice:
                    case ERPActionType.PrintEnvelopeDialog:
                        return false;

                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Verwendet die Selektion oder nicht?
        /// </summary>
        public Boolean UseSelection
        {
            get
            {
                // Derived from the type alone; there is no stored value, so this reports a fixed
                // answer per type rather than a user choice.
                switch (m_type)
                {
                    case ERPActionType.CreateSerialDocument:
                    case ERPActionType.ExportOffice:
                    case ERPActionType.ExportZipClear:
                    case ERPActionType.ImportXmlInvoiceAttributes:
                    case ERPActionType.EBillRequest:
                    case ERPActionType.ShowInOtherView:
                    case ERPActionType.ExportOfficeMerger:
                    case ERPActionType.Close:
                    case ERPActionType.RemoveFromMainGroup:
                    case ERPActionType.XRechnungReceive:
                    case ERPActionType.Mailworks:
                    case ERPActionType.ExportOfficeMerger_044:
                    case ERPActionType.LoadVersions:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Ob die "Gesamte Ansicht verwenden"-Checkbox angezeigt werden soll
        /// </summary>
        public Boolean ShowUseWholeView
        {
            get
            {
                // When the parent does not support whole views, this returns false for every type,
                // and ShowUseSelection then falls back to its own switch.
                if (!Parent.IsWholeViewSupported)
                    return false;

                switch (m_type)
                {
                    case ERPActionType.ExportOfficeMerger:
                    case ERPActionType.CreateSerialDocument:
                    case ERPActionType.ExportOffice:
                    case ERPActionType.ExportZipClear:
                    case ERPActionType.ExportOfficeMerger_044:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Der Typ
        /// </summary>
        public override ERPActionType ActionType
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// Hat die Aktion eine Gruppierung?
        /// </summary>
        protected override bool IsGroupable
        {
            get
            {
                // Every dialog action is groupable regardless of type.
                return true;
            }
        }
    }
}
