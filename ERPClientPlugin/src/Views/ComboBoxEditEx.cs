/*
 * Combo box whose popup sizes itself to its content and opens below the editor with the right
 * edges of editor and popup aligned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    public class ComboBoxEditEx : ComboBoxEdit
    {
        protected override bool ShouldApplyPopupSize => false;

        protected override void OnPopupOpened()
        {
            base.OnPopupOpened();
            Popup.Width = double.NaN;
            Popup.Height = double.NaN;
            Popup.Placement = PlacementMode.Bottom;
            // Example: an editor 200 wide with popup content 150 wide gives an offset of 50; wider
            // content gives a negative offset.
            Popup.HorizontalOffset = ActualWidth - ((Control)Popup.Child).ActualWidth;
        }
    }
}
