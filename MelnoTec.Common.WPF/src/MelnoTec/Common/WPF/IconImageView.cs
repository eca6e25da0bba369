/*
 * Subclass of Image that draws a bitmap Source, a named vector icon parsed into an IconStack, or
 * the icon on top of the image, chosen by ImageMode. Every property registered here, plus Width
 * and Height, calls InvalidateVisual when it changes, so OnRender recomputes the drawing from the
 * current values. Parsed icons are cached in a static dictionary shared by all instances. For a
 * multi-resolution source, the variant is picked from the device pixel size at render time.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.Linq;

namespace MelnoTec.Common.WPF;


public class IconImageView : Image
{
    public static readonly DependencyProperty ImageModeProperty = DependencyProperty.Register("ImageMode", typeof(IconImageViewMode), typeof(IconImageView), new FrameworkPropertyMetadata(IconImageViewMode.PreferIcon, OnIconChanged));
    public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Color), typeof(IconImageView), new FrameworkPropertyMetadata(Colors.Gray, OnIconChanged));
    public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(IconImageView), new FrameworkPropertyMetadata(OnIconChanged));
    public static readonly DependencyProperty DefaultScaleProperty = DependencyProperty.Register("DefaultScale", typeof(double), typeof(IconImageView), new FrameworkPropertyMetadata(1.0, OnIconChanged));

    static IconImageView()
    {
        // Defaults to 32x32 and redraws when the size changes.
        HeightProperty.OverrideMetadata(typeof(IconImageView), new FrameworkPropertyMetadata(32.0d, OnIconChanged));
        WidthProperty.OverrideMetadata(typeof(IconImageView), new FrameworkPropertyMetadata(32.0d, OnIconChanged));
    }

    public IconImageView()
    {
        SnapsToDevicePixels = true;
    }

    private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((IconImageView)d).InvalidateVisual();
    }

    public IconImageViewMode ImageMode
    {
        get { return (IconImageViewMode)GetValue(ImageModeProperty); }
        set { SetValue(ImageModeProperty, value); }
    }

    public Color Foreground
    {
        get { return (Color)GetValue(ForegroundProperty); }
        set { SetValue(ForegroundProperty, value); }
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

    
    /// <summary>
    /// Shared by every instance and never cleared; a key is the icon name, an underscore, then the
    /// scale, so name "save" at scale 2 gives "save_2".
    /// </summary>
    static Dictionary<string, IconStack> _ImageMapper = new Dictionary<string, IconStack>();

    private IconStack _IconMap()
    {
        IconStack wrapper;
        string key;
        // The lock makes the lookup and the insert one step, so two threads cannot parse the same
        // key at once.
        lock (_ImageMapper)
        {
            key = IconName + "_" + DefaultScale.ToString();
            if (_ImageMapper.TryGetValue(key, out wrapper))
                return wrapper;

            _ImageMapper[key] = wrapper = IconStack.Parse(IconName, DefaultScale);
            return wrapper;
        }
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        // When both Width and Height are positive they fix the size and the available space is
        // ignored; an unset NaN fails the test and falls back to Image layout.
        if (this.Width > 0 && this.Height > 0)
            return new Size(this.Width, this.Height);
        return base.ArrangeOverride(arrangeSize);
    }

    protected override Size MeasureOverride(Size constraint)
    {
        if (this.Width > 0 && this.Height > 0)
            return new Size(this.Width, this.Height);
        return base.MeasureOverride(constraint);
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);

        // Deferred through the dispatcher so the redraw runs after the DPI change has been
        // processed.
        Dispatcher.BeginInvoke(new Action(DpiChanged), Array.Empty<object>());
    }

    void DpiChanged()
    {
        InvalidateVisual();
    }

    /// <summary>
    /// With both an image and an icon name, PreferImage draws only the image, PreferIcon only the
    /// icon, and IconOverImage draws the image and then the icon over it. With only one of them,
    /// that one is drawn, and with neither, or a zero render size, base Image rendering is used.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        bool hasIconName = !string.IsNullOrWhiteSpace(IconName);
        bool hasImage = Source != null;

        if ((hasIconName == false && hasImage == false) || RenderSize.Width == 0 || RenderSize.Height == 0)
        {
            base.OnRender(dc);
            return;
        }

        if (hasImage)
        {
            if (ImageMode == IconImageViewMode.IconOverImage || ImageMode == IconImageViewMode.PreferImage || !hasIconName)
            {
                // Converts DIPs to device pixels, so at 150% scaling M11 is 1.5 and a 32-unit
                // width becomes 48 pixels.
                var ms = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

                var pw = (int)(this.RenderSize.Width * ms.M11);
                var ph = (int)(this.RenderSize.Height * ms.M22);
                var src = Source;
                if (src is DynResImageImageSource dyn)
                {
                    int s = pw * ph;
                    // Variants are ordered by pixel area, and within equal area by higher bits per
                    // pixel first. Example: 16x16, 32x32 and 64x64 variants with a 48x48 target
                    // stop at 64x64; if none is large enough, the last, largest one is used, and
                    // with no variants Source stays.
                    foreach (var n in dyn.GetWrappers().GroupBy(a => a.PixelWidth * a.PixelHeight).OrderBy(a => a.Key).SelectMany(a => a.OrderByDescending(b => b.BitsPerPixel)))
                    {
                        src = n.Source;
                        if (n.PixelWidth * n.PixelHeight >= s)
                            break;
                    }
                }

                dc.DrawImage(src, new Rect(new Point(), RenderSize));
                if (ImageMode != IconImageViewMode.IconOverImage || !hasIconName)
                    return;
            }
        }

        if (hasIconName && (ImageMode == IconImageViewMode.IconOverImage || ImageMode == IconImageViewMode.PreferIcon || !hasImage))
        {
            // The icon is drawn at Width and Height, not RenderSize, with a new brush made from
            // the Foreground color each time.
            _IconMap().Render(dc, this.Width, this.Height, new SolidColorBrush(Foreground));
            return;
        }

        base.OnRender(dc);
    }

}
