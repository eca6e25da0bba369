/*
 * A text editor user control with an optional help link. EditValue binds two-way by default and
 * starts as an empty string. HtmlHelp holds the help content, and IsReadOnly defaults to false.
 * Clicking the help label opens an HtmlHelp window built from HtmlHelp. The window is hosted
 * through the plugin's parent window when one exists, and otherwise it is shown as a modal dialog
 * owned by the containing Window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for HelpTextEdit.xaml
    /// </summary>
    internal partial class HelpTextEdit : UserControl
    {
        public HelpTextEdit()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty EditValueProperty =
            DependencyProperty.Register("EditValue", typeof(string), typeof(HelpTextEdit), 
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty HtmlHelpProperty =
            DependencyProperty.Register("HtmlHelp", typeof(string), typeof(HelpTextEdit), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(Boolean),
            typeof(HelpTextEdit), new PropertyMetadata(false));

        public string HtmlHelp
        {
            get { return (string)GetValue(HtmlHelpProperty); }
            set { SetValue(HtmlHelpProperty, value); }
        }

        public string EditValue
        {
            get { return (string)GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public Boolean IsReadOnly
        {
            get { return (Boolean)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Does nothing when HtmlHelp is null or empty, so a control without help text has an inert
        /// label.
        /// </summary>
        private void HelpLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(HtmlHelp))
                return;

            HtmlHelp helpWindow = new HtmlHelp(HtmlHelp);
            IParentWindow parentWindow = WpfParentWindow.GetParentWindow(this, true);
            if (parentWindow != null)
            {
                // Returns after hosting so the window is not shown a second time by the fallback
                // below.
                parentWindow.HostDialog(helpWindow);
                return;
            }
            // Fallback when no plugin parent window is found.
            WPFExtensions.ShowDialog(helpWindow, Window.GetWindow(this));
        }
    }
}
