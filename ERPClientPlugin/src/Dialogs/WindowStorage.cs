/*
 * A behavior that can be attached to any FrameworkElement and only holds an EmbeddedDialog in its
 * bindable Window property, giving XAML a place to keep that reference; it adds no behavior of its
 * own.
 */
using DevExpress.Mvvm.UI.Interactivity;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public class WindowStorage : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty WindowProperty =
            DependencyProperty.Register("Window", typeof(EmbeddedDialog), typeof(WindowStorage), new PropertyMetadata());
        public EmbeddedDialog Window
        {
            get { return (EmbeddedDialog)GetValue(WindowProperty); }
            set { SetValue(WindowProperty, value); }
        }
    }
}
