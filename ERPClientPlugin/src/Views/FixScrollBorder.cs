/*
 * A Border that always reports a zero desired size, so its content never asks the parent for
 * space. It measures its child within the smaller of the last arranged size and the current
 * constraint, and measures again only when the arranged size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
public class FixScrollBorder : Border
{
    /// <summary>
    /// Infinite until the first arrange, so the first measure uses the parent's constraint alone;
    /// for example, 300x200 measures the child at 300x200.
    /// </summary>
    private Size oldSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

    protected override Size MeasureOverride(Size constraint)
    {
        base.MeasureOverride(new Size(Math.Min(this.oldSize.Width, constraint.Width),Math.Min(this.oldSize.Height, constraint.Height)));
        return new Size(0,0);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        if (this.oldSize == finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }
        this.oldSize = finalSize;
        base.MeasureOverride(finalSize);
        return base.ArrangeOverride(finalSize);
    }
}
}
