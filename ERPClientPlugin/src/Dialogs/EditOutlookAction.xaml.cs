/*
 * Code-behind for the Outlook action editor control. After the buttons combo box changes its
 * value, keyboard focus moves to the first focusable element inside the combo box's visual parent.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for EditOutlookAction.xaml
    /// </summary>
    public partial class EditOutlookAction : UserControl
    {
        public EditOutlookAction()
        {
            InitializeComponent();
        }

        private void cbxButtons_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            FrameworkElement element = VisualTreeHelper.GetParent(sender as FrameworkElement) as FrameworkElement;
            if (element != null)
            {
                // The focus move is queued on the dispatcher, so it happens after the current edit
                // value change has been handled.
                this.Dispatcher.InvokeAsync(() =>
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
    }
}
