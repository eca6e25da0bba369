/*
 * Turns a compact text description into a stack of layered vector icons and draws them into an
 * area of a given width and height. Parse splits the text into parts, FromStringPart turns each
 * part into an IconItem from inline path data or a named icon, and Draw paints the items in order.
 * GetPathTransform fits, aligns, rotates and offsets each item. When a filled item comes later in
 * the stack, each earlier item is cut where the later items and an outline around them lie. Render
 * does this with an opacity mask drawn through the shared SourceSampleEffect and cached on the
 * item, while CreateImageSource uses a clip geometry from Get3DClipping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MelnoTec.Common.WPF;


/// <summary>
/// Shader effect with a single sampler input, register 0, bound to InputProperty; each instance
/// clones one shared, frozen PixelShader loaded from a pack URI in this assembly.
/// </summary>
sealed class SourceSampleEffect : ShaderEffect
{
    public SourceSampleEffect()
    {
        // The shared shader is frozen, so each effect gets its own clone rather than the cached
        // instance.
        PixelShader = GetPixelShader().Clone();
        // Pushes the sampler's current value to the shader once, so the input is set before first
        // use.
        UpdateShaderValue(InputProperty);
    }

    /// <summary>
    /// Created on the first call to GetPixelShader and reused afterwards.
    /// </summary>
    static PixelShader pixelShader = null;

    // --- DependencyProperty definitions ---
    public static readonly DependencyProperty InputProperty =
        ShaderEffect.RegisterPixelShaderSamplerProperty("Input_$B=^[!]{}+%?#/=XB8OQ%0CJAB²63wl", typeof(SourceSampleEffect), 0);

    public Brush GetInput()
    {
        return (Brush)GetValue(InputProperty);
    }

    public void SetInput(Brush value)
    {
        SetValue(InputProperty, value);
    }

    /// <summary>
    /// Loads the shader file on the first call and freezes it, so later calls return the same
    /// frozen object.
    /// </summary>
    static PixelShader GetPixelShader()
    {
        if (pixelShader == null)
        {
            pixelShader = new PixelShader { UriSource = new Uri(@"pack://application:,,,/MelnoTec.Common.WPF;component/Attachments/FillMaskEffect.ps")};
            pixelShader.Freeze();
        }
        return pixelShader;
    }
}

internal sealed class IconStack
{
    /// <summary>
    /// One effect, created and frozen once in the static constructor, assigned to every mask visual
    /// that Draw builds.
    /// </summary>
    private static SourceSampleEffect fillMaskEffect;
    /// <summary>
    /// Items in drawing order; earlier items are drawn first and get cut by later filled ones.
    /// </summary>
    private List<IconItem> paths;

    static IconStack()
    {
        fillMaskEffect = new SourceSampleEffect();
        fillMaskEffect.Freeze();
    }

    /// <summary>
    /// Builds a stack from the whole description; a null or empty string yields an empty stack, and
    /// defaultBorderWidth becomes the scale of any part that gives no non-zero size.
    /// </summary>
    public static IconStack Parse(string imageString, double defaultBorderWidth)
    {
        string[] img = ParseImageString(imageString).ToArray();

        List<IconItem> paths = img.Select(imgPart => FromStringPart(imgPart, defaultBorderWidth)).ToList();
        IconStack attachmentPathCollection = new IconStack();
        attachmentPathCollection.paths = paths;

        return attachmentPathCollection;
    }

    /// <summary>
    /// Splits on spaces, except inside braces, so a braced group stays one part; unmatched closing
    /// braces are clamped to depth zero, and runs of spaces yield no empty parts. Example: "a {b c}
    /// de" yields "a", "{b c}" and "de".
    /// </summary>
    private static IEnumerable<string> ParseImageString(string imageString)
    {
        if (String.IsNullOrEmpty(imageString))
        {
            yield break;
        }

        int lastIndex = 0;
        int index = 0;

        int depth = 0;
        while (index < imageString.Length)
        {
            if (depth == 0 && imageString[index] == ' ')
            {
                if (lastIndex < index)
                {
                    yield return imageString.Substring(lastIndex, index - lastIndex);
                }

                index++;
                lastIndex = index;
                continue;
            }

            if (imageString[index] == '{')
            {
                depth++;
            }
            else if (imageString[index] == '}')
            {
                depth = Math.Max(0, depth - 1);
            }
            index++;
        }

        // Emits the trailing part only when at least two characters follow the last split point.
        if (lastIndex < index - 1)
        {
            yield return imageString.Substring(lastIndex);
        }
    }

    /// <summary>
    /// Turns one part into an IconItem from colon-separated fields: 0 is path(...) geometry or an
    /// icon name, 1 and 2 are scale X and Y, 3 is alignment letters, 4 is a colour, 5 and 6 are
    /// margins, 7 is stroke width and 8 is rotation in degrees; missing, empty or unparsable fields
    /// keep their defaults.
    /// </summary>
    private static IconItem FromStringPart(string imgPart, double defaultBorderWidth)
    {
        string[] part = imgPart.Split(':');


        IconItem path = null;
        // Inline geometry: the text between "path(" and the closing ")" goes to Geometry.Parse, so
        // "path(M0 0 L4 2)" parses "M0 0 L4 2", and the item's width and height become the
        // geometry bounds, 4 by 2. Parse errors are swallowed.
        if (part[0].StartsWith("path(") && part[0].EndsWith(")"))
        {
            // Geometry
            try
            {
                path = new IconItem();
                path.SetGeometry(Geometry.Parse(part[0].Substring(5, part[0].Length - 6)));
                path.GetGeometry().Freeze();

                path.SetWidth(path.GetGeometry().Bounds.Width);
                path.SetHeight(path.GetGeometry().Bounds.Height);
            }
            catch
            {
                // Ignored
            }
        }
        else
        {
            // Named icon: the size comes from the icon record, not from the geometry bounds.
            MelnoTec.Common.WPF.IconInfo svgIcon = GetIconByName(part[0]);
            path = new IconItem();
            path.SetGeometry(Geometry.Parse(svgIcon.Path));
            path.GetGeometry().Freeze();
            path.SetHeight(svgIcon.Height);
            path.SetWidth(svgIcon.Width);
        }

        // A null fill makes Draw use the brush passed in by the caller.
        path.SetFill(null);

        double locSizeWidth = defaultBorderWidth;
        double locSizeHeight = defaultBorderWidth;
        double locRotation = 0;
        double? locStroke = null;
        double marginX = 0;
        double marginY = 0;

        if (part.Length >= 2)
        {
            double tmp;
            if (Double.TryParse(part[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
            {
                // Zero is rejected and the default is kept, but a negative value is kept and
                // mirrors the icon through the ScaleTransform in GetPathTransform; fitting uses
                // its absolute value.
                if (tmp > 0 || tmp < 0)
                {
                    locSizeWidth = tmp;
                }
            }
        }

        if (part.Length >= 3)
        {
            double tmp;
            if (Double.TryParse(part[2], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
            {
                if (tmp > 0 || tmp < 0)
                {
                    locSizeHeight = tmp;
                }
            }
        }

        // Any string ColorConverter accepts becomes a frozen solid brush; an unreadable colour is
        // swallowed and the fill stays null.
        if (part.Length >= 5 && String.IsNullOrWhiteSpace(part[4]) == false)
        {
            try
            {
                path.SetFill(new SolidColorBrush((Color)ColorConverter.ConvertFromString(part[4])));
                path.GetFill().Freeze();
            }
            catch
            {
                // Ignored
            }
        }

        if (part.Length >= 6 && String.IsNullOrWhiteSpace(part[5]) == false)
        {
            double tmp;
            if (Double.TryParse(part[5], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
            {
                marginX = tmp;
            }
        }

        if (part.Length >= 7 && String.IsNullOrWhiteSpace(part[6]) == false)
        {
            double tmp;
            if (Double.TryParse(part[6], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
            {
                marginY = tmp;
            }
        }

        if (part.Length >= 8 && String.IsNullOrWhiteSpace(part[7]) == false)
        {
            double tmp;
            // Negative stroke widths are ignored, leaving null, which Draw treats as the automatic
            // stroke.
            if (Double.TryParse(part[7], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp) && tmp >= 0)
            {
                locStroke = tmp;
            }
        }

        if (part.Length >= 9 && String.IsNullOrWhiteSpace(part[8]) == false)
        {
            double tmp;
            if (Double.TryParse(part[8], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
            {
                locRotation = tmp;
            }
        }

        // The margin holds the offset as fractions of the drawing size; GetPathTransform reads
        // only Left and Top and multiplies them by width and height.
        path.SetMargin(new Thickness(marginX, marginY, -marginX, -marginY));

        path.SetHorizontalAlignment(HorizontalAlignment.Center);
        path.SetVerticalAlignment(VerticalAlignment.Center);
        path.SetFlags(AttachmentPathFlags.None);

        // Letters may appear in any order and case: l wins over r, t wins over b, and n marks the
        // item NoFilling, so it cuts no earlier item and is left out of opacity masks.
        if (part.Length >= 4)
        {
            string attributes = part[3].ToLower();
            if (attributes.Contains('l'))
            {
                path.SetHorizontalAlignment(HorizontalAlignment.Left);
            }
            else if (attributes.Contains('r'))
            {
                path.SetHorizontalAlignment(HorizontalAlignment.Right);
            }

            if (attributes.Contains('t'))
            {
                path.SetVerticalAlignment(VerticalAlignment.Top);
            }
            else if (attributes.Contains('b'))
            {
                path.SetVerticalAlignment(VerticalAlignment.Bottom);
            }

            if (attributes.Contains('n'))
            {
                path.SetFlags(path.GetFlags() | AttachmentPathFlags.NoFilling);
            }
        }

        path.SetScale(new Point(locSizeWidth, locSizeHeight));
        path.SetStrokeWidth(locStroke);
        path.SetAngle(locRotation);

        return path;
    }

    /// <summary>
    /// Looks the name up in four tables in fixed priority, custom before system and primary names
    /// before alternative ones, and falls back to Icons.EmptyIcon for an unknown name.
    /// </summary>
    private static MelnoTec.Common.WPF.IconInfo GetIconByName(string iconName)
    {
        if (Icons.CustomIcons.ContainsKey(iconName))
        {
            return Icons.CustomIcons[iconName];
        }
        else if (Icons.SystemIcons.ContainsKey(iconName))
        {
            return Icons.SystemIcons[iconName];
        }
        else if (Icons.CustomIconsAlternativeName.ContainsKey(iconName))
        {
            return Icons.CustomIconsAlternativeName[iconName];
        }
        else if (Icons.SystemIconsAlternativeName.ContainsKey(iconName))
        {
            return Icons.SystemIconsAlternativeName[iconName];
        }
        else
        {
            return Icons.EmptyIcon;
        }
    }

    /// <summary>
    /// Draws straight into the caller's context, using cached opacity masks for cut-outs.
    /// </summary>
    public void Render(DrawingContext drawingContext, double w, double h, Brush brush)
    {
        Draw(drawingContext, w, h, brush, 0, false, false);
    }

    /// <summary>
    /// Records the stack into a DrawingGroup, using geometric clipping instead of the shader mask,
    /// and returns it as a frozen DrawingImage.
    /// </summary>
    public ImageSource CreateImageSource(double width, double height, Brush brush)
    {
        DrawingGroup group = new DrawingGroup();
        using (DrawingContext context = group.Open())
        {
            Draw(context, width, height, brush, 0, false, true);
        }

        var result = new DrawingImage(group);
        result.Freeze();
        return result;
    }

    // https://www.geeks3d.com/20091215/opacity-mask-alpha-channel-affects-the-image-it-is-applied-to/

    private void Draw(DrawingContext drawingContext, double w, double h, Brush defaultBrush, int pathStartIndex, bool createAlphaMask, bool threeD)
    {
        // Draws items from pathStartIndex onward inside a clip to the w by h area; createAlphaMask
        // switches to white fill-and-stroke mask drawing, and threeD chooses geometric clips over
        // opacity masks.
        drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, w, h)));
        // The transparent rectangle makes the drawing span the full area even where no item covers
        // it.
        drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));

        for (int i = pathStartIndex; i < paths.Count; i++)
        {
            IconItem path = paths[i];

            Rect bounds = path.GetGeometry().Bounds;
            // An empty geometry reports Rect.Empty, whose negative-infinite size fails both tests;
            // a line with only one zero dimension is still drawn.
            if (bounds.Width <= 0 && bounds.Height <= 0)
            {
                continue; // Skip empty paths
            }

            // NoFilling items never cut out, so they are left out of masks.
            if (createAlphaMask && (path.GetFlags() & AttachmentPathFlags.NoFilling) == AttachmentPathFlags.NoFilling)
            {
                continue; // Skip
            }

            // This item is cut only if some later item is filled; the same test after drawing
            // decides whether to pop the clip or mask pushed here.
            if (createAlphaMask == false && paths.Skip(i + 1).Any(p => p.IsStacked()))
            {
                if (threeD)
                {
                    drawingContext.PushClip(Get3DClipping(w, h, i + 1));
                }
                else
                {
                    // The mask depends on the area size and, because DrawingVisual and VisualBrush
                    // belong to the thread that created them, on the current thread; a change in
                    // either rebuilds it.
                    if (path.GetCachedBrush() == null || path.GetSize() != new Size(w, h) || path.GetCachedThreadId() != System.Threading.Thread.CurrentThread.ManagedThreadId)
                    {
                        // Recreate mask from all other paths
                        DrawingVisual child = new DrawingVisual();
                        child.Effect = fillMaskEffect;
                        DrawingContext other = child.RenderOpen();
                        // The recursive call draws every later item in white, filled and stroked,
                        // so the mask covers each later shape plus an outline around it.
                        Draw(other, w, h, defaultBrush, i + 1, true, threeD);
                        other.Close();

                        path.SetSize(new Size(w, h));
                        path.SetCachedBrush(new VisualBrush(child));
                        path.SetCachedThreadId(System.Threading.Thread.CurrentThread.ManagedThreadId);
                    }

                    drawingContext.PushOpacityMask(path.GetCachedBrush());
                    drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
                }
            }

            // Combined factor that maps geometry units to output pixels, used to keep the stroke
            // width in pixels. Example: a 16 by 16 icon with scale 1 in a 32 by 32 area gives 2.
            double scale = 1;
            if (path.GetWidth() > 0 && path.GetHeight() > 0)
            {
                scale = Math.Min(w * Math.Abs(path.GetScale().X) / path.GetWidth(), h * Math.Abs(path.GetScale().Y) / path.GetHeight());
            }

            TransformGroup pathTransform = GetPathTransform(path, w, h);
            drawingContext.PushTransform(pathTransform);
            if (createAlphaMask)
            {
                // An explicit stroke is in sixteenths of the smaller side: 1 in a 32-pixel area
                // gives 2 pixels. Otherwise the stroke is a quarter of the smaller side clamped to
                // 1 to 5 pixels, which is 5 for 32 pixels; dividing by the scale of 2 from the
                // example above gives 2.5 geometry units.
                double stroke;
                if (path.GetStrokeWidth().HasValue)
                {
                    stroke = Math.Max(0, Math.Min(w, h) * path.GetStrokeWidth().Value / 16) / scale;
                }
                else
                {
                    stroke = Math.Max(1, Math.Min(5, Math.Min(w, h) / 4)) / scale;
                }

                drawingContext.DrawGeometry(Brushes.White, new System.Windows.Media.Pen(Brushes.White, stroke), path.CloneGeometry());
            }
            else
            {
                // A per-item colour wins over the caller's brush.
                drawingContext.DrawGeometry(path.GetFill() ?? defaultBrush, null, path.CloneGeometry());
            }
            // Pops the path transform.
            drawingContext.Pop();

            if (createAlphaMask == false && paths.Skip(i + 1).Any(p => p.IsStacked()))
            {
                drawingContext.Pop(); // ClippingMask
            }
        }

        drawingContext.Pop(); // Area clip
    }

    /// <summary>
    /// Places the item's geometry in the area: centre it on its bounds box stretched to include the
    /// origin, apply the item's scale, rotate around that centre, fit the icon's declared size
    /// uniformly into width by height, move it to the area centre, then shift it for alignment and
    /// margin.
    /// </summary>
    private TransformGroup GetPathTransform(IconItem path, double width, double height)
    {
        TransformGroup transform;

        Rect realBounds = path.GetGeometry().Bounds;

        double scale = 1;
        if (path.GetWidth() > 0 && path.GetHeight() > 0)
        {
            scale = Math.Min(width / path.GetWidth(), height / path.GetHeight());
        }

        // Bounds that lie right of or below the origin are widened to start at it, so offsets
        // inside the icon's own box are kept: bounds at (2,2) sized 12 by 12 give a 14 by 14 box
        // centred on (7,7).
        var totalBounds = new Rect(Math.Min(realBounds.X, 0), Math.Min(realBounds.Y, 0), Math.Max(realBounds.Width, realBounds.Right), Math.Max(realBounds.Height, realBounds.Bottom));

        transform = new TransformGroup();
        transform.Children.Add(new TranslateTransform(-totalBounds.Width / 2, -totalBounds.Height / 2));
        transform.Children.Add(new ScaleTransform(path.GetScale().X, path.GetScale().Y));
        transform.Children.Add(new RotateTransform(path.GetAngle()));
        transform.Children.Add(new ScaleTransform(scale, scale));
        transform.Children.Add(new TranslateTransform(width / 2, height / 2));

        double rawX = 0;
        double rawY = 0;

        // rect is the area shrunk by the item's absolute scale and centred; alignment moves it to
        // an edge. Example: width 32 and scale X 0.5 give a 16-wide rect at 8, so Left shifts by
        // -8 and Right by +8.
        double totalWidth = width * Math.Abs(path.GetScale().X);
        double totalHeight = height * Math.Abs(path.GetScale().Y);
        var rect = new Rect((width - totalWidth) / 2, (height - totalHeight) / 2, totalWidth, totalHeight);

        switch (path.GetHorizontalAlignment())
        {
            case HorizontalAlignment.Left:
                rawX = -rect.Left;
                break;
            case HorizontalAlignment.Right:
                rawX = width - rect.Right;
                break;
        }

        switch (path.GetVerticalAlignment())
        {
            case VerticalAlignment.Top:
                rawY = -rect.Top;
                break;
            case VerticalAlignment.Bottom:
                rawY = height - rect.Bottom;
                break;
        }

        // Margins are fractions of the area, rounded to whole pixels: 0.1 on a 20-pixel area moves
        // the item by 2.
        rawX += Math.Round(width * path.GetMargin().Left);
        rawY += Math.Round(height * path.GetMargin().Top);

        transform.Children.Add(new TranslateTransform(rawX, rawY));
        return transform;
    }

    /// <summary>
    /// Builds the clip for CreateImageSource: the whole area minus the union of every later
    /// non-empty item, including NoFilling ones. Each item is widened by the same stroke rule as in
    /// Draw and placed with GetPathTransform.
    /// </summary>
    private Geometry Get3DClipping(double width, double height, int pathStartIndex)
    {
        Geometry filler = Geometry.Empty;

        for (int i = pathStartIndex; i < paths.Count; i++)
        {
            IconItem path = paths[i];
            Rect bounds = path.GetGeometry().Bounds;
            if (bounds.Width <= 0 && bounds.Height <= 0)
            {
                continue; // Skip empty paths
            }

            double scale = 1;
            if (path.GetWidth() > 0 && path.GetHeight() > 0)
            {
                scale = Math.Min(width * Math.Abs(path.GetScale().X) / path.GetWidth(), height * Math.Abs(path.GetScale().Y) / path.GetHeight());
            }

            double stroke;
            if (path.GetStrokeWidth().HasValue)
            {
                stroke = Math.Max(0, Math.Min(width, height) * path.GetStrokeWidth().Value / 16) / scale;
            }
            else
            {
                stroke = Math.Max(1, Math.Min(5, Math.Min(width, height) / 4)) / scale;
            }

            Geometry currentGeometry = path.CloneGeometry();
            // A zero stroke adds no outline, so the bare geometry is used.
            if (stroke != 0)
            {
                currentGeometry = currentGeometry.GetWidenedPathGeometry(new System.Windows.Media.Pen(Brushes.White, stroke), 0.005, ToleranceType.Relative);
            }

            currentGeometry.Transform = GetPathTransform(path, width, height);
            filler = Geometry.Combine(filler, currentGeometry, GeometryCombineMode.Union, Transform.Identity);

        }

        filler = Geometry.Combine(new RectangleGeometry(new Rect(0, 0, width, height)), filler, GeometryCombineMode.Exclude, Transform.Identity);
        return filler;
    }
}
