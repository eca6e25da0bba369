/*
 * Grid table view behaviour that keeps a row in edit mode while the view's edit form is visible.
 * In every other case it defers to the standard DevExpress handling.
 */
using System.Windows;

using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.PivotGrid.Internal;

using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ViewBehaviourEx : GridTableViewBehavior
    {
        public ViewBehaviourEx(TableView view) : base(view) { }

        protected override bool EndRowEdit(bool isModified)
        {
            // Returning false here skips the base call, so the row edit is not ended while the
            // edit form is shown.
            if(View.IsEditFormVisible)
            {
                return false;
            }

            return base.EndRowEdit(isModified);
        }
    }
}
