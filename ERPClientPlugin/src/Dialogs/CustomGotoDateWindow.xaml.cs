/*
 * Lets the user pick a date in a dialog: clicking the go-to button or double-clicking a day cell
 * sets DialogResult to true, which closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MelnoTec.Common;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.DateNavigator.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public partial class CustomGotoDateWindow : Window
    {
        public CustomGotoDateWindow()
        {
            InitializeComponent();
        }

        private void ButtonGotoDate_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes a window opened with ShowDialog, and ShowDialog
            // then returns true.
            DialogResult = true;
        }

        /// <summary>
        /// A double-click selects only when it lands on a day cell. Clicks on headers or navigation
        /// buttons are ignored.
        /// </summary>
        private void calendar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject source = e.OriginalSource as DependencyObject;

                if (source != null)
                {
                    // The search goes upward from the clicked element, so a click on an element
                    // inside a day cell still counts.
                    var dayCell = LayoutHelper.FindParentObject<DateNavigatorCalendarCellButton>(source);

                    if (dayCell != null)
                        DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged rather than rethrown, so the window stays open.
                Logging.WriteException(ex);
            }
        }
    }
}
