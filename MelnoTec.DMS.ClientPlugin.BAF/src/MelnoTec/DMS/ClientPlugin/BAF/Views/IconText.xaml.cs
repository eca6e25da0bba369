/*
 * Lookless control holding a text and an icon name as dependency properties; its look comes from a
 * default style keyed on its own type.
 */
using System.Windows;
using System.Windows.Controls;



namespace MelnoTec.DMS.ClientPlugin.BAF.Views
{
    public class IconText : Control
    {
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty IconNameProperty;

        static IconText()
        {
            // Both properties bind two-way by default, so bindings write back to the source
            // without setting Mode explicitly.
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(IconText),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(IconText),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            // Overriding DefaultStyleKey makes WPF look up the IconText style in the theme
            // resources; without a matching style and template, the control renders nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconText), new FrameworkPropertyMetadata(typeof(IconText)));
        }


        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string IconName
        {
            get => (string)GetValue(IconNameProperty);
            set => SetValue(IconNameProperty, value);
        }
    }
}
