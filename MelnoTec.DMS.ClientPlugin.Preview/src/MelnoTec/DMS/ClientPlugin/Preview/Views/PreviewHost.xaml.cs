using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview.Models;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Frame of a preview: the toolbar with the file's and the current page's actions, the attachments, zoom and paging
    /// above the preview control of the file type (PreviewControl). The DataContext is the file's PreviewModelBase.
    /// The host is the parent window that the toolbar's commands get (named ContainerControl, as the attachment items
    /// bind their parameter to it).
    /// </summary>
    public partial class PreviewHost : UserControl, IParentWindow
    {
        public static readonly DependencyProperty PreviewControlProperty =
            DependencyProperty.Register(nameof(PreviewControl), typeof(UIElement), typeof(PreviewHost));

        public PreviewHost()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The preview control of the file type (a PreviewBase), reused while the type stays the same.
        /// </summary>
        public UIElement PreviewControl
        {
            get { return (UIElement)GetValue(PreviewControlProperty); }
            set { SetValue(PreviewControlProperty, value); }
        }

        private void FileIcon_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && (DataContext as PreviewModelBase)?.FileActionProvider is IFileActionProvider provider)
            {
                provider.DragFiles(this);
            }
        }

        #region IParentWindow

        public string Id { get; } = Guid.NewGuid().ToString();

        public IntPtr Handle => (PresentationSource.FromVisual(this) as HwndSource)?.Handle ?? IntPtr.Zero;

        public bool InvokeRequired => !Dispatcher.CheckAccess();

        public void Invoke(Action action) => Dispatcher.Invoke(action);

        public T Invoke<T>(Func<T> action) => Dispatcher.Invoke(action);

        public Task InvokeAsync(Action action) => Dispatcher.InvokeAsync(action).Task;

        public Task<T> InvokeAsync<T>(Func<T> action) => Dispatcher.InvokeAsync(action).Task;

        public System.Windows.Forms.DialogResult HostDialog(System.Windows.Forms.Form form) => form.ShowDialog(this);

        public bool? HostDialog(Window wnd)
        {
            wnd.Owner = Window.GetWindow(this);
            return wnd.ShowDialog();
        }

        public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None)
            => Message.ShowMessageBox(this, message, caption, button, image, defaultResult);

        #endregion
    }
}
