/*
 * A view-action model for editing, or linking new items to, the table that a reference field
 * points at. The field is found by matching the action's parameter against the column names of the
 * parent's table. If no field matches, the constructor stops early; Type and Table then stay null
 * and the action counts as a link action. GetAction fills the parameter, permission and action
 * type only when the action is new.
 */
#region Using Directives

using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using System;
using System.Linq;

#endregion

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    internal class MgmtEditRefActionModel : MgmtViewActionModelBase
    {
        private string m_type;
        private MgmtTableWrapperBase m_table;
        private string m_actionParam;
        private bool m_edit;

        public MgmtEditRefActionModel(MgmtViewActionsModelBase parent, MgmtViewAction action, bool edit)
            : base(parent, action)
        {
            // Only the first field whose ColumnName equals the action parameter is used.
            var field = parent.Table.Fields.FirstOrDefault(a => a.ColumnName == action.ActionParameter);
            if (field == null)
                return;

            m_edit = edit;
            m_table = field.ReferencedTable;
            m_actionParam = action.ActionParameter;
            m_type = edit
                ? tr._("Edit linked table items ({0})", field.DisplayName)
                : tr._("Link new items to table ({0})", field.DisplayName);

            // The selection dialog is offered only when the field names a referenced table id.
            ShowDialogSelection = field.ReferencedTableId != null;
        }

        public override bool HasCondition { get { return true; } }

        public override string Type { get { return m_type; } }

        /// <summary>
        /// Derived from the edit flag, so it always agrees with the type that GetAction writes for
        /// new actions.
        /// </summary>
        public override ERPActionType ActionType { get { return m_edit ? ERPActionType.TableRefEdit : ERPActionType.TableRefLink; } }

        public override MgmtTableWrapperBase Table { get { return m_table; } }

        public override MgmtViewAction GetAction()
        {
            var ret = base.GetAction();

            // If it is a new element, the values need to be set first
            if (Action == null)
            {
                ret.ActionParameter = m_actionParam;
                if (m_edit)
                {
                    // Each action type has its own permission, set together with it so the two
                    // always match.
                    ret.PermissionName = Constants.ActionRefEditPermission;
                    ret.ActionType = ERPActionType.TableRefEdit;
                }
                else
                {
                    ret.PermissionName = Constants.ActionRefLinkPermission;
                    ret.ActionType = ERPActionType.TableRefLink;
                }
            }

            return ret;
        }
    }
}
