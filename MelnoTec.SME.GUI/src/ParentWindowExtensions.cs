using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.SME.GUI
{
    public static class ParentWindowExtensions
    {
        /// <summary>
        /// The parent window as hosting window (for WaitWindow and the uploaders): the window itself
        /// when it is one (e.g. <see cref="SMEHelperService"/>), else a wrapper that hosts dialogs
        /// through it. Null stays null.
        /// </summary>
        public static IHostingWindow ToIWindow(this IParentWindow pwin)
        {
            if (pwin == null)
                return null;
            return pwin as IHostingWindow ?? new ParentHostingWindow(pwin);
        }

        private sealed class ParentHostingWindow : IHostingWindow
        {
            private readonly IParentWindow m_parent;

            public ParentHostingWindow(IParentWindow parent)
            {
                m_parent = parent;
            }

            public IntPtr Handle => m_parent.Handle;

            public bool InvokeRequired => m_parent.InvokeRequired;

            public void Invoke(Action action) => m_parent.Invoke(action);

            public T Invoke<T>(Func<T> action) => m_parent.Invoke(action);

            public Task InvokeAsync(Action action) => m_parent.InvokeAsync(action);

            public Task<T> InvokeAsync<T>(Func<T> action) => m_parent.InvokeAsync(action);

            public DialogResult HostDialog(Form form) => m_parent.HostDialog(form);

            public bool? HostDialog(Window wnd) => m_parent.HostDialog(wnd);
        }
    }
}
