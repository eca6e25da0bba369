/*
 * Code-behind for a user control that loads its XAML and adds a Source dependency property of type
 * object, null by default, so the data it is given can be set or bound from outside.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Docs;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Interaktionslogik für AttachmentList.xaml
    /// </summary>
    public partial class AttachmentList : UserControl
    {
        public AttachmentList()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(object), typeof(AttachmentList), new PropertyMetadata(null));
        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

    }
}
