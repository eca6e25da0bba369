using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace MelnoTec.Common.WPF
{
    /// <summary>
    /// Helpers for showing WPF windows over WPF or native owners and for window sizes on the
    /// screen.
    /// </summary>
    public static class WPFExtensions
    {
        [DllImport("user32.dll", EntryPoint = "GetWindowRect", SetLastError = true)]
        private static extern bool NativeGetWindowRect(IntPtr hWnd, out NativeRect rect);

        /// <summary>
        /// Shows the window modally over the given owner window (or on its own without one).
        /// </summary>
        public static bool? ShowDialog(this Window wnd, Window owner)
        {
            if (owner != null && owner != wnd)
                wnd.Owner = owner;
            return wnd.ShowDialog();
        }

        /// <summary>
        /// Shows the window modally over the native window with the given handle (or on its own for
        /// IntPtr.Zero).
        /// </summary>
        public static bool? ShowDialog(this Window wnd, IntPtr owner)
        {
            if (owner != IntPtr.Zero)
                new WindowInteropHelper(wnd).Owner = owner;
            return wnd.ShowDialog();
        }

        /// <summary>
        /// Shows the window modally through an invisible owner form over the native handle, so a
        /// hosting form or a window of another thread is blocked while the dialog is open.
        /// </summary>
        public static bool? HostDialog(this Window wnd, IntPtr owner)
        {
            return DialogOwnerForm.ShowModalDialog(wnd, owner);
        }

        /// <summary>
        /// SourceInitialized handler: fits a window that is larger than the working area of its
        /// screen into it.
        /// </summary>
        public static void WindowSourceInitialized(object sender, EventArgs e)
        {
            var wnd = sender as Window;
            if (wnd == null)
                return;

            GetWindowSize(wnd, wnd, out var height, out var width);
            if (wnd.Height > height)
                wnd.Height = height;
            if (wnd.Width > width)
                wnd.Width = width;
        }

        /// <summary>
        /// Gets the working area of the screen that holds the window (the primary screen while it
        /// has no handle yet), in device independent units of the visual.
        /// </summary>
        public static void GetWindowSize(this Window wnd, Visual visual, out double height, out double width)
        {
            visual.GetWindowSize(new WindowInteropHelper(wnd).Handle, out height, out width);
        }

        /// <summary>
        /// Gets the working area of the screen that holds the window with the given handle, in device independent
        /// units of the visual.
        /// </summary>
        public static void GetWindowSize(this Visual visual, IntPtr handle, out double height, out double width)
        {
            var screen = System.Windows.Forms.Screen.FromHandle(handle);
            var dpi = GetDpi(visual);
            if (!HasValidValues(dpi))
                dpi = new DpiScale(1, 1);

            height = screen.WorkingArea.Height / dpi.DpiScaleY;
            width = screen.WorkingArea.Width / dpi.DpiScaleX;
        }

        internal static bool GetWindowRect(IntPtr hwnd, out NativeRect rect)
        {
            return NativeGetWindowRect(hwnd, out rect);
        }

        /// <summary>
        /// Gives the window this size (device-independent units); an empty or zero size leaves it as it is.
        /// </summary>
        public static void SetSize(this Window wnd, Size size)
        {
            if (!size.IsEmpty && size.Width > 0 && size.Height > 0)
            {
                wnd.Width = size.Width;
                wnd.Height = size.Height;
            }
        }

        /// <summary>
        /// The window's size (its normal size when it is maximized or minimized), to give it again with SetSize.
        /// </summary>
        public static Size GetSize(this Window wnd)
            => wnd.WindowState == WindowState.Normal || wnd.RestoreBounds.IsEmpty ? new Size(wnd.ActualWidth, wnd.ActualHeight) : wnd.RestoreBounds.Size;

        /// <summary>
        /// Position of the window's top left corner on the screen, in pixels.
        /// </summary>
        public static void GetWindowPosition(this Window wnd, out int left, out int top)
        {
            GetWindowRect(new WindowInteropHelper(wnd).Handle, out var rect);
            left = rect.Left;
            top = rect.Top;
        }

        /// <summary>
        /// Moves the window's top left corner to the given screen position in pixels.
        /// </summary>
        public static void SetWindowPosition(this Window wnd, int left, int top)
        {
            var dpi = GetDpi(wnd);
            if (!HasValidValues(dpi))
                dpi = new DpiScale(1, 1);
            wnd.Left = left / dpi.DpiScaleX;
            wnd.Top = top / dpi.DpiScaleY;
        }

        public static DpiScale GetDpi(Visual visual)
        {
            return VisualTreeHelper.GetDpi(visual);
        }

        /// <summary>
        /// False for zero, negative or not finite scale factors.
        /// </summary>
        public static bool HasValidValues(DpiScale dpi)
        {
            return dpi.DpiScaleX > 0 && dpi.DpiScaleY > 0 && UtilityFunctions.IsFinite(dpi.DpiScaleX) && UtilityFunctions.IsFinite(dpi.DpiScaleY);
        }
    }
}
