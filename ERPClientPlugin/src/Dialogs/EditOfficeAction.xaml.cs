/*
 * Code-behind for the office action editor. When the buttons combo box changes its value, focus
 * moves to the first focusable element under the combo box's visual parent.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for EditOfficeAction.xaml
    /// </summary>
    public partial class EditOfficeAction
    {
        public EditOfficeAction()
        {
            InitializeComponent();
        }

        private void cbxButtons_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            FrameworkElement element = VisualTreeHelper.GetParent(sender as FrameworkElement) as FrameworkElement;
            if (element != null)
            {
                // InvokeAsync queues the focus move, so it runs after the edit value change has
                // finished and not during it.
                this.Dispatcher.InvokeAsync(() =>
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
    }

}
