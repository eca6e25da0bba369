/*
 * User control for display settings that keeps the format editor's dropdown closed while that
 * editor is read-only.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for ExpressionDisplaySettings.xaml
    /// </summary>
    public partial class ExpressionDisplaySettings : UserControl
    {
        public ExpressionDisplaySettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancelling the popup opening is the only thing that blocks the dropdown, since a
        /// read-only BaseEdit would otherwise still open it.
        /// </summary>
        private void DisplayFormatEdit_PopupOpening(object s, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            if (s is DevExpress.Xpf.Editors.BaseEdit)
                e.Cancel = (s as DevExpress.Xpf.Editors.BaseEdit).IsReadOnly; 
        }

    }
}
