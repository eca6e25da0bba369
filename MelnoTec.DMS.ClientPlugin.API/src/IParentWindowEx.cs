/*
 * Extends a parent window with a Type label, lifecycle events, visibility and focus state, and
 * activate, show and close operations.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IParentWindowEx : IParentWindow, IWin32Window
    {
        /// <summary>
        /// Window type e.g. Preview
        /// </summary>
        string Type { get; }

        event EventHandler Closed;

        /// <summary>
        /// Closing carries a CancelEventArgs, so a handler can set Cancel to keep the window open.
        /// </summary>
        event CancelEventHandler Closing;

        event EventHandler Activated;

        event EventHandler Deactivated;

        bool Visible { get; }

        bool IsFocussed { get; }

        bool CanFocus { get; }

        void Activate();

        void Show();

        void Close();

        bool CanClose();
    }
}
