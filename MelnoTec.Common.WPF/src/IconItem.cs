/*
 * Holds one parsed icon layer: its geometry, declared size, placement settings and fill.
 * IconStack.FromStringPart fills it in, and IconStack reads it while drawing. The last three
 * fields cache the opacity mask that Draw builds for this layer, together with the area size and
 * thread it was built for.
 */
using System.Windows;
using System.Windows.Media;


internal sealed class IconItem
{
    /// <summary>
    /// FromStringPart freezes it, and CloneGeometry gives Draw a separate copy for each drawing
    /// call.
    /// </summary>
    private Geometry geometry;
    private double width;
    private double height;
    private Thickness margin;
    /// <summary>
    /// X and Y scale factors relative to the drawing area, not a position; negative values mirror
    /// the layer.
    /// </summary>
    private Point scale;
    private double angle;
    /// <summary>
    /// Null selects IconStack's automatic stroke width; otherwise the value is in sixteenths of the
    /// area's smaller side.
    /// </summary>
    private double? strokeWidth;
    private VerticalAlignment verticalAlignment;
    private HorizontalAlignment horizontalAlignment;
    private Brush fill;
    private AttachmentPathFlags flags;
    /// <summary>
    /// Area size the cached mask was built for; a different size makes Draw rebuild it.
    /// </summary>
    private Size size;
    private Brush cachedBrush;
    /// <summary>
    /// Managed thread id of the thread that built the cached mask.
    /// </summary>
    private int cachedThreadId;

    public Geometry CloneGeometry()
    {
        return GetGeometry().Clone();
    }

    public Geometry GetGeometry()
    {
        return geometry;
    }

    public void SetGeometry(Geometry value)
    {
        geometry = value;
    }

    public double GetWidth()
    {
        return width;
    }

    public void SetWidth(double value)
    {
        width = value;
    }

    public double GetHeight()
    {
        return height;
    }

    public void SetHeight(double value)
    {
        height = value;
    }

    public Thickness GetMargin()
    {
        return margin;
    }

    public void SetMargin(Thickness value)
    {
        margin = value;
    }

    public Point GetScale()
    {
        return scale;
    }

    public void SetScale(Point value)
    {
        scale = value;
    }

    public double GetAngle()
    {
        return angle;
    }

    public void SetAngle(double value)
    {
        angle = value;
    }

    public double? GetStrokeWidth()
    {
        return strokeWidth;
    }

    public void SetStrokeWidth(double? value)
    {
        strokeWidth = value;
    }

    public VerticalAlignment GetVerticalAlignment()
    {
        return verticalAlignment;
    }

    public void SetVerticalAlignment(VerticalAlignment value)
    {
        verticalAlignment = value;
    }

    public HorizontalAlignment GetHorizontalAlignment()
    {
        return horizontalAlignment;
    }

    public void SetHorizontalAlignment(HorizontalAlignment value)
    {
        horizontalAlignment = value;
    }

    public Brush GetFill()
    {
        return fill;
    }

    public void SetFill(Brush value)
    {
        fill = value;
    }

    /// <summary>
    /// True unless NoFilling is set; a stacked layer cuts the layers drawn before it.
    /// </summary>
    public bool IsStacked()
    {
        return !((GetFlags() & AttachmentPathFlags.NoFilling) == AttachmentPathFlags.NoFilling);
    }

    public AttachmentPathFlags GetFlags()
    {
        return flags;
    }

    public void SetFlags(AttachmentPathFlags value)
    {
        flags = value;
    }


    public Size GetSize()
    {
        return size;
    }

    public void SetSize(Size value)
    {
        size = value;
    }

    public Brush GetCachedBrush()
    {
        return cachedBrush;
    }

    public void SetCachedBrush(Brush value)
    {
        cachedBrush = value;
    }

    public int GetCachedThreadId()
    {
        return cachedThreadId;
    }

    public void SetCachedThreadId(int value)
    {
        cachedThreadId = value;
    }
}
