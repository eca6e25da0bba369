/*
 * Supplies two grid callbacks for the credential-rule editor: a custom sort for the rule rows, and
 * the value of an unbound three-state column. Both get the ERPCredRule behind a list-source row
 * index from entityGrid. The unbound column also reads InheritRules from the CredEditModel that is
 * the grid's data context.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Grid;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public partial class CredEdit : UserControl
    {
        public CredEdit()
        {
            InitializeComponent();
        }

        private void OnCredEditCustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            ERPCredRule lhs = this.entityGrid.GetRowByListIndex(e.ListSourceRowIndex1) as ERPCredRule;
            ERPCredRule rhs = this.entityGrid.GetRowByListIndex(e.ListSourceRowIndex2) as ERPCredRule;

            // When either row has no Object, e.Handled stays false, so the grid falls back to its
            // own ordering for that pair.
            if (lhs?.Object == null || rhs?.Object == null)
                return;

            if (lhs.Object.Type != rhs.Object.Type)
            {
                // The operands are swapped, so object types sort in descending order.
                e.Result = rhs.Object.Type.CompareTo(lhs.Object.Type);
            }
            else if (lhs.Object.Type == CredObjectType.System
                     && (string.Equals(lhs.Object.Name, "Default", StringComparison.OrdinalIgnoreCase) || string.Equals(rhs.Object.Name, "Default", StringComparison.OrdinalIgnoreCase))
                     && !string.Equals(lhs.Object.Name, rhs.Object.Name))
            {
                // Among System objects, a name equal to Default (ignoring case) sorts first: a
                // Default on the left gives -1 and a Default on the right gives 1.
                e.Result = string.Equals(lhs.Object.Name, "Default", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
            }
            else
            {
                e.Result = lhs.Object.Name.CompareTo(rhs.Object.Name);
            }

            e.Handled = true;
        }

        private void OnCredEditCustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (e.IsGetData)
            {
                ERPCredRule rule = this.entityGrid.GetRowByListIndex(e.ListSourceRowIndex) as ERPCredRule;
                CredEditModel model = this.entityGrid.DataContext as CredEditModel;
                if (rule != null && model != null)
                {
                    // The result is false when rules are not inherited or nothing is inherited. It
                    // is true when only inherited entries exist, and null (indeterminate) when a
                    // rule has both inherited entries and its own Allowed or Denied entries.
                    bool? permission = false;
                    if (model.InheritRules)
                    {
                        if (rule.InheritedAllowed.Any() || rule.InheritedDenied.Any())
                        {
                            if (rule.Allowed.Any() || rule.Denied.Any())
                            {
                                permission = null;
                            }
                            else
                            {
                                permission = true;
                            }
                        }
                    }

                    e.Value = permission;
                }
            }
        }
    }
}
