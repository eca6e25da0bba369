/*
 * Pairs a progress reporter with a parent window, so one object can both report progress and serve
 * as the parent. Every window member, from Id and Handle to invoking, dialog hosting and message
 * boxes, is passed straight to the wrapped IParentWindow.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace MelnoTec.SME.GUI.Progress
{
    public class ProgressParentWindow : IProgressParentWindow
    {
        private readonly IProgressStatus progress;
        private readonly IParentWindow parentWindow;

        /// <summary>
        /// Neither argument is checked. The parent must be non-null because each window member
        /// dereferences it, while progress is only handed out through Progress.
        /// </summary>
        public ProgressParentWindow(IProgressStatus progress, IParentWindow parent)
        {
            this.progress = progress;
            this.parentWindow = parent;
        }

        public IProgressStatus Progress => this.progress;
        public IParentWindow Parent => this.parentWindow;

        public string Id => this.Parent.Id;

        public IntPtr Handle => this.Parent.Handle;

        public bool InvokeRequired => this.Parent.InvokeRequired;

        /// <summary>
        /// Invoke, InvokeAsync and HostDialog add no behaviour of their own; any thread marshalling
        /// is whatever the parent does.
        /// </summary>
        public void Invoke(Action action)
        {
            this.Parent.Invoke(action);
        }

        public T Invoke<T>(Func<T> action)
        {
            return this.Parent.Invoke(action);
        }

        public Task InvokeAsync(Action action)
        {
            return this.Parent.InvokeAsync(action);
        }

        public Task<T> InvokeAsync<T>(Func<T> action)
        {
            return this.Parent.InvokeAsync<T>(action);
        }

        public DialogResult HostDialog(Form form)
        {
            return this.Parent.HostDialog(form);
        }

        public bool? HostDialog(Window wnd)
        {
            return this.Parent.HostDialog(wnd);
        }

        public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            return this.Parent.ShowMessage(message, caption, button, image, defaultResult);
        }
    }
}
