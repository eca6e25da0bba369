/*
 * Keyboard moves to the next or previous row keep going past ApplicationConfigItem rows the user
 * cannot edit: groups, non-editable items, and protected items when the data context does not
 * allow protected editing. If the edge is reached first, focus stays on the last row reached.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class TreeListViewEx : TreeListView
    {
        public override void MoveNextRow()
        {
            base.MoveNextRow();
            while (FocusedRowData?.Row is ApplicationConfigItem item && !IsValidFocused(item))
            {
                var handle = FocusedRowHandle;
                base.MoveNextRow();
                // If the move left the focused handle unchanged, the edge has been reached;
                // breaking here avoids an endless loop.
                if (FocusedRowHandle == handle)
                    break;
            }
        }

        public override void MovePrevRow()
        {
            base.MovePrevRow();
            while (FocusedRowData?.Row is ApplicationConfigItem item && !IsValidFocused(item))
            {
                var handle = FocusedRowHandle;
                base.MovePrevRow();
                if (FocusedRowHandle == handle)
                    break;
            }
        }

        private bool IsValidFocused(ApplicationConfigItem item)
        {
            return item is { IsGroup: false, IsEditable: true, } && (item.ProtectionEnabled == false || CanAccessProtectedValues());
        }

        private bool CanAccessProtectedValues()
        {
            // Any data context other than an EditApplicationConfigModel with
            // CanEditProtectedValues set denies access.
            return DataContext is EditApplicationConfigModel { CanEditProtectedValues: true };
        }
    }
}
