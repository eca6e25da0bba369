/*
 * Renders a named icon to an image by building an IconView off-screen with the given size and
 * foreground (gray when no colour is given) and drawing it into a RenderTargetBitmap. The stream
 * and byte forms encode that bitmap as PNG. The byte form builds on the stream form, which calls
 * RenderIconToImage once it is on an STA thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MelnoTec.Common.WPF;

namespace MelnoTec.SME.GUI
{
    public class IconRenderer
    {
        public static System.Windows.Media.Imaging.BitmapSource RenderIconToImage(string iconName, int width, int height)
        {
            return RenderIconToImage(iconName, width, height, Colors.Gray);
        }

        public static System.Windows.Media.Imaging.BitmapSource RenderIconToImage(string iconName, int width, int height, System.Windows.Media.Color foreground)
        {
            var iconView = new IconView();
            iconView.Width = width;
            iconView.Height = height;
            iconView.IconName = iconName;
            iconView.Foreground = new SolidColorBrush(foreground);
            // Layout is run by hand because the view is not shown in any window.
            iconView.Measure(new Size(width, height));
            iconView.Arrange(new Rect(new Size(width, height)));

            // A default HwndSource gives a parentless view a presentation source while it is
            // drawn; a view that already has a parent is not re-rooted.
            using (var source = new HwndSource(new HwndSourceParameters()) { RootVisual = VisualTreeHelper.GetParent(iconView) == null ? iconView : null })
            {
                // Waiting on an empty action at SystemIdle priority lets pending higher-priority
                // dispatcher work, such as layout, run before rendering.
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(() => { }));
                // At 96 DPI one unit is one pixel, so a 32×32 request gives a 32×32 bitmap.
                var bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bmp.Render(iconView);
                return bmp;
            }
        }

        public static byte[] RenderIconToImageBytes(string iconName, int width, int height)
        {
            return RenderIconToImageBytes(iconName, width, height, Colors.Gray);
        }

        public static byte[] RenderIconToImageBytes(string iconName, int width, int height, System.Windows.Media.Color foreground)
        {
            var stream = RenderIconToStream(iconName, width, height, foreground);
            return stream.ToArray();
        }

        public static MemoryStream RenderIconToStream(string iconName, int width, int height)
        {
            return RenderIconToStream(iconName, width, height, Colors.Gray);
        }

        public static MemoryStream RenderIconToStream(string iconName, int width, int height, System.Windows.Media.Color foreground)
        {
            // Off an STA thread, the call reruns itself on a new STA thread and blocks on Join;
            // resultStream is read only after Join returns.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
            {
                MemoryStream resultStream = null;
                var thread = new System.Threading.Thread(delegate ()
                {
                    resultStream = RenderIconToStream(iconName, width, height, foreground);
                });
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
                return resultStream;
            }

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(RenderIconToImage(iconName, width, height, foreground)));
            var stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            // Rewound so callers read the PNG from its start; ToArray in the byte form copies the
            // whole buffer either way.
            stream.Position = 0;
            return stream;
        }
    }
}
