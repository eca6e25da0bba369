/*
 * Code-behind for a user control: it loads its XAML in the constructor and adds a Source
 * dependency property that takes any object and defaults to null, so a parent can bind data into
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Interaktionslogik für AddressList.xaml
    /// </summary>
    public partial class AddressList : UserControl
    {
        public AddressList()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(object), typeof(AddressList), new PropertyMetadata(null));
        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
