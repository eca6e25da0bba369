/*
 * Element that draws a single named icon by parsing IconName and DefaultScale into an IconStack
 * and rendering it at Width and Height with the Foreground brush. The parsed stack is cached per
 * instance, unlike the shared cache in IconImageView. Any change to the three registered
 * properties drops the cache and invalidates the visual, and the next OnRender parses it again.
 */
using System.Windows;
using System.Windows.Media;

namespace MelnoTec.Common.WPF;

public class IconView : FrameworkElement
{
    public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(IconView), new FrameworkPropertyMetadata(OnIconChanged));
    public static readonly DependencyProperty DefaultScaleProperty = DependencyProperty.Register("DefaultScale", typeof(double), typeof(IconView), new FrameworkPropertyMetadata(1.0, OnIconChanged));
    public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(IconView), new FrameworkPropertyMetadata(Brushes.Gray, OnIconChanged));

    static IconView()
    {
        // Gives a 32x32 default; unlike the icon properties, size changes carry no callback here.
        HeightProperty.OverrideMetadata(typeof(IconView), new FrameworkPropertyMetadata(32.0d));
        WidthProperty.OverrideMetadata(typeof(IconView), new FrameworkPropertyMetadata(32.0d));

        // Lets a theme or resource style keyed on IconView apply to this element.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(IconView), new FrameworkPropertyMetadata(typeof(IconView)));
    }

    public IconView()
    {
    }

    public string IconName
    {
        get { return (string)GetValue(IconNameProperty); }
        set { SetValue(IconNameProperty, value); }
    }

    public double DefaultScale
    {
        get { return (double)GetValue(DefaultScaleProperty); }
        set { SetValue(DefaultScaleProperty, value); }
    }

    public Brush Foreground
    {
        get { return (Brush)GetValue(ForegroundProperty); }
        set { SetValue(ForegroundProperty, value); }
    }

    IconStack _GetImage()
    {
        // Parsed lazily on first render and kept until a registered property changes.
        if (_Wrapper == null)
            _Wrapper = IconStack.Parse(IconName, DefaultScale);
        return _Wrapper;
    }
    IconStack? _Wrapper;

    private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var icon = (IconView)d;
        icon._IconChanged();
    }

    private void _IconChanged()
    {
        // Clearing the cache forces OnRender to parse again with the new values.
        _Wrapper = null;
        InvalidateVisual();
    }


    protected override void OnRender(DrawingContext drawingContext)
    {
        _GetImage()?.Render(drawingContext, Width, Height, Foreground);
    }
}
