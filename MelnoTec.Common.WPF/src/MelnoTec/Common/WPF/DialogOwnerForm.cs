using System;
using System.Windows;
using System.Windows.Interop;
using DevExpress.Xpf.Core;
using Form = System.Windows.Forms.Form;

namespace MelnoTec.Common.WPF
{
    /// <summary>
    /// Invisible form that stands between a native owner handle (a hosting Windows Forms form, a
    /// window of another thread or process) and a WPF dialog: the form is shown modally over the
    /// handle, which blocks that window, and the dialog is shown modally over the form. Without a
    /// handle the dialog is shown on its own.
    /// </summary>
    internal sealed class DialogOwnerForm : Form
    {
        private readonly Window m_dialog;
        private readonly Func<bool?> m_show;
        private bool? m_result;
        private Exception m_exception;

        private DialogOwnerForm(Window dialog, Func<bool?> show)
        {
            m_dialog = dialog;
            m_show = show;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Opacity = 0;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            try
            {
                new WindowInteropHelper(m_dialog).Owner = Handle;
                m_result = m_show();
            }
            catch (Exception ex)
            {
                // Handed to the caller after the form's modal loop has ended.
                m_exception = ex;
            }
            finally
            {
                Close();
            }
        }

        private static bool? Show(Window dialog, IntPtr owner, Func<bool?> show)
        {
            if (owner == IntPtr.Zero)
                return show();

            using (var form = new DialogOwnerForm(dialog, show))
            {
                form.ShowDialog(new NativeOwner(owner));
                if (form.m_exception != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(form.m_exception).Throw();
                return form.m_result;
            }
        }

        /// <summary>
        /// Shows a WPF window modally over the native owner.
        /// </summary>
        public static bool? ShowModalDialog(Window wnd, IntPtr owner)
        {
            return Show(wnd, owner, wnd.ShowDialog);
        }

        /// <summary>
        /// Shows the message box modally over the native owner; its result is then in
        /// DialogButtonResult.
        /// </summary>
        public static void ShowMessageBox(ThemedMessageBoxWindow box, MessageBoxButton buttons, MessageBoxResult defaultResult, IntPtr owner)
        {
            Show(box, owner, () => box.ShowDialog(buttons, defaultResult));
        }

        private sealed class NativeOwner : System.Windows.Forms.IWin32Window
        {
            public NativeOwner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
