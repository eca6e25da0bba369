/*
 * Provides WPF helpers: value converters for dates, collection emptiness and byte counts, an
 * attached property that keeps keyboard focus in step with a bound bool, a grid that spaces its
 * children, a DevExpress grid service, and a wait helper for dispatcher-backed tasks.
 * Multi-resolution images work in three parts. DynResImageImageSource wraps each frame of a bitmap
 * in a DysResImageSourceWrapper and reports size, format and pixels from one current frame. When
 * DynResImage gets such a source, it picks that current frame for its layout size and keeps one
 * frame per pixel area; when rendering it draws the smallest kept frame that covers its device
 * pixel area. Any other image source is drawn as is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI.Interactivity;
using System.Reflection;

namespace MelnoTec.Common.WPF
{
    public class CommonThemeAttribute : Attribute
    {
        //indicates the preffered common theme for this assembly

        readonly string themeName;
        public CommonThemeAttribute(string themeName)
        {
            this.themeName = themeName;
        }

        public string ThemeName
        {
            get { return themeName; }
        }
    }

    public class DateTimeConverter : IValueConverter
    {
        /// <summary>
        /// "d" is the .NET standard short date pattern, so by default only the date part is shown,
        /// formatted for the binding culture.
        /// </summary>
        private string _formatString = "d";

        public DateTimeConverter()
        {
        }

        public string FormatString
        {
            get { return this._formatString; }
            set { this._formatString = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // A format string that the culture cannot apply throws here; the empty catch turns
            // that into a null result, the same result a non-DateTime value gets.
            try
            {
                if (value is DateTime)
                {
                    DateTime dt = (DateTime)value;
                    return dt.ToString(this.FormatString, culture);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The conversion is one-way: pushing a value back from the target throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

 
    public static class DispatcherTaskHelper
    {
        /// <summary>
        /// Cached the first time a matching task is seen and reused by every later call, so the
        /// reflection lookup runs only once.
        /// </summary>
        static PropertyInfo asyncStateProperty;

        public static void WaitDispatcherTask(this Task t)
        {
            // The type is matched by its full name as a string, because WPF does not expose the
            // task's async state type publicly; tasks from any other origin skip straight to
            // t.Wait().
            if (t.AsyncState != null && t.AsyncState.GetType().FullName == "System.Windows.Threading.DispatcherOperationTaskMapping")
            {
                try
                {
                    var asyncState = t.AsyncState;
                    if (asyncStateProperty == null)
                        asyncStateProperty = asyncState.GetType().GetProperty("Operation");
                    if (asyncStateProperty != null)
                    {
                        // Waiting on the DispatcherOperation itself, rather than on the task, is
                        // the route taken when the mapping exposes one; the method returns as soon
                        // as it completes.
                        if (asyncStateProperty.GetValue(asyncState) is DispatcherOperation dispOp)
                        {
                            dispOp.Wait();
                            return;
                        }
                    }
                    else
                        Logging.WriteError("Asynchronous state incorrect, waiting on task anyway.");
                }
                catch (Exception ex)
                {
                    // Reflection failures are only logged; control then falls through to the plain
                    // task wait below.
                    Logging.WriteException(ex);
                } 
            }
            t.Wait();
        }



    }

    public class DynResImage : Image
    {
        /// <summary>
        /// Holds one frame per distinct pixel area, smallest area first; it is rebuilt on each
        /// Source change and stays empty when Source is not a DynResImageImageSource.
        /// </summary>
        List<DysResImageSourceWrapper> _sortedSources = new List<DysResImageSourceWrapper>();

        static DynResImage()
        {
            // Hooking the inherited Source property's metadata lets every new Source assignment
            // rebuild the frame list before the next render.
            SourceProperty.OverrideMetadata(typeof(DynResImage),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSourceChanged)));

        }

        public DynResImage()
        {
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            //when the Dpi Changes, force a reselection of the images
            this.InvalidateVisual();
            base.OnDpiChanged(oldDpi, newDpi);
        }

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dynSource = d as DynResImage;
            if (dynSource != null)
            {
                dynSource.SourceChanged();
            }
        }

        void SourceChanged()
        {
            _sortedSources.Clear();

            var ids = this.Source as DynResImageImageSource;
            if (ids != null)
            {
                // The sizes passed are the element's logical Height and Width, not device pixels,
                // so the source's reported size follows layout size only.
                ids.SetTargetSizes((int)Height, (int)Width);
                SortFrames(ids);
            }
        }

        void SortFrames(DynResImageImageSource ids)
        {
            if (ids == null)
                return;
            // Frames are grouped by pixel area and the groups sorted smallest first. Within each
            // group the highest bit depth comes first, so First() keeps the deepest frame of each
            // size. For example, 16x16 at 8 and 32 bpp plus 32x32 at 32 bpp leave the 16x16 frame
            // at 32 bpp and the 32x32 frame.
            var sorted =
                from e in ids.GetWrappers()
                group e by e.PixelWidth * e.PixelHeight into g
                orderby g.Key
                select new { Key = g.Key, Frames = from d in g orderby d.BitsPerPixel descending select d };


            _sortedSources.AddRange(from e in sorted select e.Frames.First());
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (this.Source == null)
            {
                base.OnRender(dc);
                return;
            }

            var src = this.Source;
            // M11 and M22 are the horizontal and vertical DPI scale factors. A 32x32 element at
            // 150% gives 48 * 48 = 2304 device pixels.
            var transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            var size = RenderSize.Width * transform.M11 * RenderSize.Height * transform.M22;

            // With frames of 1024, 2304 and 4096 pixels and a size of 2304, the loop stops on the
            // 2304 frame. If no frame is large enough, src is left as the last, largest frame; an
            // empty list leaves src as Source itself.
            foreach (var wrapper in _sortedSources)
            {
                src = wrapper.Source;
                if (wrapper.PixelWidth * wrapper.PixelHeight >= size)
                    break;

                // finds the smallest source bitmap that is more than our desired width and height(logical to device so accounting for dpi).

                // the smallest sources are first, higher bit depth second so that images with greater depth will
                // prefrentially load, but only when existing in the same size.
            }

            // The chosen frame is always stretched into the full logical render size, so a larger
            // frame is scaled down rather than drawn at native size.
            dc.DrawImage(src, new Rect(new Point(0, 0), this.RenderSize));
        }
    }






    public class DynResImageImageSource : BitmapSource
    {
        DysResImageSourceWrapper _currentSource;

        public DynResImageImageSource(BitmapSource source)
        {
            if (source == null)
            {
                // Every instance needs at least one frame, because _currentSource is taken from
                // the first entry below.
                throw new ArgumentNullException("BitmapSource \"source\" is null!!");
            }




            // A decoded BitmapFrame that belongs to a multi-frame container contributes all of its
            // decoder's frames. Any other bitmap, or a frame without decoder frames, is wrapped
            // alone.
            var bf = source as BitmapFrame;

            if (bf != null && bf.Decoder?.Frames?.Count() > 0)
            {
                GetFrames(bf.Decoder.Frames);
            }
            else
            {
                GetFrames(new BitmapSource[] { source });
            }


            // Until SetTargetSizes runs, the current frame is the first frame in container or
            // input order, not the smallest one.
            _currentSource = _sortedSources.First();
            Freeze();
        }
        protected override Freezable CreateInstanceCore()
        {
            return _currentSource.Source;
        }

        public DynResImageImageSource(IEnumerable<BitmapSource> sources)
        {
            if (sources == null  || !sources.Any())
            {
                throw new ArgumentNullException("IEnumerable<BitmapSource> \"sources\" is null or empty!!");
            }

            GetFrames(sources);

            _currentSource = _sortedSources.First();
            Freeze();
        }

        void GetFrames(IEnumerable<BitmapSource> frames)
        {
            foreach (var f in frames)
            {
                _sortedSources.Add(new DysResImageSourceWrapper(f));
            }
        }

        /// <summary>
        /// Despite its name this list keeps the input order; SetTargetSizes and
        /// DynResImage.SortFrames each sort their own view of it.
        /// </summary>
        List<DysResImageSourceWrapper> _sortedSources = new List<DysResImageSourceWrapper>();

        /// <summary>
        /// Format, Palette, size, DPI, pixel copies and IsDownloading all come from the current
        /// frame, so they change together whenever SetTargetSizes picks another frame.
        /// </summary>
        public override PixelFormat Format
        {
            get
            {
                return _currentSource.Source.Format;
            }
        }

        public override int PixelWidth
        {
            get { return _currentSource.PixelWidth; }
        }

        public override int PixelHeight
        {
            get { return _currentSource.PixelHeight; }
        }

        public override double DpiX
        {
            get { return _currentSource.DpiX; }
        }

        public override double DpiY
        {
            get { return _currentSource.DpiY; }
        }

        public override BitmapPalette Palette
        {
            get { return _currentSource.Source.Palette; }
        }

        public override void CopyPixels(Array pixels, int stride, int offset)
        {
            _currentSource.Source.CopyPixels(pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            _currentSource.Source.CopyPixels(sourceRect, pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
            _currentSource.Source.CopyPixels(sourceRect, buffer, bufferSize, stride);
        }

        public override bool IsDownloading
        {
            get { return _currentSource.Source.IsDownloading; }
        }

        public override event EventHandler DownloadCompleted;

        public override event EventHandler<ExceptionEventArgs> DownloadFailed;

        public override event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        public override event EventHandler<ExceptionEventArgs> DecodeFailed;

        /// <summary>
        /// Exposes the wrappers in their input order so that DynResImage can build its own sorted,
        /// de-duplicated list.
        /// </summary>
        internal IEnumerable<DysResImageSourceWrapper> GetWrappers() => _sortedSources;

        /// <summary>
        /// Makes the frame that fits the element size the current one: the smallest frame that
        /// covers the area (higher bit depth first among equal sizes), else the largest. Size,
        /// format and pixels are then reported from that frame.
        /// </summary>
        internal void SetTargetSizes(int height, int width)
        {
            foreach (var wrapper in _sortedSources.OrderBy(a => a.PixelWidth * a.PixelHeight).ThenByDescending(a => a.BitsPerPixel))
            {
                _currentSource = wrapper;
                // The requested area is multiplied in long. For example, height 40 and width 40
                // need 1600 pixels; among 32x32 (1024) and 48x48 (2304) frames the loop stops on
                // 48x48.
                if (wrapper.PixelWidth * wrapper.PixelHeight >= (long)height * width)
                    break;
            }
        }
    }

    public class DysResImageSourceWrapper
    {
        BitmapSource _source;
        int _pixelWidth;
        int _pixelHeight;
        int _bpp;
        double _dpix;
        double _dpiy;
        /// <summary>
        /// Size, DPI and bit depth are read from the bitmap once, here, and kept as fixed values
        /// for sorting and selection.
        /// </summary>
        public DysResImageSourceWrapper(BitmapSource source)
        {
            Source = source;
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            DpiY = source.DpiY;
            DpiX = source.DpiX;

            // For a BitmapFrame whose decoder container format matches this GUID and which has a
            // thumbnail, the bit depth used for ranking comes from the thumbnail's format instead
            // of the frame's own format.
            if(source is BitmapFrame bf && bf.Decoder?.CodecInfo.ContainerFormat==new Guid("0AF1D87E-FCFE-4188-BDEB-A7906471CBE3") && bf.Thumbnail!=null)
                BitsPerPixel= bf.Thumbnail.Format.BitsPerPixel;
            else
                BitsPerPixel = source.Format.BitsPerPixel;
        }

        public BitmapSource Source
        {
            get { return _source; }
            private set { _source = value; }
        }

        public int PixelWidth
        {
            get { return _pixelWidth; }
            private set { _pixelWidth = value; }
        }

        public int PixelHeight
        {
            get { return _pixelHeight; }
            private set { _pixelHeight = value; }
        }

        public int BitsPerPixel
        {
            get { return _bpp; }
            private set { _bpp = value; }
        }

        public double DpiX
        {
            get { return _dpix; }
            private set { _dpix = value; }
        }

        public double DpiY
        {
            get { return _dpiy; }
            private set { _dpiy = value; }
        }
    }

    public class EnumerableHasContentToBooleanConverter : IValueConverter
    {
        private bool _inverse;
        public EnumerableHasContentToBooleanConverter()
        {
        }

        public bool Inverse
        {
            get { return _inverse; }
            set { _inverse = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A fresh enumerator that can move once means at least one item. Null and
            // non-enumerable values give false; a non-empty string counts as content because it
            // enumerates its characters.
            bool v = (value as System.Collections.IEnumerable)?.GetEnumerator()?.MoveNext() == true;
            // Inverse flips the result after the emptiness test, so with Inverse set an empty or
            // null value gives true.
            v = Inverse ? !v : v;
            return v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way; a value pushed back from the target becomes null.
            return null;
        }

        #endregion
    }

    public class EnumerableHasContentToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Hiding is the default, so an element for empty content keeps its layout space unless
        /// HiddenInsteadOfCollapsed is set to false.
        /// </summary>
        private bool _inverse, _useHiddenInsteadOfCollapsed = true;
        public EnumerableHasContentToVisibilityConverter()
        {
        }

        public bool HiddenInsteadOfCollapsed
        {
            get { return _useHiddenInsteadOfCollapsed; }
            set { _useHiddenInsteadOfCollapsed = value; }
        }

        public bool Inverse
        {
            get { return _inverse; }
            set { _inverse = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool v = (value as System.Collections.IEnumerable)?.GetEnumerator()?.MoveNext() == true;
            v = Inverse ? !v : v;
            // For example, with default settings an empty list gives Hidden; with Inverse set it
            // gives Visible.
            return v ? Visibility.Visible : HiddenInsteadOfCollapsed ? Visibility.Hidden : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Converts file sizes in bytes to easily human readable forms
    /// </summary>
    public class FileSizeDisplayConverter : IValueConverter
    {
        public FileSizeDisplayConverter()
        {
        }
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a long is converted; an int or any other type, and any negative value, give an
            // empty string.
            if (value is long longValue)
            {
                if (longValue >= 0)
                {
                    // The byte count is rounded up to whole kilobytes of 1024 bytes, so 1 byte
                    // shows "1 KB", 1500 bytes (1.46) show "2 KB" and 0 shows "0 KB".
                    return string.Format("{0:F0} KB", Math.Ceiling(longValue / 1024.0));
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }


    public static class FocusExtension
    {
        /// <summary>
        /// The property is a nullable bool that binds two-way by default, so focus changes on the
        /// element flow back to the bound view model value.
        /// </summary>
        public static readonly DependencyProperty IsKeyFocusedProperty =
          DependencyProperty.RegisterAttached("IsKeyFocused", typeof(bool?), typeof(FocusExtension),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIsKeyFocusedChanged))
            {
                BindsTwoWayByDefault = true
            });


        public static bool? GetIsKeyFocused(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (bool?)element.GetValue(IsKeyFocusedProperty);
        }

        public static void SetIsKeyFocused(DependencyObject element, bool? value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(IsKeyFocusedProperty, value);
        }

        private static void OnIsKeyFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast requires the property to be attached to a FrameworkElement; any other
            // DependencyObject throws here.
            var fe = (FrameworkElement)d;

            if (fe.Focusable)
            {
                // The default value is null, so the focus-within handler is attached the first
                // time a value is set and not again after true/false changes.
                if (e.OldValue == null)
                {
                    fe.IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
                }

                //If false, wait till visible
                if (!fe.IsVisible)
                {
                    // A hidden element cannot take focus, so focusing is deferred to
                    // OnIsVisibleChanged once it becomes visible.
                    fe.IsVisibleChanged += OnIsVisibleChanged;
                }

                if (e.NewValue != null && e.NewValue is bool && (bool)e.NewValue == true)
                {
                    if (!fe.IsKeyboardFocusWithin)
                        fe.Dispatcher.BeginInvoke(((Action)delegate { Keyboard.Focus(fe); }), DispatcherPriority.Render);
                }
            }
        }

        private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null && fe.IsVisible)
            {
                // A null property value counts as false here, and the handler stays attached until
                // the element becomes visible while the value is true.
                if ((bool)(fe.GetValue(IsKeyFocusedProperty) ?? false))
                {
                    fe.IsVisibleChanged -= OnIsVisibleChanged;
                    fe.Focus();
                }
            }
        }

        private static void OnIsKeyboardFocusWithinChanged(object sender,
          DependencyPropertyChangedEventArgs e)
        {
            var fe = (FrameworkElement)sender;
            // The write-back is queued on the dispatcher so that the focus change completes before
            // the bound value is updated.
            fe?.Dispatcher.BeginInvoke((Action)delegate
            {
                // Writing only when the stored value differs stops a redundant change notification
                // from re-entering OnIsKeyFocusedChanged.
                if (fe.GetValue(IsKeyFocusedProperty)?.Equals(fe.IsKeyboardFocusWithin) != true)
                {
                    fe.SetValue(IsKeyFocusedProperty, fe.IsKeyboardFocusWithin);
                }
            });
        }
    }


    public class GridExtensionService: ServiceBase, IGridExtensionService
    {
        public GridExtensionService()
        {
        }

        #region Dependency Properties

        /// <summary>
        /// The property is registered under the name "Grid", so XAML and bindings refer to it by
        /// that name.
        /// </summary>
        public static readonly DependencyProperty GridControlProperty = DependencyProperty.Register(
            "Grid", typeof(GridControl), typeof(GridExtensionService), new PropertyMetadata(null));

        public GridControl Grid
        {
            get { return (GridControl)GetValue(GridControlProperty); }
            set { SetValue(GridControlProperty, value); }
        }

        #endregion

        #region IGridExtensionService
        #region Methods

        public void EditSelectedRow()
        {
            // Opens the editor on the grid's current row, e.g. right after a new row was selected.
            Grid.View.ShowEditor();
        }

        public void Refresh()
        {
            // Both methods require Grid to be set; with no grid assigned, calling them throws.
            Grid.RefreshData();
        }
        #endregion
        #endregion

    }

    public class GridWithMargin : Grid
    {
        public GridWithMargin()
        {

        }

        /// <summary>
        /// Changes affect both measure and arrange, so setting the value through XAML or a binding,
        /// which skips the CLR setter, still reaches UpdateChildMargins through MeasureOverride.
        /// </summary>
        public static readonly DependencyProperty ChildMarginProperty = DependencyProperty.Register(
            "ChildMargin", typeof(Thickness), typeof(GridWithMargin), new FrameworkPropertyMetadata(new Thickness(5), FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure));
        public Thickness ChildMargin
        {
            get
            {
                return (Thickness)GetValue(ChildMarginProperty);
            }
            set
            {
                SetValue(ChildMarginProperty, value);
                UpdateChildMargins();
            }
        }

        public void UpdateChildMargins()
        {
            // These hold the highest row and column index used by any child, not the number of
            // rows and columns defined on the grid.
            int columnsCount = 0;
            int rowsCount = 0;

            foreach (UIElement child in InternalChildren)
            {
                int childRow = GetRow(child);
                int childColumn = GetColumn(child);
                if (childRow > rowsCount)
                {
                    rowsCount = childRow;
                }
                if (childColumn > columnsCount)
                {
                    columnsCount = childColumn;
                }
            }

            foreach (UIElement element in InternalChildren)
            {
                var child = element as FrameworkElement;
                if (child == null)
                    continue;

                int childRow = GetRow(child);
                int childColumn = GetColumn(child);
                // Interior sides get half of ChildMargin, so two neighbours together leave the
                // full margin between them. Sides on the outer edge get none.
                double leftFactor = 0.5;
                double topFactor = 0.5;
                double rightFactor = 0.5;
                double bottomFactor = 0.5;

                if (childRow == 0)
                {
                    topFactor = 0;
                }
                if (childRow == rowsCount)
                {
                    bottomFactor = 0;
                }

                if (childColumn == 0)
                {
                    leftFactor = 0;
                }
                if (childColumn == columnsCount)
                {
                    rightFactor = 0;
                }

                // With the default margin of 5 in a 2x2 layout, the child at row 0, column 0 gets
                // (0, 0, 2.5, 2.5) and the child at row 1, column 1 gets (2.5, 2.5, 0, 0).
                child.Margin = new Thickness(ChildMargin.Left * leftFactor, ChildMargin.Top
                    * topFactor, ChildMargin.Right * rightFactor, ChildMargin.Bottom
                    * bottomFactor);
            }
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            // Margins are recomputed before each measure so that children added or moved since the
            // last pass get edge-aware spacing.
            UpdateChildMargins();
            return base.MeasureOverride(availableSize);
        }
    }
}
