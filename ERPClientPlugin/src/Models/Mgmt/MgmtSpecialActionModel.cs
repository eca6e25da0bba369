/*
 * Models a view action whose Type label covers pivot, Gantt and Kanban. It turns off conditions,
 * selection use, dialog selection and default action config. While a dialog action is linked it
 * shows that action's icon, and it limits grouping and editing to pivot and Gantt.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    class MgmtSpecialActionModel : MgmtViewActionModelBase
    {
        private ERPActionType m_type;

        public MgmtSpecialActionModel(MgmtViewActionsModelBase parent, MgmtViewAction action)
            : base(parent, action)
        {
            m_type = action.ActionType;
            // Changing the icon is enabled only while no dialog action is linked, since IconName
            // then follows that action.
            ChangeIconCommand = new DelegateCommand(PerformChangeIcon, () => this.DialogAction == null);
            ShowDialogSelection = false;
            ShowDefaultActionConfig = false;
        }

        public override string IconName
        {
            get { return DialogAction != null ? DialogAction.IconName : base.IconName; }
            set { base.IconName = value; }
        }

        public override MgmtDialogAction DialogAction
        {
            get => base.DialogAction; set
            {
                if (base.DialogAction != value)
                {
                    base.DialogAction = value;
                    // IconName depends on DialogAction, so bindings to the icon are refreshed
                    // whenever the linked action changes.
                    RaisePropertyChanged(() => IconName);
                }
            }
        }

        public override bool HasCondition
        {
            get { return false; }
        }

        public override string Type
        {
            get
            {
                switch (m_type)
                {
                    case ERPActionType.ViewPivot: return tr._("Pivotansicht");
                    case ERPActionType.ViewGantt: return tr._("Gantt");
                    case ERPActionType.ViewKanban: return tr._("Kanban");
                }
                // Any other action type gets no label here.
                return null;
            }
        }

        public bool ShowUseSelection
        {
            get
            {
                return false;
            }
        }

        public bool UseSelection
        {
            get
            {
                return false;
            }
        }

        public override ERPActionType ActionType
        {
            get { return m_type; }
        }

        public override MgmtViewAction GetAction()
        {
            var ret = base.GetAction();
            // Stores the effective icon, which is the linked dialog action's icon when one is set.
            ret.IconName = this.IconName;
            return ret;
        }

        protected override bool IsGroupable
        {
            // Kanban actions are neither groupable nor editable.
            get { return m_type == ERPActionType.ViewPivot || m_type == ERPActionType.ViewGantt; }
        }

        public override bool CanEdit
        {
            get { return m_type == ERPActionType.ViewPivot || m_type == ERPActionType.ViewGantt; }
        }
    }
}
