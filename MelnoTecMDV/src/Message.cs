/*
 * Wraps the shared WPF message box so callers may pass any kind of owner, which Owner turns into a
 * FrameworkElement or null before every box is shown. Error writes the code, message and detail
 * lines to the log, then the exception, then shows a box whose caption carries the number. The
 * other public methods only fix the buttons and the icon, and a null caption becomes the library's
 * default caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using IWin32Window = System.Windows.Forms.IWin32Window;
using MelnoTec.Common;
using MelnoTec.Common.WPF;

namespace TorroNix
{
    /// <summary>
    /// The client's message boxes: the owner may be a parent window (anything with a window handle),
    /// a WPF element, a helper service or null (the active window). Errors carry a number and are
    /// logged with their exception and detail lines.
    /// </summary>
    internal static class Message
    {
        /// <summary>Error numbers that have a name.</summary>
        public static class ErrorType
        {
            /// <summary>
            /// A value for the code parameter of Error, which puts it into both the log line and
            /// the box caption.
            /// </summary>
            public const int Internal = 1;
        }

        private static FrameworkElement Owner(object owner)
        {
            // The cases are tried in order, so an object that is both a FrameworkElement and an
            // IWin32Window is used as the element. A null owner matches no type pattern and ends
            // in default.
            switch (owner)
            {
                case FrameworkElement element:
                    return element;
                case IHelperService helper:
                    return helper.CurrentWindow;
                case IWin32Window window:
                    // A zero handle gives null without a lookup. A handle with no WPF source, or a
                    // root visual that is not a FrameworkElement, also gives null.
                    return window.Handle == IntPtr.Zero ? null : HwndSource.FromHwnd(window.Handle)?.RootVisual as FrameworkElement;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A null caption is swapped for defaultCaption here, so the public methods can pass null
        /// on.
        /// </summary>
        private static MessageBoxResult Show(object owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
            => MelnoTec.Common.WPF.Message.ShowMessageBox(Owner(owner), message, caption ?? MelnoTec.Common.WPF.Message.defaultCaption, buttons, image);

        public static void Error(object owner, int code, Exception ex, IEnumerable<string> details, string message)
        {
            // For example, code 1, message "x" and details "a","b" log "Error 1: x", "a" and "b"
            // on three lines. An empty details list still adds one trailing newline; only null
            // adds nothing.
            Logging.WriteError($"Error {code}: {message}" + (details == null ? string.Empty : Environment.NewLine + string.Join(Environment.NewLine, details)));
            // The log entries are written before the box is shown.
            if (ex != null)
                Logging.WriteException(ex);
            // The caption is the translated format filled with the code. The box's result is
            // discarded.
            Show(owner, message, tr._("Fehler {0}", code), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>The box of the WPF library, with the owner as this class takes it.</summary>
        public static MessageBoxResult ShowMessageBox(object owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None, System.Windows.MessageBoxOptions options = System.Windows.MessageBoxOptions.None)
            => MelnoTec.Common.WPF.Message.ShowMessageBox(Owner(owner), message, caption ?? MelnoTec.Common.WPF.Message.defaultCaption, buttons, image, defaultResult, options);

        public static void ErrorBox(object owner, string message, string caption = null)
            => Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Hand);

        public static void Info(object owner, string message, string caption = null)
            => Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);

        public static void Warning(object owner, string message, string caption = null)
            => Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);

        public static MessageBoxResult Question(object owner, string message, string caption = null)
            => Show(owner, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

        /// <summary>
        /// The image overloads have no caption parameter, so they always show the default caption.
        /// </summary>
        public static MessageBoxResult Question(object owner, MessageBoxImage image, string message)
            => Show(owner, message, null, MessageBoxButton.YesNo, image);

        public static MessageBoxResult QuestionCancel(object owner, string message, string caption = null)
            => Show(owner, message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

        public static MessageBoxResult QuestionCancel(object owner, MessageBoxImage image, string message)
            => Show(owner, message, null, MessageBoxButton.YesNoCancel, image);

        public static MessageBoxResult OkCancel(object owner, string message, string caption = null)
            => Show(owner, message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

        public static MessageBoxResult OkCancel(object owner, MessageBoxImage image, string message)
            => Show(owner, message, null, MessageBoxButton.OKCancel, image);
    }
}
