/*
 * Code-behind for the mail metadata view, exposing one bool dependency property, IsExpanded, that
 * defaults to true and binds two-way by default so the expanded state flows back to whatever it is
 * bound to.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Interaction logic for MailMetadataPreview.xaml
    /// </summary>
    public partial class MailMetadataPreview
    {
        /// <summary>
        /// This field backs IsExpanded, despite its name; the wrapper property below reads and
        /// writes through it.
        /// </summary>
        public static readonly DependencyProperty ZoomSettingsProperty = DependencyProperty
                                            .Register(nameof(IsExpanded), typeof(bool), typeof(MailMetadataPreview),
                                            new FrameworkPropertyMetadata(true,
                                                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public MailMetadataPreview()
        {
            InitializeComponent();
        }

        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(ZoomSettingsProperty);
            }
            set
            {
                SetValue(ZoomSettingsProperty, value);
            }
        }
    }
}
