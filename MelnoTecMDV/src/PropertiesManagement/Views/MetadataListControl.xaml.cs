/*
 * User control exposing a bindable ItemMargin dependency property, registered with a default
 * value.
 */
namespace TorroNix.PropertiesManagement.Views
{
	using System.Windows;

	/// <summary>
	/// Interaction logic for MetadataListControl.xaml.
	/// </summary>
	public partial class MetadataListControl : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// Thickness order is left, top, right, bottom, so the default sets only a 12-unit bottom
        /// margin.
        /// </summary>
        private static readonly Thickness ItemMarginDefault = new Thickness(0, 0, 0, 12);
        public static readonly DependencyProperty ItemMarginProperty = DependencyProperty.Register(
            "ItemMargin",
            typeof(Thickness),
            typeof(MetadataListControl),
            new PropertyMetadata(ItemMarginDefault));

        /// <summary>
        /// Keep this wrapper to plain GetValue/SetValue, because WPF bindings and styles set the
        /// dependency property directly and bypass these accessors.
        /// </summary>
        public Thickness ItemMargin
        {
            get { return (Thickness)GetValue(ItemMarginProperty); }
            set { SetValue(ItemMarginProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataListControl"/> class.
        /// </summary>
        public MetadataListControl()
		{
			this.InitializeComponent();
		}
	}
}
