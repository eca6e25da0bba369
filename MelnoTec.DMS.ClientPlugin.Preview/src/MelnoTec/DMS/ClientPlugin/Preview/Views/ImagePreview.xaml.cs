/*
 * Shows a bitmap in a scroll viewer with zoom, orientation handling and drag-to-pan. The Image and
 * ImageOrientation dependency properties are bound to the data context, and a change to either
 * re-runs UpdateZoom, which rebuilds the layout transform and sizes the image from the shared
 * _internalZoomFactor. The zoom commands set that factor in one of four ways: stepping through a
 * fixed list, taking an explicit value, fitting to the width or fitting the whole page. They then
 * call UpdateZoom and write the resulting mode, and for explicit zooms the factor, back into
 * ZoomSettings. On Loaded the stored ZoomSettings mode is replayed, so a new preview starts at the
 * last chosen zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MelnoTec.Common;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Interaction logic for ImagePreview.xaml
    /// </summary>
    public partial class ImagePreview
    {
        /// <summary>
        /// Shares the ImageChanged callback with ImageOrientationProperty, so a new bitmap or a new
        /// orientation both resize and re-transform the image.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            nameof(Image),
            typeof(BitmapSource),
            typeof(ImagePreview),
            new PropertyMetadata(null, ImageChanged)
        );

        /// <summary>
        /// Defaults to 1, which adds no orientation transform; values 2 to 8 select a mirror and/or
        /// rotation in SetDynamicSizes, and any other value is treated like 1.
        /// </summary>
        public static readonly DependencyProperty ImageOrientationProperty = DependencyProperty.Register(
            nameof(ImageOrientation),
            typeof(int),
            typeof(ImagePreview),
            new PropertyMetadata(1, ImageChanged)
        );

        /// <summary>
        /// Ascending steps for ZoomIn and ZoomOut; both pick neighbours by position in this array,
        /// so it must stay sorted.
        /// </summary>
        private readonly double[] availableZoomFactors = [0.10, 0.25, 0.50, 0.75, 1.00, 1.25, 1.50, 2.00, 4.00, 5.00];

        /// <summary>
        /// Pointer position and scroll offsets recorded at mouse-down; each move computes the new
        /// offset from these, not from the previous move.
        /// </summary>
        private Point mouseDragStartInControl;
        private Point scrollOffsetAtDragStart;

        /// <summary>
        /// Scale from image pixels to device pixels, read by SetDynamicSizes; a value at or below 0
        /// makes sizing do nothing.
        /// </summary>
        private double _internalZoomFactor = 1;

        public ImagePreview(ZoomSettings zs) : base(zs)
        {
            InitializeComponent();

            ZoomInCommand = new DevExpress.Mvvm.DelegateCommand(ZoomIn, CanZoomIn);
            ZoomOutCommand = new DevExpress.Mvvm.DelegateCommand(ZoomOut, CanZoomOut);
            ZoomCommand = new DevExpress.Mvvm.DelegateCommand<double>(Zoom, CanZoom);
            ZoomPageWidthCommand = new DevExpress.Mvvm.DelegateCommand(ZoomPageWidth, CanZoomPageWidth);
            ZoomPageCommand = new DevExpress.Mvvm.DelegateCommand(ZoomPage, CanZoomPage);

            // Runs after load because the fit modes need ActualWidth, ActualHeight and a
            // presentation source, none of which are ready in the constructor.
            Loaded += delegate
            {
                UpdateZoom();
                if (ZoomSettings.Mode == ZoomSettings.ZoomMode.Page)
                {
                    ZoomPageCommand.Execute(null);
                }
                else if (ZoomSettings.Mode == ZoomSettings.ZoomMode.PageWidth)
                {
                    ZoomPageWidthCommand.Execute(null);
                }
                else
                {
                    ZoomCommand.Execute(ZoomSettings.ZoomFactor);
                }

                PreviewScroller.ScrollToVerticalOffset(0);
                PreviewScroller.ScrollToHorizontalOffset(0);
            };

            // These bindings name no source, so they resolve against the DataContext, which must
            // expose properties called ImageOrientation and Image.
            SetBinding(ImageOrientationProperty, new Binding(nameof(ImageOrientation)));
            SetBinding(ImageProperty, new Binding(nameof(Image)));
        }

        public BitmapSource Image
        {
            get
            {
                return (BitmapSource)GetValue(ImageProperty);
            }
            set
            {
                SetValue(ImageProperty, value);
            }
        }

        public int ImageOrientation
        {
            get
            {
                return (int)GetValue(ImageOrientationProperty);
            }
            set
            {
                SetValue(ImageOrientationProperty, value);
            }
        }

        private static void ImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImagePreview preview = d as ImagePreview;
            if (preview != null)
            {
                preview.UpdateZoom();
            }
        }

        /// <summary>
        /// Exceptions from sizing are logged and turned into IsFaulted plus a translated message
        /// instead of propagating; a successful pass clears both.
        /// </summary>
        private void UpdateZoom()
        {
            try
            {
                SetDynamicSizes();

                // Bild Fehlerfrei angezeigt -> IsFasulted = false und Errormeldung löschen
                IsFaulted = false;
                ErrorDisplay = String.Empty;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                IsFaulted = true;
                ErrorDisplay = Translator._(@"img_preview:disp_error");
            }
        }

        private void SetDynamicSizes()
        {
            if (_internalZoomFactor <= 0)
            {
                return;
            }

            //Transformation angleichen zum Dpi Wert
            PresentationSource source = PresentationSource.FromVisual(this);
            // Before loading or after detaching there is no composition target; sizing is skipped
            // and the Loaded handler catches up later.
            if (source?.CompositionTarget == null)
            {
                return;
            }
            Matrix toDevice = source.CompositionTarget.TransformToDevice;

            // Undoes the system DPI scaling so one image pixel maps to one device pixel: at 150%
            // scaling M11 is 1.5, giving a scale of about 0.667.
            List<Transform> transformations = [new ScaleTransform(1 / toDevice.M11, 1 / toDevice.M22)];
            //Rotations Angle immer horizontal sein
            switch (ImageOrientation)
            {
                // A TransformGroup applies its children in list order, after the DPI scale; codes
                // 5 to 8 each include a 90-degree turn, which is why ImageWidthToShow swaps axes
                // for them.
                case 2:// Mirror horizontal
                    transformations.Add(new ScaleTransform() { ScaleX = -1, ScaleY = 1 });
                    break;
                case 3:// Rotate 180
                    transformations.Add(new RotateTransform(180));
                    break;
                case 4://  Mirror vertical
                    transformations.Add(new RotateTransform(180));
                    transformations.Add(new ScaleTransform() { ScaleX = -1, ScaleY = 1 });
                    break;
                case 5://  Mirror horizontal and rotate 90° CW
                    transformations.Add(new RotateTransform(90));
                    transformations.Add(new ScaleTransform() { ScaleX = -1, ScaleY = 1 });
                    break;
                case 6:// Rotate 90° CW
                    transformations.Add(new RotateTransform(-90));
                    transformations.Add(new ScaleTransform() { ScaleX = -1, ScaleY = -1 });
                    break;
                case 7://  Mirror vertical and rotate 90° CW
                    transformations.Add(new RotateTransform(90));
                    transformations.Add(new ScaleTransform() { ScaleX = 1, ScaleY = -1 });
                    break;
                case 8:// Rotate 270° CW
                    transformations.Add(new RotateTransform(-90));
                    break;
                default:
                    break;
            }

            // The transforms and the group are frozen, which makes them read-only so WPF does not
            // need to track changes to them.
            TransformGroup transformGroup = new TransformGroup();
            foreach (var item in transformations)
            {
                if (item.CanFreeze)
                {
                    item.Freeze();
                }
                transformGroup.Children.Add(item);
            }
            if (transformGroup.CanFreeze)
            {
                transformGroup.Freeze();
            }
            PreviewImage.LayoutTransform = transformGroup;

            // Width and Height are set before the layout transform applies, so rotation swaps the
            // laid-out box: a 2000×1000 image at factor 0.5 gets 1000×500, and under code 6 it
            // lays out 500 wide and 1000 high before the DPI scale. With no Image this line throws
            // and UpdateZoom marks the preview faulted.
            PreviewImage.Width = _internalZoomFactor * Image.PixelWidth;
            PreviewImage.Height = _internalZoomFactor * Image.PixelHeight;
        }

        private void Canvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags start only over the image itself; capturing on the scroller keeps move and
            // button-up events arriving even after the pointer leaves it.
            if (PreviewImage.IsMouseOver)
            {
                mouseDragStartInControl = e.GetPosition(this);
                scrollOffsetAtDragStart.X = PreviewScroller.HorizontalOffset;
                scrollOffsetAtDragStart.Y = PreviewScroller.VerticalOffset;

                PreviewScroller.CaptureMouse();
            }
        }

        private void Canvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (PreviewScroller.IsMouseCaptured)
            {
                Point positionInControl = e.GetPosition(this);
                // Both branches reduce to start minus current, so the offset moves against the
                // pointer: dragging 30 px right from offset 100 sets offset 70, and the content
                // follows the pointer.
                Point distanceInControl = new Point(positionInControl.X > mouseDragStartInControl.X ? -(positionInControl.X - mouseDragStartInControl.X) :
                                                                  mouseDragStartInControl.X - positionInControl.X,
                                                                  positionInControl.Y > mouseDragStartInControl.Y ? -(positionInControl.Y - mouseDragStartInControl.Y) :
                                                                  mouseDragStartInControl.Y - positionInControl.Y);

                //Bereich Innerhalb der Scrolls anzeigen
                PreviewScroller.ScrollToHorizontalOffset(scrollOffsetAtDragStart.X + distanceInControl.X);
                PreviewScroller.ScrollToVerticalOffset(scrollOffsetAtDragStart.Y + distanceInControl.Y);
            }
        }

        private void Canvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PreviewScroller.IsMouseCaptured)
            {
                PreviewScroller.ReleaseMouseCapture();
            }
        }

        private void ZoomIn()
        {
            // CanZoomIn guarantees a larger step exists; from a fitted factor such as 0.8 this
            // jumps to 1.00.
            _internalZoomFactor = availableZoomFactors.First(z => z > _internalZoomFactor);

            UpdateZoom();
            // An explicit step leaves any fit mode, and the factor is saved as float so the next
            // preview's Loaded handler can restore it.
            ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
            ZoomSettings.ZoomFactor = (float)_internalZoomFactor;
        }

        private bool CanZoomIn()
        {
            return _internalZoomFactor < availableZoomFactors.Last();
        }

        private void ZoomOut()
        {
            // Picks the nearest smaller step, so 0.8 goes to 0.75; CanZoomOut guarantees one
            // exists.
            _internalZoomFactor = availableZoomFactors.Last(z => z < _internalZoomFactor);

            UpdateZoom();
            ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
            ZoomSettings.ZoomFactor = (float)_internalZoomFactor;
        }

        private bool CanZoomOut()
        {
            return _internalZoomFactor > availableZoomFactors.First();
        }

        private void Zoom(double zoom)
        {
            _internalZoomFactor = zoom;

            UpdateZoom();
            ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
            ZoomSettings.ZoomFactor = (float)_internalZoomFactor;
        }

        private bool CanZoom(double zoom)
        {
            // Exact double comparison: the command is disabled only when the requested factor
            // equals the current one.
            return _internalZoomFactor != zoom;
        }

        private void ZoomPageWidth()
        {
            // DPI falls back to 1:1 when it cannot be read, so the fit is then computed in
            // device-independent units.
            DpiScale dpi = WPFExtensions.GetDpi(this);
            if (!WPFExtensions.HasValidValues(dpi)) dpi = new DpiScale(1, 1);

            // Fits the displayed width into the control minus a 10-unit margin, in device pixels.
            // For example, ActualWidth 810 at 100% and a displayed width of 1600 px give 0.5. If
            // the height at that factor exceeds ActualHeight - 10, a vertical scrollbar will
            // appear, so its width is subtracted and the factor shrinks slightly.
            _internalZoomFactor = (ActualWidth - 10) * dpi.DpiScaleX / ImageWidthToShow();
            if (ImageHeightToShow() * _internalZoomFactor > (ActualHeight - 10) * dpi.DpiScaleY) //Wenn Bild höher als Anzeigbereich ist muss ScrollBarBreite berücksichtigt werden
            {
                _internalZoomFactor = (ActualWidth - 10 - SystemParameters.ScrollWidth) * dpi.DpiScaleX / ImageWidthToShow();
            }

            UpdateZoom();
            ZoomSettings.Mode = ZoomSettings.ZoomMode.PageWidth;
        }

        private bool CanZoomPageWidth()
        {
            DpiScale dpi = WPFExtensions.GetDpi(this);
            if (!WPFExtensions.HasValidValues(dpi)) dpi = new DpiScale(1, 1);

            // Repeats ZoomPageWidth's calculation so the command is enabled only when running it
            // would change the factor.
            double zoom = (ActualWidth - 10) * dpi.DpiScaleX / ImageWidthToShow();
            if (ImageHeightToShow() * zoom > (ActualHeight - 10) * dpi.DpiScaleY) //Wenn Bild höher als Anzeigbereich ist muss ScrollBarBreite berücksichtigt werden
            {
                zoom = (ActualWidth - 10 - SystemParameters.ScrollWidth) * dpi.DpiScaleX / ImageWidthToShow();
            }

            return _internalZoomFactor != zoom;
        }

        private void ZoomPage()
        {
            DpiScale dpi = WPFExtensions.GetDpi(this);
            if (!WPFExtensions.HasValidValues(dpi)) dpi = new DpiScale(1, 1);

            // Takes the smaller of the width fit and the height fit so the whole image is visible;
            // there is no scrollbar allowance here because neither dimension overflows.
            _internalZoomFactor = Math.Min((ActualWidth - 10) * dpi.DpiScaleX / ImageWidthToShow(), (ActualHeight - 10) * dpi.DpiScaleY / ImageHeightToShow());

            UpdateZoom();
            ZoomSettings.Mode = ZoomSettings.ZoomMode.Page;
        }

        private bool CanZoomPage()
        {
            DpiScale dpi = WPFExtensions.GetDpi(this);
            if (!WPFExtensions.HasValidValues(dpi)) dpi = new DpiScale(1, 1);

            double zoom = Math.Min((ActualWidth - 10) * dpi.DpiScaleX / ImageWidthToShow(), (ActualHeight - 10) * dpi.DpiScaleY / ImageHeightToShow());
            return _internalZoomFactor != zoom;
        }

        /// <summary>
        /// Liefert entweder Oder: 
        /// Horizontale Breite bei Hochrechenformat, wie sie Dargestellt ist
        /// Vertikale Breite bei Querfeldfomat, wie sie Dargestellt ist
        /// </summary>
        private int ImageWidthToShow()
        {            
            // Orientations 5 to 8 turn the image 90 degrees, so the displayed width is the pixel
            // height; returns 0 when no Image is set.
            return (ImageOrientation >= 5 ? Image?.PixelHeight : Image?.PixelWidth) ?? 0;
        }

        /// <summary>
        /// Liefert entweder Oder: 
        /// Vertikale Breite bei Hochformat, wie sie Dargestellt ist
        /// Horizontale Breite bei Querfeldformat, wie sie Dargestellt ist
        /// </summary>
        private int ImageHeightToShow()
        {
            return (ImageOrientation >= 5 ? Image?.PixelWidth : Image?.PixelHeight) ?? 0;
        }
    }
}
