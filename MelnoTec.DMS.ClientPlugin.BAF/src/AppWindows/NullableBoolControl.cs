/*
 * A lookless WPF control that holds a nullable boolean Value, which starts as null, and a
 * NullValue that starts as true; its look comes from a default style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    internal sealed class NullableBoolControl : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(bool?), typeof(NullableBoolControl), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty NullValueProperty =
            DependencyProperty.Register("NullValue", typeof(bool?), typeof(NullableBoolControl), new FrameworkPropertyMetadata(true));
        
        static NullableBoolControl()
        {
            // Without this override, WPF would apply the base Control style, and the control would
            // render no template of its own.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableBoolControl), new FrameworkPropertyMetadata(typeof(NullableBoolControl)));
        }

        public bool? Value
        {
            get => (bool?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool? NullValue
        {
            get => (bool)GetValue(NullValueProperty);
            set => SetValue(NullValueProperty, value);
        }

    }
}
