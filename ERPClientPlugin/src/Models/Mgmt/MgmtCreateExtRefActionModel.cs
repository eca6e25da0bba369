/*
 * Describes a view action that creates an external reference for the field of the parent table
 * named by the action parameter. The constructor looks that field up; if no field matches, type,
 * table and parameter stay unset. The action's Table is the field's referenced table, and dialog
 * selection is offered only when the field has a referenced table id.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
  internal class MgmtCreateExtRefActionModel : MgmtViewActionModelBase
  {
    private string m_type;
    private MgmtTableWrapperBase m_table;
    private string m_actionParam;
    public MgmtCreateExtRefActionModel(MgmtViewActionsModelBase parent, MgmtViewAction action)
      : base(parent, action)
    {
      var field = parent.Table.Fields.FirstOrDefault(a => a.ColumnName == action.ActionParameter);
      if (field == null)
        return;
      m_table = field.ReferencedTable;
      m_actionParam = action.ActionParameter;
      m_type = tr._("externe Referenz für {0} erstellen", field.DisplayName);
      ShowDialogSelection = field.ReferencedTableId.HasValue;
    }

    public override string Type
    {
      get { return m_type; }
    }

    public override ERPActionType ActionType
    {
      get
      {
        return ERPActionType.CreateExtReference;
      }
    }

    public override MgmtTableWrapperBase Table
    {
      get
      {
        return m_table;
      }
    }

    public override MgmtViewAction GetAction()
    {
      MgmtViewAction result = base.GetAction();
      // Permission, parameter and action type are filled in only when no action is wrapped;
      // otherwise the base result is returned as it is.
      if (Action == null)
      {
        result.PermissionName = string.Empty;
        result.ActionParameter = m_actionParam;
        result.ActionType = ActionType;
      }

      return result;
    }
  }
}
