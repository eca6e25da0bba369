// Stand-in for DevExpress (DevExpress.Mvvm.UI): the service that lets a view model close, show, hide, activate or
// change the state of the window its view is in.
using System.Windows;

namespace DevExpress.Mvvm.UI
{
    public class CurrentWindowService : ServiceBase, ICurrentWindowService
    {
        // The window the element this service is attached to stands in (the element itself when it is a window).
        Window ActualWindow => AssociatedObject as Window ?? (AssociatedObject != null ? Window.GetWindow(AssociatedObject) : null);

        public void Close() => ActualWindow?.Close();

        public void SetWindowState(WindowState state)
        {
            var window = ActualWindow;
            if (window != null)
                window.WindowState = state;
        }

        public void Activate() => ActualWindow?.Activate();

        public void Hide() => ActualWindow?.Hide();

        public void Show() => ActualWindow?.Show();
    }
}
