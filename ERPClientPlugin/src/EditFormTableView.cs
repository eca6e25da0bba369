/*
 * A TableView subclass that changes key handling and plugs in ViewBehaviourEx and EditFormOwnerEx.
 * It also re-raises the owner's edit-form events as its own. Pressing Enter with exactly one
 * selected row, while focus is outside the search box, raises ShouldOpenEditor with the row object
 * and skips the grid's own Enter handling. F2 is always swallowed. CreateEditFormOwner subscribes
 * to each owner it creates, so listeners can attach to the view instead of the owner.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Linq;
    using System.Windows.Input;

    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Grid.EditForm;
    using DevExpress.Xpf.Grid.Native;

    /// <summary>
    /// Class to override base behavior (this is the reason for this class to exist)
    /// </summary>
    internal class EditFormTableView : TableView
    {
        protected override DataViewBehavior CreateViewBehavior()
        {
            return new ViewBehaviourEx(this);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Comparing with != true treats a missing search control as not focused, while an
                // Enter typed in the search box goes on to the base handler.
                if (SearchControl?.IsKeyboardFocusWithin != true)
                {
                    var selectedRows = Grid?.GetSelectedRowHandles();
                    // With zero rows or several rows selected, the key falls through to base
                    // handling. With one row whose object is null, the key is consumed without
                    // raising the event.
                    if (selectedRows != null && selectedRows.Length == 1)
                    {
                        var row = Grid.GetRow(selectedRows.FirstOrDefault());
                        if (row != null)
                        {
                            ShouldOpenEditor?.Invoke(this, row);
                        }

                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (e.Key == Key.F2)
            {
                // F2 is marked handled and the base is not called, so the grid never gets it.
                e.Handled = true;
                return;
            }

            base.OnPreviewKeyDown(e);
        }

        public event EventHandler<object> ShouldOpenEditor;

        private void EditFormOwner_EditFormClosed(object sender, EventArgs e)
        {
            EditFormClosed?.Invoke(this, e);
        }

        private void EditFormOwner_EditFormClosing(object sender, ExtCancelEventArgs e)
        {
            EditFormClosing?.Invoke(this, e);
        }

        protected override IEditFormOwner CreateEditFormOwner()
        {
            // The view's handlers are attached to every new owner, and the owner's events reach
            // listeners with this view as sender.
            var newOwner = new EditFormOwnerEx(this);
            newOwner.EditFormOpened += EditFormOwner_EditFormOpened;
            newOwner.EditFormClosing += EditFormOwner_EditFormClosing;
            newOwner.EditFormClosed += EditFormOwner_EditFormClosed;
            return newOwner;
        }

        public event EventHandler EditFormOpened;
        public event EventHandler<ExtCancelEventArgs> EditFormClosing;
        public event EventHandler EditFormClosed;

        private void EditFormOwner_EditFormOpened(object sender, EventArgs e)
        {
            EditFormOpened?.Invoke(this, e);
        }

        protected override SearchStringToFilterCriteriaEventArgs CreateSearchStringToFilterCriteriaEventArgs(
            string searchString,
            DevExpress.Data.Filtering.CriteriaOperator filterCriteria,
            System.Collections.Generic.List<DevExpress.Xpf.Editors.Native.FieldAndHighlightingString> highlighting)
        {
            return new SearchStringToFilterCriteriaEventArgs(DataControl, searchString, filterCriteria, highlighting);
        }
    }
}
