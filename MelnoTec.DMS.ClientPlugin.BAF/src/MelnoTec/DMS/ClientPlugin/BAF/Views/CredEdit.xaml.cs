/*
 * Code-behind for a credential rules grid. It supplies a custom sort for the rule object column
 * and computes an unbound inheritance column. Both handlers fetch rows from rulesGrid by list
 * index and cast them to BAFCredRule, and they do nothing when the cast fails.
 */
using System;
using System.Linq;
using System.Windows.Controls;

using DevExpress.Xpf.Grid;

using MelnoTec.BAF.Connection;

using MelnoTec.DMS.ClientPlugin.BAF.Models;



namespace MelnoTec.DMS.ClientPlugin.BAF.Views
{
    /// <summary>
    /// Interaktionslogik für CredEdit.xaml
    /// </summary>
    public partial class CredEdit : UserControl
    {
        public CredEdit()
        {
            InitializeComponent();
        }

        private void OnObjectSort(object sender, CustomColumnSortEventArgs e)
        {
            BAFCredRule ruleX = rulesGrid.GetRowByListIndex(e.ListSourceRowIndex1) as BAFCredRule;
            BAFCredRule ruleY = rulesGrid.GetRowByListIndex(e.ListSourceRowIndex2) as BAFCredRule;

            if (ruleX?.Object != null && ruleY?.Object != null)
            {
                // Objects of different types are ordered by the type's integer value, descending.
                // Within groups, "Administrators" in any letter case goes ahead of every other
                // group. All other pairs of the same type fall back to the name's default
                // CompareTo.
                if (ruleX.Object.Type != ruleY.Object.Type)
                    e.Result = (int)ruleY.Object.Type - (int)ruleX.Object.Type;   // sort reverted (user first)
                else if (ruleX.Object.Type == CredObjectType.Group
                    && (string.Equals(ruleX.Object.Name, "Administrators", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(ruleY.Object.Name, "Administrators", StringComparison.OrdinalIgnoreCase))
                    && string.Equals(ruleX.Object.Name, ruleY.Object.Name) == false)
                    e.Result = string.Equals(ruleX.Object.Name, "Administrators", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                else
                    e.Result = ruleX.Object.Name.CompareTo(ruleY.Object.Name);

                // If either rule or its Object is missing, the event stays unhandled and the
                // grid's default comparison applies.
                e.Handled = true;
            }
       }

        private void OnGetInherited(object sender, GridColumnDataEventArgs e)
        {
            // Only reads are served; values written through this column are ignored.
            if (e.IsGetData)
            {
                BAFCredRule rule = rulesGrid.GetRowByListIndex(e.ListSourceRowIndex) as BAFCredRule;
                // The model comes from the grid's DataContext, so no value is supplied until that
                // is a CredEditModel.
                CredEditModel model = rulesGrid.DataContext as CredEditModel;

                if (rule != null && model != null)
                {
                    // The three-state result is false when inheritance is off or nothing is
                    // inherited. It is true when rules are only inherited. It is null when
                    // inherited rules coexist with explicit Allowed or Denied entries.
                    bool? currentValue = false;

                    if (model.InheritRules)
                    {
                        if (rule.InheritedAllowed.Any() || rule.InheritedDenied.Any())
                        {
                            if (rule.Allowed.Any() || rule.Denied.Any())
                                currentValue = null;
                            else
                                currentValue = true;
                        }
                    }


                    e.Value = currentValue;
                }
            }
        }
    }
}
