/*
 * Orders the credentials in a permission grid with a custom sort. Rows of different credential
 * types are ordered by the type's integer value, higher values first. Among user rows, the default
 * DMS user is placed first. Every other pair is left unhandled, so the grid compares them itself.
 */
using System;
using System.Windows;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt
{
  /// <summary>
  /// Interaction logic for EditDMSPermissionConfigDlg.xaml
  /// </summary>
  public partial class EditDMSPermissionConfigDlg : Window
  {
    public EditDMSPermissionConfigDlg()
    {
      InitializeComponent();
    }
    private void gridControl_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
    {
      var gridControl = sender as GridControl;
      // Rows are looked up by list index. If either row is not a CredentialObjectWrapperBase, the
      // grid's own comparison applies.
      var cred1 = gridControl.GetRowByListIndex(e.ListSourceRowIndex1) as CredentialObjectWrapperBase;
      var cred2 = gridControl.GetRowByListIndex(e.ListSourceRowIndex2) as CredentialObjectWrapperBase;
      if (cred1 == null || cred2 == null)
        return;

      if (cred1.Type != cred2.Type)
      {
        // The order is reversed on purpose: when cred1 has type value 1 and cred2 has value 2, the
        // result is 2 - 1 = 1, so cred1 sorts after cred2.
        e.Result = (int)(cred2.Type) - (int)(cred1.Type);
        e.Handled = true;
      }
      else
      {
        if (cred1.Type == CredentialObjectType.User)
        {
          // Only applies when one of the two names matches the default user name, ignoring case.
          if (string.Equals(cred1.Name, Constants.DefaultDMSUserName, StringComparison.OrdinalIgnoreCase) || string.Equals(cred2.Name, Constants.DefaultDMSUserName, StringComparison.OrdinalIgnoreCase))
          {
            if (!string.Equals(cred1.Name, cred2.Name))
            {
              // Returns -1 when cred1 is the default user, so it comes before the other row.
              // Otherwise returns 1.
              e.Result = cred1.Name == Constants.DefaultDMSUserName ? -1 : 1;
              e.Handled = true;
            }
          }
        }
      }
    }
  }
}
