/*
 * Declares attached properties that carry an adorner's size, the position of the element it points
 * at, and the point lists used to draw it. Setting AdornerWidth, AdornedOffsetX or AdornedWidth
 * runs Update. Update rebuilds three shapes from those values and writes them back into Points,
 * BottomPoints and InvPoints, so a template can bind its polygons to the outputs. The other
 * properties are plain two-way storage with no side effects.
 */
using System.Windows;
using System.Windows.Media;

namespace TorroNix.HomeView
{
    public class AdornerExt
    {

        /// <summary>
        /// Width of the band in Update's shapes, from x = 0 to x = AdornerWidth; a change rebuilds
        /// all three point lists.
        /// </summary>
        public static readonly DependencyProperty AdornerWidthProperty =
            DependencyProperty.RegisterAttached("AdornerWidth", typeof(double), typeof(AdornerExt), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Update));

        /// <summary>
        /// Registered without a change callback, so setting it does not rebuild the point lists.
        /// </summary>
        public static readonly DependencyProperty AdornerHeightProperty =
            DependencyProperty.RegisterAttached("AdornerHeight", typeof(double), typeof(AdornerExt), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Left edge of the adorned element in the band's coordinates; together with AdornedWidth
        /// it sets where the pointer triangle sits.
        /// </summary>
        public static readonly DependencyProperty AdornedOffsetXProperty =
            DependencyProperty.RegisterAttached("AdornedOffsetX", typeof(double), typeof(AdornerExt), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Update));

        public static readonly DependencyProperty AdornedWidthProperty =
            DependencyProperty.RegisterAttached("AdornedWidth", typeof(double), typeof(AdornerExt), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Update));

        /// <summary>
        /// Output of Update: the band outline with a notch; it has no callback, so Update writing
        /// it does not re-enter Update.
        /// </summary>
        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.RegisterAttached("Points", typeof(PointCollection), typeof(AdornerExt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Output of Update: the pointer triangle on its own, as an open three-point list.
        /// </summary>
        public static readonly DependencyProperty InvPointsProperty =
    DependencyProperty.RegisterAttached("InvPoints", typeof(PointCollection), typeof(AdornerExt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Output of Update: the plain band rectangle with no notch.
        /// </summary>
        public static readonly DependencyProperty BottomPointsProperty =
            DependencyProperty.RegisterAttached("BottomPoints", typeof(PointCollection), typeof(AdornerExt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(AdornerExt), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AdornerContentHeightProperty =
            DependencyProperty.RegisterAttached("AdornerContentHeight", typeof(double), typeof(AdornerExt), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SubMenuTemplateProperty =
            DependencyProperty.RegisterAttached("SubMenuTemplate", typeof(DataTemplate), typeof(AdornerExt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static void SetAdornedOffsetX(DependencyObject element, double value)
        {
            element.SetValue(AdornedOffsetXProperty, value);

        }

        public static double GetAdornedOffsetX(DependencyObject element)
        {
            return (double)element.GetValue(AdornedOffsetXProperty) ;
        }

        public static void SetAdornerWidth(DependencyObject element, double value)
        {
            element.SetValue(AdornerWidthProperty, value);
        }
        public static double GetAdornerWidth(DependencyObject element)
        {
            return (double)element.GetValue(AdornerWidthProperty) ;
        }

        public static void SetAdornedWidth(DependencyObject element, double value)
        {
            element.SetValue(AdornedWidthProperty, value);
        }

        public static double GetAdornedWidth(DependencyObject element)
        {
            return (double)element.GetValue(AdornedWidthProperty) ;
        }

        public static void SetPoints(DependencyObject element, PointCollection value)
        {
            element.SetValue(PointsProperty, value);
        }
        public static double GetAdornerHeight(DependencyObject element)
        {
            return (double)element.GetValue(AdornerHeightProperty) ;
        }

        public static void SetAdornerHeight(DependencyObject element, double value)
        {
            element.SetValue(AdornerHeightProperty, value);
        }

        public static double GetAdornerContentHeight(DependencyObject element)
        {
            return (double)element.GetValue(AdornerContentHeightProperty) ;
        }

        public static void SetAdornerContentHeight(DependencyObject element, double value)
        {
            element.SetValue(AdornerContentHeightProperty, value);
        }

        public static PointCollection GetPoints(DependencyObject element)
        {
            return (PointCollection)element.GetValue(PointsProperty);
        }
        public static PointCollection GetBottomPoints(DependencyObject element)
        {
            return (PointCollection)element.GetValue(BottomPointsProperty);
        }

        public static void SetBottomPoints(DependencyObject element, PointCollection value)
        {
            element.SetValue(BottomPointsProperty, value);
        }

        public static PointCollection GetInvPoints(DependencyObject element)
        {
            return (PointCollection)element.GetValue(InvPointsProperty);
        }

        public static void SetInvPoints(DependencyObject element, PointCollection value)
        {
            element.SetValue(InvPointsProperty, value);
        }

        /// <summary>
        /// Runs after one of the three registered inputs changes, so the getters already return the
        /// new value. The three collections are replaced with new instances rather than edited in
        /// place, and each replacement is stored through its own attached property.
        /// </summary>
        private static void Update(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            // Horizontal centre of the adorned element. Example: offset 40 and width 20 give x =
            // 50, so the triangle spans 42 to 58.
            var x = (GetAdornedOffsetX(element) + GetAdornedWidth(element)/2.0);

            // Closed outline 10 units high. The bottom edge is cut by a triangle whose tip reaches
            // up to (x, 0): with x = 50 the edge runs from the right to (58,10), up to (50,0),
            // down to (42,10), then on to (0,10).
            var pnts = new PointCollection();
            pnts.Add(new Point(0, 0));
            pnts.Add(new Point(GetAdornerWidth(element),0));
            pnts.Add(new Point(GetAdornerWidth(element), 10));
            pnts.Add(new Point(x +8, 10));
            pnts.Add(new Point(x , 0));
            pnts.Add(new Point(x - 8, 10));
            pnts.Add(new Point(0, 10));
            pnts.Add(new Point(0, 0));
            SetPoints(element, pnts);

            // The same 10-unit band as a closed rectangle with no cut-out.
            pnts = new PointCollection();
            pnts.Add(new Point(0, 0));
            pnts.Add(new Point(GetAdornerWidth(element), 0));
            pnts.Add(new Point(GetAdornerWidth(element), 10));
            pnts.Add(new Point(0, 10));
            pnts.Add(new Point(0, 0));
            SetBottomPoints(element, pnts);

            // The notch triangle alone. Its base sits at y = 11, one unit below the band's bottom
            // edge at 10.
            pnts = new PointCollection();
            pnts.Add(new Point(x - 8, 11));
            pnts.Add(new Point(x, 0));
            pnts.Add(new Point(x + 8, 11));

            SetInvPoints(element, pnts);
        }

        public static bool GetIsSelected(DependencyObject element)
        {
            return (bool)element.GetValue(IsSelectedProperty);
        }

        public static void SetIsSelected(DependencyObject element, bool value)
        {
            element.SetValue(IsSelectedProperty, value);
        }

        public static DataTemplate GetSubMenuTemplate(DependencyObject element)
        {
            return (DataTemplate)element.GetValue(SubMenuTemplateProperty);
        }

        public static void SetSubMenuTemplate(DependencyObject element, DataTemplate value)
        {
            element.SetValue(SubMenuTemplateProperty, value);
        }

    }
}
