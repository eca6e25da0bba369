/*
 * A templated control that carries two strings, Text and IconName, as dependency properties that
 * bind two-way by default. The static constructor makes WPF look up the control's style by its own
 * type. The CLR properties only wrap GetValue and SetValue.
 */
using System; using System.Collections.Generic; using System.Data; using System.Text; using System.Linq; using
System.Windows.Controls; using System.Windows; using System.ComponentModel; namespace
MelnoTec.DMS.ClientPlugin.ERP.Views { public class IconText : Control { public IconText(): base() { } public static
readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(IconText), new
FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)); public static readonly
DependencyProperty IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(IconText), new
FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)); static IconText() {
// Without this override the control would take the base Control style key and not its own style.
FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IconText), new
FrameworkPropertyMetadata(typeof(IconText))); } public string Text { get { return (string)GetValue(TextProperty); } set
{ SetValue(TextProperty, value); } }

    /// <summary>
    /// Bindings and styles write IconNameProperty directly and bypass this setter, so no logic
    /// belongs here.
    /// </summary>
    public string IconName
    {
        get { return (string)GetValue(IconNameProperty); }
        set { SetValue(IconNameProperty, value); }
    }
}
}
