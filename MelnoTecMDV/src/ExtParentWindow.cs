/*
 * Adapts a plugin-supplied IParentWindow to the ParentWindow base class by forwarding identity,
 * handle, dialog hosting and thread marshalling to it. Only ShowMessage adds logic: when called
 * off the parent's thread, it re-enters itself through Invoke so the message box is shown on that
 * thread. Every member dereferences m_parent, so the constructor argument must not be null.
 */
using System;

using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
    class ExtParentWindow : ParentWindow
    {
        IParentWindow m_parent;
        public ExtParentWindow(IParentWindow parent)
        {
            m_parent = parent;
        }

        #region BaseClass
        public override string Id
        {
            get
            {
                return m_parent.Id;
            }
        }

        public override System.Windows.MessageBoxResult ShowMessage(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image, System.Windows.MessageBoxResult defaultResult)
        {
            // Inside Invoke, InvokeRequired is false, so the re-entered call forwards directly and
            // its result is returned through Invoke.
            if (InvokeRequired)
                return Invoke(() => ShowMessage(message, caption, button, image, defaultResult));
            return m_parent.ShowMessage(message, caption, button, image, defaultResult);
        }

        public override IntPtr Handle
        {
            get
            {
                return m_parent.Handle;
            }
        }

        public override bool InvokeRequired
        {
            get
            {
                return m_parent.InvokeRequired;
            }
        }

        public override void Invoke(Action action)
        {
            m_parent.Invoke(action);
        }
        public override T Invoke<T>(Func<T> action)
        {
            return m_parent.Invoke<T>(action);
        }
        public override System.Threading.Tasks.Task InvokeAsync(Action action)
        {
            return m_parent.InvokeAsync(action);
        }
        public override System.Threading.Tasks.Task<T> InvokeAsync<T>(Func<T> action)
        {
            return m_parent.InvokeAsync<T>(action);
        }
        public override bool? HostDialog(System.Windows.Window wnd)
        {
            return m_parent.HostDialog(wnd);
        }
        public override System.Windows.Forms.DialogResult HostDialog(System.Windows.Forms.Form form)
        {
            return m_parent.HostDialog(form);
        }

        #endregion
    }
}
