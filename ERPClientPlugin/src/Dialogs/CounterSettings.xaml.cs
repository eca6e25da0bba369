/*
 * User control for counter settings whose combo boxes refuse to open their popup while they are
 * read-only.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for CounterSettings.xaml
    /// </summary>
    public partial class CounterSettings : UserControl
    {
        public CounterSettings()
        {
            InitializeComponent();
        }

        private void ComboBoxEdit_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            var beditSender = sender as BaseEdit;
            // A sender that is not a BaseEdit also cancels the popup, since the null result falls
            // back to true.
            e.Cancel = beditSender?.IsReadOnly ?? true;
        }
    }
}
