using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Host window handed to plugins; being an IWin32Window, it can be passed as a WinForms owner.
    /// </summary>
    public interface IParentWindow : IWin32Window
    {
        /// <summary>
        /// Unique window ID
        /// </summary>
        string Id { get; }

        /// <summary>Gets a value indicating whether the caller must call an invoke method when making method calls to the
        /// parent window because the parent window belongs to another thread.</summary>
        /// <returns>true if the <see cref="P:MelnoTec.DMS.ClientPlugin.API.IParentWindow.InvokeRequired" /> property is detected in a different thread than the one the parent window was created on; otherwise, false.</returns>
        bool InvokeRequired { get; }

        /// <summary>Invokes a delegate synchronously, which is a representation of a method with no parameters or return value and a void return type, on the thread that created the parent window.</summary>
        /// <param name="action">An <see cref="T:System.Action" /> to invoke.</param>
        void Invoke(Action action);

        /// <summary>Runs a delegate synchronously, which is a representation of a method and a void return type, on the thread that created the parent window.</summary>
        /// <param name="action">The <see cref="T:System.Action" /> to call.</param>
        /// <typeparam name="T">The type of the function return value.</typeparam>
        /// <returns>An object that can be set to anything derived from <see cref="T:System.Object" />.</returns>
        T Invoke<T>(Func<T> action);

        /// <summary>Invokes a delegate asynchronously, which is a representation of a method with no parameters or a return value and a void return type, on the thread that created the parent window.</summary>
        /// <param name="action">The <see cref="T:System.Action" /> to invoke.</param>
        /// <returns>A <see cref="T:System.Threading.Tasks.Task" /> that represents the work of invoking a delegate asynchronously.</returns>
        Task InvokeAsync(Action action);

        /// <summary>Invokes a delegate asynchronously, which is a representation of a method with no parameters that returns a value, on the thread that created the parent window.</summary>
        /// <param name="action">The <see cref="T:System.Action" /> to invoke.</param>
        /// <typeparam name="T">The type of the function return value.</typeparam>
        /// <returns>A <see cref="T:System.Threading.Tasks.Task" /> that represents the work of invoking a delegate asynchronously.</returns>
        Task<T> InvokeAsync<T>(Func<T> action);

        /// <summary>
        /// Hosts a dialog on the main frame without using <see cref="T:MelnoTec.DMS.ClientPlugin.API.IUIManager" />.
        /// </summary>
        /// <param name="form">*Winforms* form to be hosted on main frame)</param>
        /// <returns>System.Windows.Forms.DialogResult</returns>
        DialogResult HostDialog(Form form);

        /// <summary>
        /// Hosts a dialog on the main frame without using <see cref="T:MelnoTec.DMS.ClientPlugin.API.IUIManager" />.
        /// </summary>
        /// <param name="wnd">*WPF* window to be hosted on main frame</param>
        /// <returns>System.Nullable&lt;System.Boolean&gt;</returns>
        bool? HostDialog(Window wnd);

        /// <summary>Shows a message box.</summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="button">The button.</param>
        /// <param name="image">The image.</param>
        /// <param name="defaultResult">The default result.</param>
        /// <returns>The result of the message box</returns>
        MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button,
            MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None);
    }
}
