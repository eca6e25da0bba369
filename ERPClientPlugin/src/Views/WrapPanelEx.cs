/*
 * Lays out children in wrapping lines: rows filled left to right when Orientation is Horizontal,
 * columns filled top to bottom when Vertical. MeasureOverride measures every child, breaks a line
 * where the running width (or height) would pass the constraint, sums the page size and, in the
 * same pass, writes the four position flags onto each child. ArrangeOverride applies the same
 * break rule to the final bounds using the DesiredSize values left by measure, so a measure pass
 * must come first, and hands each line to ArrangeLine or ArrangeRow. Those split a line's children
 * into three alignment groups and place the groups one after another with half the line's free
 * space after each group.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Wrapping panel that also sets read-only attached flags marking each child as first or last
    /// overall and first or last in its line; these inherit down to descendants for use in styles.
    /// </summary>
    public class WrapPanelEx : System.Windows.Controls.Panel
    {
        public WrapPanelEx()
        {
        }

        /// <summary>
        /// Horizontal fills rows and wraps downward, Vertical fills columns and wraps to the right;
        /// the default is Horizontal and the metadata marks a change as affecting arrange.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(WrapPanelEx),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Fallback alignment for children in a horizontal row whose own HorizontalAlignment is
        /// Stretch; only ArrangeLine reads it, and a value of Stretch makes arrange throw for such
        /// children. Default Left.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register(
            "HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(WrapPanelEx),
            new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Vertical counterpart read only by ArrangeRow when Orientation is Vertical; default Top,
        /// and Stretch throws in the same way.
        /// </summary>
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register(
            "VerticalContentAlignment", typeof(VerticalAlignment), typeof(WrapPanelEx),
            new FrameworkPropertyMetadata(VerticalAlignment.Top, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// The key is private and the setters internal, so only code in this assembly can write the
        /// flag while anyone can read it; Inherits lets elements inside a child, such as its
        /// template parts, see the child's value. Default false.
        /// </summary>
        private static readonly DependencyPropertyKey IsFirstItemPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "IsFirstItem", typeof(bool), typeof(WrapPanelEx),
            new FrameworkPropertyMetadata(false) { Inherits = true });

        /// <summary>
        /// Public read-only identifier used by the getter and usable in bindings and style
        /// triggers.
        /// </summary>
        public static readonly DependencyProperty IsFirstItemProperty = IsFirstItemPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsLastItemPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "IsLastItem", typeof(bool), typeof(WrapPanelEx),
            new FrameworkPropertyMetadata(false) { Inherits = true });

        public static readonly DependencyProperty IsLastItemProperty = IsLastItemPropertyKey.DependencyProperty;

        /// <summary>
        /// True for a child that opens a line, whether through a wrap, as the first child, or after
        /// an oversized child that took a line alone.
        /// </summary>
        private static readonly DependencyPropertyKey IsFirstInLinePropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "IsFirstInLine", typeof(bool), typeof(WrapPanelEx),
            new FrameworkPropertyMetadata(false) { Inherits = true });

        public static readonly DependencyProperty IsFirstInLineProperty = IsFirstInLinePropertyKey.DependencyProperty;

        /// <summary>
        /// True for the child that closes a line, including the panel's last child.
        /// </summary>
        private static readonly DependencyPropertyKey IsLastInLinePropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "IsLastInLine", typeof(bool), typeof(WrapPanelEx),
            new FrameworkPropertyMetadata(false) { Inherits = true });

        public static readonly DependencyProperty IsLastInLineProperty = IsLastInLinePropertyKey.DependencyProperty;

        /// <summary>
        ///     Gets or sets the orientation in which child UIElements will be stacked.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the horizontal alignment of the contnent
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        /// <summary>
        ///      Gets or sets the vertical alignment of the contnent
        /// </summary>
        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// Static Get accessor in the attached property pattern; a null element throws
        /// ArgumentNullException rather than reading false.
        /// </summary>
        public static bool GetIsFirstItem(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (bool)element.GetValue(IsFirstItemProperty);
        }

        /// <summary>
        /// Writes through the private key; in this class only MeasureOverride calls the setters, so
        /// the flags shown here are refreshed by measure passes.
        /// </summary>
        internal static void SetIsFirstItem(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(IsFirstItemPropertyKey, value);
        }

        public static bool GetIsLastItem(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (bool)element.GetValue(IsLastItemProperty);
        }

        internal static void SetIsLastItem(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(IsLastItemPropertyKey, value);
        }

        public static bool GetIsFirstInLine(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (bool)element.GetValue(IsFirstInLineProperty);
        }

        internal static void SetIsFirstInLine(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(IsFirstInLinePropertyKey, value);
        }

        public static bool GetIsLastInLine(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (bool)element.GetValue(IsLastInLineProperty);
        }

        internal static void SetIsLastInLine(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(IsLastInLinePropertyKey, value);
        }

        /// <summary>
        /// lineSize tracks the open line (width summed, height the tallest child) and pageSize the
        /// whole panel (width the widest line, height the sum of line heights). Example with
        /// constraint width 100 and children 40x10, 50x20, 30x15: the first two share a 90x20 line,
        /// the third wraps, and the result is 90 wide by 20 + 15 = 35 high; the second child is
        /// flagged last in line and the third first in line.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size lineSize = new Size();
            Size pageSize = new Size();
            UIElementCollection children = InternalChildren;

            if (this.Orientation == Orientation.Horizontal)
            {
                UIElement lastTempChild = null;
                for (int i = 0; i < children.Count; i++)
                {
                    UIElement child = children[i];
                    SetIsFirstItem(child, i == 0);
                    SetIsLastItem(child, i == (children.Count - 1));
                    // Each child is measured against the whole constraint, not the space left on
                    // the line, so its DesiredSize does not depend on where it lands.
                    child.Measure(constraint);
                    Size sz = child.DesiredSize;

                    // A child starting an empty line counts as first in its line even without a
                    // wrap.
                    bool newLinne = lineSize.Width == 0;

                    // An infinite constraint width never enters this branch, so all children then
                    // stay on one line.
                    if (lineSize.Width + sz.Width > constraint.Width)
                    {
                        pageSize.Width = Math.Max(lineSize.Width, pageSize.Width);
                        pageSize.Height += lineSize.Height;
                        lineSize = sz;
                        // A child wider than the whole constraint takes a line of its own, and the
                        // next child starts a fresh empty line.
                        if (sz.Width > constraint.Width)
                        {
                            pageSize.Width = Math.Max(sz.Width, pageSize.Width);
                            pageSize.Height += sz.Height;
                            lineSize = new Size();
                        }

                        newLinne = true;
                    }
                    else
                    {
                        lineSize.Width += sz.Width;
                        lineSize.Height = Math.Max(sz.Height, lineSize.Height);
                    }

                    SetIsFirstInLine(child, newLinne);
                    // The previous child is last in its line exactly when the current one starts a
                    // new line.
                    if (lastTempChild != null)
                        SetIsLastInLine(lastTempChild, newLinne);
                    lastTempChild = child;
                }

                // The final child always closes its line; with no children no flags are set and
                // the size stays zero.
                if (lastTempChild != null)
                    SetIsLastInLine(lastTempChild, true);
                // The loop adds a line to pageSize only on a wrap, so the last open line is added
                // here.
                pageSize.Width = Math.Max(lineSize.Width, pageSize.Width);
                pageSize.Height += lineSize.Height;
            }
            else
            {
                UIElement lastTempChild = null;
                for (int i = 0; i < children.Count; i++)
                {
                    UIElement child = children[i];
                    SetIsFirstItem(child, i == 0);
                    SetIsLastItem(child, i == (children.Count - 1));
                    child.Measure(constraint);
                    Size sz = child.DesiredSize;

                    // In vertical mode a column starts empty when its width is still zero,
                    // mirroring the horizontal check.
                    bool newLine = lineSize.Width == 0;
                    // Columns break when the summed height would pass the constraint height; page
                    // width sums column widths and page height takes the tallest column.
                    if (lineSize.Height + sz.Height > constraint.Height)
                    {
                        pageSize.Width += lineSize.Width;
                        pageSize.Height = Math.Max(lineSize.Height, pageSize.Height);
                        lineSize = sz;
                        if (sz.Height > constraint.Height)
                        {
                            pageSize.Width += sz.Width;
                            pageSize.Height = Math.Max(sz.Height, pageSize.Height);
                            lineSize = new Size();
                        }

                        newLine = true;
                    }
                    else
                    {
                        lineSize.Width = Math.Max(sz.Width, lineSize.Width);
                        lineSize.Height += sz.Height;
                    }

                    SetIsFirstInLine(child, newLine);
                    if (lastTempChild != null)
                        SetIsLastInLine(lastTempChild, newLine);
                    lastTempChild = child;
                }

                if (lastTempChild != null)
                    SetIsLastInLine(lastTempChild, true);
                pageSize.Width += lineSize.Width;
                pageSize.Height = Math.Max(lineSize.Height, pageSize.Height);
            }
            // The size is converted to device pixels, rounded up, and converted back so the panel
            // never reports a fraction of a pixel; for example 100.2 logical units at 1.5 scale
            // become 150.3, round to 151 and return as about 100.67. Without a presentation source
            // the size is returned unrounded.
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source == null)
                return pageSize;
            // fromDevice holds the logical-to-device transform and toDevice its inverse, and each
            // is used in that sense below.
            Matrix fromDevice = source.CompositionTarget.TransformToDevice;
            Matrix toDevice = source.CompositionTarget.TransformFromDevice;

            Point logicalPageSize = fromDevice.Transform(new Point(pageSize.Width, pageSize.Height));
            Point devicePageSize = toDevice.Transform(new Point(Math.Ceiling(logicalPageSize.X), Math.Ceiling(logicalPageSize.Y)));

            return new Size(devicePageSize.X, devicePageSize.Y);
        }

        /// <summary>
        /// firstInLine is the index of the first child of the open line and lineAccu that line's
        /// offset, a y value for rows and an x value for columns.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            int firstInLine = 0;
            Size lineSize = new Size();
            double lineAccu = 0;
            UIElementCollection children = InternalChildren;
            if (this.Orientation == Orientation.Horizontal)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    Size sz = children[i].DesiredSize;
                    // Arrange repeats the measure pass's line breaking with the final bounds so
                    // lines match the measured flags when bounds equal the constraint.
                    if (lineSize.Width + sz.Width > arrangeBounds.Width)
                    {
                        // Children from firstInLine up to but not including i form the finished
                        // line.
                        ArrangeLine(lineAccu, lineSize, arrangeBounds.Width, firstInLine, i);
                        lineAccu += lineSize.Height;
                        lineSize = sz;

                        // When the very first child is oversized, the call above gets an empty
                        // range and a zero-size line, which places nothing and moves lineAccu by
                        // zero.
                        if (sz.Width > arrangeBounds.Width)
                        {
                            // This oversized child occupies a one-element line; firstInLine then
                            // points to the next child.
                            ArrangeLine(lineAccu, sz, arrangeBounds.Width, i, i + 1);
                            lineAccu += sz.Height;
                            lineSize = new Size();
                            firstInLine = i + 1;
                            continue;
                        }

                        firstInLine = i;
                    }
                    else
                    {
                        lineSize.Width += sz.Width;
                        lineSize.Height = Math.Max(sz.Height, lineSize.Height);
                    }
                }

                // The remaining children after the last wrap form the final line.
                if (firstInLine < children.Count)
                    ArrangeLine(lineAccu, lineSize, arrangeBounds.Width, firstInLine, children.Count);
            }
            else
            {
                for (int i = 0; i < children.Count; i++)
                {
                    Size sz = children[i].DesiredSize;
                    // Vertical mode mirrors the row logic with heights: lines become columns and
                    // lineAccu advances by each column's width.
                    if (lineSize.Height + sz.Height > arrangeBounds.Height)
                    {
                        ArrangeRow(lineAccu, lineSize, arrangeBounds.Height, firstInLine, i);
                        lineAccu += lineSize.Width;
                        lineSize = sz;

                        if (sz.Height > arrangeBounds.Height)
                        {
                            ArrangeRow(lineAccu, sz, arrangeBounds.Height, i, i + 1);
                            lineAccu += sz.Width;
                            lineSize = new Size();
                            firstInLine = i + 1;
                            continue;
                        }

                        firstInLine = i;
                    }
                    else
                    {
                        lineSize.Width = Math.Max(sz.Width, lineSize.Width);
                        lineSize.Height += sz.Height;
                    }
                }

                // When the last child was oversized, firstInLine already equals Count, so no empty
                // trailing column is arranged.
                if (firstInLine < children.Count)
                    ArrangeRow(lineAccu, lineSize, arrangeBounds.Height, firstInLine, children.Count);
            }

            // Returning arrangeBounds makes the panel take all the space it is given, whatever
            // size measure reported.
            return arrangeBounds;
        }

        /// <summary>
        /// y is the top of the line, lineSize its summed width and tallest height, and start to end
        /// a half-open child range. Children are grouped by their resolved alignment, so the visual
        /// order is all Left children, then Center, then Right, each group in child order;
        /// IsFirstInLine and IsLastInLine follow child order, not this visual order.
        /// </summary>
        private void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end)
        {
            UIElementCollection children = InternalChildren;

            Dictionary<HorizontalAlignment, List<UIElement>> horizontalAlignments = new Dictionary<HorizontalAlignment, List<UIElement>>()
                                                                                    {
                                                                                        { HorizontalAlignment.Left  , new List<UIElement>() },
                                                                                        { HorizontalAlignment.Center, new List<UIElement>() },
                                                                                        { HorizontalAlignment.Right , new List<UIElement>() },
                                                                                    };

            for (int i = start; i < end; ++i)
            {
                UIElement child = children[i];
                HorizontalAlignment alignment = this.HorizontalContentAlignment;
                FrameworkElement cfe = child as FrameworkElement;

                // FrameworkElement defaults HorizontalAlignment to Stretch, so a child without an
                // explicit value takes the panel's HorizontalContentAlignment, and a plain
                // UIElement always does.
                if (cfe != null && cfe.HorizontalAlignment != HorizontalAlignment.Stretch)
                {
                    alignment = cfe.HorizontalAlignment;
                }

                // Stretch is rejected because each child is placed at its own desired width; a
                // Stretch panel value with Stretch children throws during arrange.
                if (alignment == HorizontalAlignment.Stretch)
                {
                    // This arranger cannot handle Stretch.
                    throw new InvalidOperationException(HorizontalAlignment.Stretch + " is not a supported horizontal Alignment by this panel");
                }

                horizontalAlignments[alignment].Add(child);
            }

            // calculate the free space on the line
            double accumulatedAdjustedSpace = (boundsWidth - lineSize.Width) / 2.0;

            // position elements
            double accumulatedX = 0.0;
            // Half the free space follows each group, so Left starts at 0, Center starts after the
            // Left widths plus one half, and Right ends at the bound. Example: bounds 100 with a
            // 10-wide Left child and a 30-wide Right child leave 60 free, halves of 30, so Left
            // spans 0 to 10 and Right 70 to 100. A line wider than the bounds, such as one
            // oversized child, makes the half negative, so centered or right-aligned content
            // starts left of zero.
            foreach (HorizontalAlignment xAlignment in new[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right })
            {
                foreach (UIElement child in horizontalAlignments[xAlignment])
                {
                    // Every child in a line gets the full line height, regardless of its own
                    // desired height.
                    child.Arrange(new Rect(accumulatedX, y, child.DesiredSize.Width, lineSize.Height));
                    accumulatedX += child.DesiredSize.Width;
                }

                accumulatedX += accumulatedAdjustedSpace;
            }
        }

        /// <summary>
        /// Column counterpart of ArrangeLine: x is the column's left edge, lineSize its widest
        /// child and summed height, and the Top, Center and Bottom groups are stacked with half the
        /// free height after each.
        /// </summary>
        private void ArrangeRow(double x, Size lineSize, double boundsHeight, int start, int end)
        {
            UIElementCollection children = InternalChildren;

            Dictionary<VerticalAlignment, List<UIElement>> verticalAlignments = new Dictionary<VerticalAlignment, List<UIElement>>()
                                                                                {
				                                                                    { VerticalAlignment.Top   , new List<UIElement>() },
				                                                                    { VerticalAlignment.Center, new List<UIElement>() },
				                                                                    { VerticalAlignment.Bottom, new List<UIElement>() },
			                                                                    };

            for (int i = start; i < end; ++i)
            {
                UIElement child = children[i];
                VerticalAlignment alignment = this.VerticalContentAlignment;
                FrameworkElement cfe = child as FrameworkElement;
                // As in ArrangeLine, a Stretch child falls back to the panel's
                // VerticalContentAlignment, which must not itself be Stretch.
                if (cfe != null && cfe.VerticalAlignment != VerticalAlignment.Stretch)
                {
                    alignment = cfe.VerticalAlignment;
                }

                if (alignment == VerticalAlignment.Stretch)
                {
                    // This arranger cannot handle Stretch.
                    throw new InvalidOperationException(VerticalAlignment.Stretch + " is not a supported vertical Alignment by this panel");
                }

                verticalAlignments[alignment].Add(child);
            }

            // calculate the free space on the line
            double accumulatedAdjustedSpace = (boundsHeight - lineSize.Height) / 2.0;

            // position elements
            double accumulatedY = 0.0;
            // Example: column height 100 with a 20-high Top child and a 40-high Center child
            // leaves 40 free, halves of 20, so Top spans 0 to 20 and Center 40 to 80, midway
            // between the Top group and the bottom edge.
            foreach (VerticalAlignment yAlignment in new[] { VerticalAlignment.Top, VerticalAlignment.Center, VerticalAlignment.Bottom })
            {
                foreach (UIElement child in verticalAlignments[yAlignment])
                {
                    // In a column every child gets the full column width.
                    child.Arrange(new Rect(x, accumulatedY, lineSize.Width, child.DesiredSize.Height));
                    accumulatedY += child.DesiredSize.Height;
                }

                accumulatedY += accumulatedAdjustedSpace;
            }
        }
    }
}
