/*
 * Computes the largest content size across all tabs and publishes it as ContentWidth and
 * ContentHeight. Loading and every change to the item collection trigger a recalculation, which
 * runs only once the control is loaded. For each tab it climbs from the tab's content up to the
 * enclosing element named "presenter", remembering the last ScrollViewer passed on the way. It
 * then measures that element against the ScrollViewer's viewport and adds the ScrollViewer's
 * padding. The maximum width and maximum height found across the tabs become the two properties.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    public class MaxSizeTabControl : DXTabControl
    {
        public MaxSizeTabControl()
        {
        }

        /// <summary>
        /// Holds the widest measured tab plus its ScrollViewer padding; it stays 0 until a loaded
        /// update finds a measurable tab, and every update overwrites it, with 0 if none is found.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth", typeof(double), typeof(MaxSizeTabControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(MaxSizeTabControl), new PropertyMetadata(0d));

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // Items may already exist before loading, but updateMaxSize returns at once while
            // IsLoaded is false, so the first real measurement happens here.
            updateMaxSize();
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            updateMaxSize();
        }

        private void updateMaxSize()
        {
            if (IsLoaded)
            {
                double maxHeight = 0;
                double maxWidth = 0;

                for (int i = 0; i < Items.Count; i++)
                {
                    // A tab whose container has not been generated yet yields null here and is
                    // skipped, as is a container whose content is not a FrameworkElement.
                    var container = ItemContainerGenerator.ContainerFromIndex(i) as ContentControl;

                    FrameworkElement maxSizeElement = null;
                    if (container?.Content is FrameworkElement)
                    {
                        maxSizeElement = container.Content as FrameworkElement;
                    }


                    if (maxSizeElement != null)
                    {
                        ScrollViewer scrollViewer = null;

                        // Each ScrollViewer met overwrites the previous one, so the one kept is
                        // the last found before the walk stops. The starting content element
                        // itself is checked too.
                        while (maxSizeElement != null)
                        {
                            if (maxSizeElement is ScrollViewer)
                            {
                                scrollViewer = maxSizeElement as ScrollViewer;
                            }

                            maxSizeElement = VisualTreeHelper.GetParent(maxSizeElement) as FrameworkElement;

                            // The walk stops at the first ancestor named "presenter", and that
                            // element is never checked for being a ScrollViewer. If no such
                            // ancestor exists, the walk ends at null and the tab is skipped below.
                            if (maxSizeElement?.Name == @"presenter")
                            {
                                break;
                            }
                        }

                        if (maxSizeElement != null)
                        {
                            // Measuring against the viewport lets the content fit the visible
                            // area; with no ScrollViewer, infinity lets the element report its
                            // full natural size.
                            maxSizeElement.Measure(new Size(scrollViewer?.ViewportWidth ?? double.PositiveInfinity, scrollViewer?.ViewportHeight ?? double.PositiveInfinity));

                            double heightPadding = 0;
                            double widthPadding = 0;

                            if (scrollViewer != null)
                            {
                                heightPadding = scrollViewer.Padding.Top + scrollViewer.Padding.Bottom;

                                widthPadding = scrollViewer.Padding.Left + scrollViewer.Padding.Right;
                            }

                            // Example: tab one measures 200x100 and tab two 150x300, each with
                            // padding 4 on every side; width becomes max(208, 158) = 208 and
                            // height becomes max(108, 308) = 308.
                            maxHeight = System.Math.Max(maxHeight, maxSizeElement.DesiredSize.Height + heightPadding);
                            maxWidth = System.Math.Max(maxWidth, maxSizeElement.DesiredSize.Width + widthPadding);
                        }
                    }
                }

                ContentHeight = maxHeight;
                ContentWidth = maxWidth;
            }
        }

        public double ContentWidth
        {
            get
            {
                return (double)GetValue(ContentWidthProperty);
            }
            set
            {
                SetValue(ContentWidthProperty, value);
            }
        }

        public double ContentHeight
        {
            get
            {
                return (double)GetValue(ContentHeightProperty);
            }
            set
            {
                SetValue(ContentHeightProperty, value);
            }
        }
    }
}
