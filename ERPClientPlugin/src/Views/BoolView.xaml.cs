/*
 * Lookless control exposing a nullable Value and a NullValue, which defaults to true; its
 * appearance comes from a theme style keyed to the BoolView type.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.ExpressionEditor;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    internal class BoolView : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(bool?),
            typeof(BoolView),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty NullValueProperty =
            DependencyProperty.Register("NullValue", typeof(bool?),
            typeof(BoolView),
            new FrameworkPropertyMetadata(true));

        static BoolView()
        {
            // Points the default style key at this type so WPF looks up a BoolView style instead
            // of the base Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BoolView),
                new FrameworkPropertyMetadata(typeof(BoolView)));
        }

        public bool? Value
        {
            get => (bool?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool? NullValue
        {
            get => (bool?)GetValue(NullValueProperty);
            set => SetValue(NullValueProperty, value);
        }
    }
}
