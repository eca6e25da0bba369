/*
 * Adapts a WPF Window to IParentWindowEx, relaying its Closing and Closed events and reporting its
 * visibility, focus and activity. After the window closes, the reference is dropped. From then on
 * the state properties report false, CanClose returns true, and Close, Show and Activate have no
 * effect on it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using MelnoTec.DMS.ClientPlugin.API;
internal sealed class WpfWindowParent : WindowParent, IParentWindowEx
{
    private Window window;
    private string type;

    public event EventHandler Closed;

    public event CancelEventHandler Closing;

    public event EventHandler Activated;

    public event EventHandler Deactivated;

    public WpfWindowParent(Window window, string closedExternally)
        : base(window)
    {
        this.window = window;
        type = closedExternally;
        if (this.window != null)
        {
            this.window.Closing += Window_Closing;
            this.window.Closed += Window_Closed;
        }
    }

    
    /// <summary>
    /// Closing is refused while the window owns any window other than a WindowContentHolder. The
    /// check runs on the window's dispatcher thread, and a call from another thread waits on
    /// Invoke.
    /// </summary>
    public bool CanClose()
    {
        if (window == null)
        {
            return true;
        }

        var canClose = false;

        if (window.Dispatcher.CheckAccess())
        {
            return !window.OwnedWindows.Cast<Window>().Where(it => it is not WindowContentHolder).Any();
        }

        window.Dispatcher.Invoke(
            () =>
            {
                canClose = !window.OwnedWindows.Cast<Window>().Where(it => it is not WindowContentHolder).Any();
            });

        return canClose;
    }

    /// <summary>
    /// The handlers are detached before the reference is cleared, so the closed window no longer
    /// holds this wrapper through its events.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
        window.Closing -= Window_Closing;
        window.Closed -= Window_Closed;
        Closed?.Invoke(this, EventArgs.Empty);
        window = null;
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        Closing?.Invoke(this, e);
    }

    public bool CanFocus => window?.IsVisible == true && window?.IsEnabled == true;

    public bool Visible => window?.IsVisible == true;

    public bool IsFocussed => window?.IsActive == true;

    public string Type => type;

    public void Close()
    {
        window?.Close();
    }

    /// <summary>
    /// Activated is raised after the Invoke call, even when the window has already closed.
    /// </summary>
    public void Activate()
    {
        Invoke(() => window?.Activate());
        Activated?.Invoke(this, EventArgs.Empty);
    }

    public void Show()
    {
        Invoke(() => window?.Show());
    }

    public FrameworkElement GetWindowElement()
    {
        return window;
    }
}
