/*
 * Attaches to a FrameworkElement and gives callers dispatcher marshalling, themed message boxes,
 * window closing and modal dialog hosting, all worked out from that element. Three lookups resolve
 * the owning window in different ways: CurrentWindow unwraps one embedded window to its owner,
 * ParentWindow prefers the inherited IEmbeddedWindow attached value, and Handle walks every
 * embedded owner and can fall back to a hosting WinForms form. ShowMessage, CloseWindow and Handle
 * marshal onto the element's dispatcher before touching windows. While attached, a weak handler on
 * the dispatcher marks one specific InvalidOperationException as handled.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;
using Control = System.Windows.Forms.Control;
using Form = System.Windows.Forms.Form;

namespace MelnoTec.Common.WPF;

public class HelperService : ServiceBase, IHelperService, IMessageBoxService, System.Windows.Forms.IWin32Window, IHostingWindow, IWindow
{
    /// <summary>
    /// Inherits down the element tree, and OverridesInheritanceBehavior lets the value reach
    /// elements where inheritance would normally stop; ParentWindow only uses the value if it is
    /// also a Window.
    /// </summary>
    public static readonly DependencyProperty IEmbeddedWindowProperty = DependencyProperty.RegisterAttached("IEmbeddedWindow", typeof(IEmbeddedWindow), typeof(HelperService), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));

    #region Properties

    public IHostingWindow IWindow => this;

    #region IThreadService

    /// <summary>
    /// Unwraps only one level: an embedded window yields its Owner, which may itself be embedded.
    /// </summary>
    public Window? CurrentWindow
    {
        get
        {
            var wnd = Window.GetWindow(AssociatedObject);
            if (wnd is IEmbeddedWindow)
                return wnd.Owner;
            return wnd;
        }
    }

    public Window? ParentWindow
    {
        get
        {
            if (AssociatedObject == null)
                return null;

            // The inherited embedded window wins over the window that actually contains the
            // element.
            return AssociatedObject.GetValue(IEmbeddedWindowProperty) as Window ?? Window.GetWindow(AssociatedObject);
        }
    }

    public FrameworkElement CurrentObject => AssociatedObject;

    public Dispatcher ThreadDispatcher => Dispatcher;

    /// <summary>
    /// Serves as the IWin32Window owner handle, so HostDialog(Form) parents WinForms dialogs to it;
    /// the lookup runs on the UI thread.
    /// </summary>
    public IntPtr Handle
    {
        get
        {
            if (InvokeRequired)
            {
                return Invoke(() => GetParentWindowHandle(AssociatedObject));
            }
            return GetParentWindowHandle(AssociatedObject);
        }
    }

    /// <summary>
    /// Example: an element in embedded window A, owned by embedded B, owned by main window M,
    /// yields M's handle. With no WPF window, as when the element is hosted inside WinForms, the
    /// form containing the HwndSource is used; otherwise IntPtr.Zero.
    /// </summary>
    public static IntPtr GetParentWindowHandle(FrameworkElement el)
    {
        var wnd = Window.GetWindow(el);
        while (wnd != null && wnd is IEmbeddedWindow)
            wnd = wnd.Owner;

        if (wnd != null)
            return new WindowInteropHelper(wnd).Handle;

        if (PresentationSource.FromVisual(el) is not HwndSource src)
            return IntPtr.Zero;

        if (Control.FromChildHandle(src.Handle)?.FindForm() is Form form)
            return form.Handle;

        return IntPtr.Zero;
    }

    public bool InvokeRequired
    {
        get { return !Dispatcher.CheckAccess(); }
    }

    #endregion

    #endregion

    #region Private Methods

    protected override void OnAttached()
    {
        base.OnAttached();
        // A weak handler keeps the dispatcher from holding this service alive after it is dropped.
        WeakEventManager<Dispatcher, DispatcherUnhandledExceptionEventArgs>.AddHandler(Dispatcher, "UnhandledException", Dispatcher_UnhandledException);
    }

    protected override void OnDetaching()
    {
        WeakEventManager<Dispatcher, DispatcherUnhandledExceptionEventArgs>.RemoveHandler(Dispatcher, "UnhandledException", Dispatcher_UnhandledException);
        base.OnDetaching();
    }

    private void Dispatcher_UnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        var ex = e.Exception as InvalidOperationException;
        // Only an InvalidOperationException whose message starts with this prefix is marked
        // handled; every other exception stays unhandled.
        if (ex != null && ex.Message.StartsWith("Marshaled operation expired"))
        {
            e.Handled = true;
        }
    }

    #region IMessageBoxService

    /// <summary>
    /// Chooses an owner on the dispatcher: the current window; the parent window if the element is
    /// hidden but the parent is visible; otherwise it sets the captured isFreeMessage flag and
    /// returns None. A free message is then shown with no owner on Application.Current's
    /// dispatcher, which both branches setting the flag have checked is non-null.
    /// </summary>
    public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
    {
        bool isFreeMessage = false;
        var result = Dispatcher.Invoke<MessageBoxResult>(() =>
        {
            if (AssociatedObject == null && Application.Current != null)
            {
                //free messages
                isFreeMessage = true;
                return MessageBoxResult.None;
            }

            var wnd = CurrentWindow;
            if (AssociatedObject.IsVisible == false && Application.Current != null)
            {
                if (ParentWindow == null || !ParentWindow.IsVisible)
                {
                    //free messages
                    isFreeMessage = true;
                    return MessageBoxResult.None;
                }

                wnd = ParentWindow;
            }

            return ThemedMessageBox.Show(wnd, caption, message, button, defaultResult, image);
        });

        if (isFreeMessage)
        {
            return Application.Current.Dispatcher.Invoke<MessageBoxResult>(() => ThemedMessageBox.Show(null, caption, message, button, defaultResult, image));
        }

        return result;
    }

    /// <summary>
    /// Converts the DevExpress enums to their WPF equivalents, shows the message through
    /// ShowMessage, and converts the result back.
    /// </summary>
    MessageResult IMessageBoxService.Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
    {
        MessageBoxButton mbutton = MessageBoxEnumsConverter.ToMessageBoxButton(button);
        MessageBoxResult mdefaultResult = MessageBoxEnumsConverter.ToMessageBoxResult(defaultResult);
        MessageBoxImage mimage = MessageBoxEnumsConverter.ToMessageBoxImage(icon);

        MessageBoxResult mresult = ShowMessage(messageBoxText, caption, mbutton, mimage, mdefaultResult);
        return MessageBoxEnumsConverter.ToMessageResult(mresult);
    }

    #endregion

    #region IControlService

 

    public void Invoke(Action action)
    {
        // Blocks the caller until the action has run on the element's dispatcher.
        Dispatcher.Invoke(action);
    }

    public T Invoke<T>(Func<T> action)
    {
        return Dispatcher.Invoke<T>(action);
    }

    public Task InvokeAsync(Action action)
    {
        // Queues the action and returns the task of the dispatcher operation instead of waiting.
        return Dispatcher.InvokeAsync(action).Task;
    }

    public Task<T> InvokeAsync<T>(Func<T> action)
    {
        return Dispatcher.InvokeAsync(action).Task;
    }
    

    #endregion

    #region IWindowService

    public void CloseWindow()
    {
        Dispatcher.Invoke(() =>
        {
            var wnd = ParentWindow;

            // A window surrogate's own Close takes precedence; with no parent window, nothing
            // happens.
            if (wnd is IWindowSurrogate svr)
            {
                svr.Close();
                return;
            }

            wnd?.Close();
        });
    }

    #endregion

    #region IWindow

 

    public bool? HostDialog(Window wnd)
    {
        // Uses Handle as the owner, so the dialog is parented to the outermost non-embedded window
        // or the hosting form.
        return DialogOwnerForm.ShowModalDialog(wnd, Handle);
    }

    public System.Windows.Forms.DialogResult HostDialog(Form form)
    {
        return form.ShowDialog(this);
    }

    #endregion

    #endregion
}
