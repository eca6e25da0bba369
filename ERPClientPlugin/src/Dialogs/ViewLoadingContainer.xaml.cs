/*
 * A user control that exposes a ContentElement and a Message as dependency properties for its XAML
 * to present; the code-behind only registers these properties and loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for ViewLoadingContainer.xaml
    /// </summary>
    public partial class ViewLoadingContainer : UserControl
    {
        public ViewLoadingContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with empty metadata, so the default is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty ContentElementProperty =
            DependencyProperty.Register("ContentElement", typeof(UIElement), typeof(ViewLoadingContainer), new PropertyMetadata());
        public UIElement ContentElement
        {
            get { return (UIElement)GetValue(ContentElementProperty); }
            // This setter runs only when the property is assigned from code; bindings, styles and
            // XAML call SetValue directly and never reach the extra OnPropertyChanged call.
            set { SetValue(ContentElementProperty, value); OnPropertyChanged(new DependencyPropertyChangedEventArgs(ContentElementProperty, ContentElement, value)); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(ViewLoadingContainer), new PropertyMetadata());
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
    }
}
