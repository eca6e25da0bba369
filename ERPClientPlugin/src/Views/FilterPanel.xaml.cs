/*
 * A UserControl that exposes two dependency properties for its markup and callers. NullValueText
 * has no default, and HighlightActiveFilter defaults to true. The constructor only loads the XAML.
 */
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views { public partial class FilterPanel :
System.Windows.Controls.UserControl
{
    public static readonly DependencyProperty NullValueTextProperty = DependencyProperty.Register("NullValueText", typeof(string), typeof(FilterPanel), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty HighlightActiveFilterProperty = DependencyProperty.Register("HighlightActiveFilter", typeof(bool), typeof(FilterPanel), new FrameworkPropertyMetadata(true));

    public FilterPanel()
    {
        this.InitializeComponent();
    }
    public string NullValueText
    {
        get
        {
            return (string)GetValue(NullValueTextProperty);
        }
        set
        {
            SetValue(NullValueTextProperty, value);
        }
    }

    public bool HighlightActiveFilter
    {
        get
        {
            // The registered default of true gives the unboxing cast a bool even when the property
            // was never set.
            return (bool)GetValue(HighlightActiveFilterProperty);
        }
        set
        {
            this.SetValue(HighlightActiveFilterProperty, value);
        }
    }
}
}
