/*
 * Adapts a WPF Window to the plugin's parent-window, WinForms owner, hosting and IWindow
 * interfaces. The native handle and the "Window->" + handle id are created lazily on first access,
 * on the window's dispatcher thread. Invoke and ShowMessage marshal work to that dispatcher when
 * needed. After the window closes, its references are cleared: actions then run on the calling
 * thread, or on the thread pool for the async forms, and Handle returns zero.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Threading.Tasks;
using System.Windows;

class WindowParent : IParentWindow, System.Windows.Forms.IWin32Window, IHostingWindow, MelnoTec.Common.IWindow
{
    Window _window;
    System.Windows.Interop.WindowInteropHelper _windowHelper;

    IntPtr _handle;
    String _id;
    
    public WindowParent(Window window)
    {
        _window = window;
        if(_window != null)
            _window.Closed += _window_Closed;
    }

    private void LazyLoadHandle()
    {
        // EnsureHandle may only run on the window's UI thread, so the work goes through Invoke.
        Invoke(() =>
        {
            if(_window != null)
            {
                _windowHelper = new System.Windows.Interop.WindowInteropHelper(_window);
                _windowHelper.EnsureHandle();
                _handle = _windowHelper.Handle;
                // IntPtr.ToString gives the handle in decimal, so handle 132456 yields
                // "Window->132456".
                _id = "Window->" + _handle.ToString();
            }
        });
    }

    public System.Windows.Forms.DialogResult HostDialog(System.Windows.Forms.Form form)
    {
        // Passing this as the owner reads Handle, which creates the native handle if it does not
        // exist yet.
        return form.ShowDialog(this);
    }

    public MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult)
    {
        if (InvokeRequired)
            return Invoke<MessageBoxResult>(() => ShowMessage(text, caption, buttons, icon, defaultResult));

        return Message.ShowMessageBox(_window, text, caption, buttons, icon, defaultResult, MessageBoxOptions.None);
    }

    public bool? HostDialog(Window window)
    {
        return WPFExtensions.ShowDialog(window, _window);
    }

    private void _window_Closed(object sender, EventArgs e)
    {
        // Unhooks before clearing the window so the wrapper does not keep the handler attached;
        // _id is not cleared, so Id keeps its last value after close.
        _window.Closed -= _window_Closed;
        
        _window = null;
        _windowHelper = null;
        _handle = IntPtr.Zero;
    }

    public string Id
    {
        get 
        {
            if (String.IsNullOrEmpty(_id))
                LazyLoadHandle();

            return _id;
        }
    }

    public IntPtr Handle
    {
        get 
        {
            // Once the window has closed, LazyLoadHandle finds no window and this keeps returning
            // IntPtr.Zero.
            if (_handle == IntPtr.Zero)
                LazyLoadHandle();

            return _handle;
        }
    }

    /// <summary>
    /// A closed or missing window never requires marshalling.
    /// </summary>
    public bool InvokeRequired => _window == null ? false : !_window.Dispatcher.CheckAccess();

    public void Invoke(Action action)
    {
        if (_window == null)
        {
            action();
            return;
        }

        _window.Dispatcher.Invoke(action);
    }

    public T Invoke<T>(Func<T> function)
    {
        if (_window == null)
            return function();

        return _window.Dispatcher.Invoke<T>(function);
    }

    public Task InvokeAsync(Action action)
    {
        if (_window == null)
            return Task.Run(action);

        return _window.Dispatcher.InvokeAsync(action).Task;
    }

    public Task<T> InvokeAsync<T>(Func<T> function)
    {
        if (_window == null)
            return Task.Run(function);

        return _window.Dispatcher.InvokeAsync(function).Task;
    }

    public static IParentWindow FromFrameworkElement(FrameworkElement visual)
    {
        if (visual == null)
            return null;

        // Returns null when the element is not inside a Window. Each call creates a new wrapper
        // that subscribes to that window's Closed event.
        var window = Window.GetWindow(visual);
        if (window != null)
            return new WindowParent(window);

        return null;
    }
}
