using MelnoTec.Common.WPF;
using System;
using System.Linq;
using System.Windows;

namespace TorroNix.Notifications
{
    /// <summary>
    /// Interaction logic for ShowNotificationsWindow.xaml
    /// </summary>
    partial class ShowNotificationsWindow
    {
        public ShowNotificationsWindow()
        {
            InitializeComponent();
            // Starts capped at 30% of the available height so automatic sizing cannot open a tall
            // window, e.g. 1080 gives 324.
            WPFExtensions.GetWindowSize(this, this, out var height, out _);

            MaxHeight = height * 0.3;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            // After the first render the size is fixed and the cap lifted, so the user can resize
            // freely.
            SizeToContent = SizeToContent.Manual;
            MaxHeight = double.PositiveInfinity;
        }

        /// <summary>
        /// Stops the model's one-minute timer; without this the closed window's model keeps
        /// ticking.
        /// </summary>
        private void notificationWindow_Closed(object sender, System.EventArgs e)
        {
            if (this.DataContext is ShowNotificationsModel model)
            {
                model.StopTimer();
            }            
        }

        /// <summary>
        /// Hides close, restore and maximise; the window is meant to be left only through postpone
        /// or discard. The casts throw if the theme lacks one of these parts.
        /// </summary>
        /// <summary>Postpones the notifications of the row's title by the time chosen beside the button.</summary>
        private void Postpone_Click(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Button)sender;
            var time = ((button.Parent as System.Windows.Controls.Panel)?.Children.OfType<System.Windows.Controls.ComboBox>().FirstOrDefault()?.SelectedItem as TimespanDisplayHelper)?.Time;
            (DataContext as ShowNotificationsModel)?.PostponeCommand.Execute(new object[] { button.Tag as string, time });
        }

        private void notificationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var closeButton = (System.Windows.Controls.Button)DevExpress.Xpf.Core.Native.LayoutHelper.FindElementByName(this, DevExpress.Xpf.Core.DXWindow.ButtonParts.PART_CloseButton.ToString());
            if (closeButton != null)
                closeButton.Visibility = System.Windows.Visibility.Collapsed;

            var restoreButton = (System.Windows.Controls.Button)DevExpress.Xpf.Core.Native.LayoutHelper.FindElementByName(this, DevExpress.Xpf.Core.DXWindow.ButtonParts.PART_Restore.ToString());
            if (restoreButton != null)
                restoreButton.Visibility = System.Windows.Visibility.Collapsed;

            var maximizButton = (System.Windows.Controls.Button)DevExpress.Xpf.Core.Native.LayoutHelper.FindElementByName(this, DevExpress.Xpf.Core.DXWindow.ButtonParts.PART_Maximize.ToString());
            if (maximizButton != null)
                maximizButton.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
