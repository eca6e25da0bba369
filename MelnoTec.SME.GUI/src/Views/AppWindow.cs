/*
 * Wraps a WPF user control so it can be hosted in an application parent window. Setting
 * ParentWindow subscribes to that window's Activated, Closing and Closed events and re-raises them
 * with the control as sender. The Title dependency property is pushed to the parent when it
 * attaches and whenever the title changes while attached. When the parent closes, Closed is raised
 * and the control detaches itself, so it keeps no subscription to a closed window. Close and
 * Activate are passed on to the parent.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Xpf.Core;

namespace MelnoTec.SME.GUI.Views
{
    public class AppWindow : UserControl, IAppWindow
    {
        private IAppParentWindow parentWindow;
        private readonly string type;
        private readonly string id;
        private EventHandler _Activated;
        private CancelEventHandler _Closing;
        private EventHandler _Closed;

        public AppWindow()
            : this("Entity_Manager")
        {
        }

        public AppWindow(string type)
        {
            // The id is the fixed prefix plus a new GUID, so each instance gets a distinct Id even
            // when several share the same Type.
            id = "Entity_Manager" + System.Guid.NewGuid().ToString();
            this.type = type;
        }

        /// <summary>
        /// Defaults to an empty string, and every change runs OnTitleChangedCallback.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AppWindow), new FrameworkPropertyMetadata(string.Empty, OnTitleChangedCallback));

        /// <summary>
        /// Finds the enclosing AppWindow through HelperServiceExt and returns its parent window, or
        /// null when no AppWindow comes back or it is not attached.
        /// </summary>
        public static IAppParentWindow GetParentWindow(UIElement element)
        {
            var parent = HelperServiceExt.GetParentOfType<AppWindow>(element);
            return parent?.ParentWindow;
        }

        public static IAppParentWindow GetParentWindow(IHelperService element)
        {
            var parent = HelperServiceExt.GetParentOfType<AppWindow>(element);
            return parent?.ParentWindow;
        }

        public string Id { get
            {
                return id;
            }
        }
        public string Type { get
            {
                return type;
            }
        }

        public UIElement Control
        {
            get
            {
                return this;
            }
        }
        public IAppParentWindow ParentWindow
        {
            get
            {
                return parentWindow;
            }
            set
            {
                // Assigning the same parent again is skipped, so the handlers are not subscribed
                // twice.
                if (parentWindow != value)
                {
                    // Old handlers are removed before switching, so a previous parent no longer
                    // raises events on this control.
                    if(parentWindow != null)
                    {
                        parentWindow.Activated -= ParentWindow_Activated;
                        parentWindow.Closed -= ParentWindow_Closed;
                        parentWindow.Closing -= ParentWindow_Closing;
                    }

                    parentWindow = value;

                    if (parentWindow != null)
                    {
                        parentWindow.Activated += ParentWindow_Activated;
                        parentWindow.Closed += ParentWindow_Closed;
                        parentWindow.Closing += ParentWindow_Closing;
                        // Pushes the current title on attach, because title changes made while
                        // detached were not passed on.
                        parentWindow.Title = Title;
                    }
                }
            }
        }
        private void ParentWindow_Activated(object sender, EventArgs e)
        {
            this._Activated?.Invoke(this, EventArgs.Empty);
        }
        private void ParentWindow_Closing(object sender, CancelEventArgs e)
        {
            // The parent's own CancelEventArgs is passed through, so a subscriber that sets Cancel
            // cancels the parent's close.
            this._Closing?.Invoke(this, e);
        }
        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            this._Closed?.Invoke(this, EventArgs.Empty);
            // Detaching after raising Closed unsubscribes from the closed parent, and subscribers
            // still see a non-null ParentWindow while they handle Closed.
            ParentWindow = null;
        }

        /// <summary>
        /// Custom accessors keep the handlers in private delegates, so the control raises the
        /// parent's events itself with this as sender.
        /// </summary>
        public event EventHandler Activated
        {
            add { this._Activated += value; }
            remove { this._Activated -= value; }
        }
        
        //
        // Summary:
        //     Occurs when the window is about to close.
        public event CancelEventHandler Closing
        {
            add { this._Closing += value; }
            remove { this._Closing -= value; }
        }

        //
        // Summary:
        //     Occurs when the window is closed.
        public event EventHandler Closed
        {
            add { this._Closed += value; }
            remove { this._Closed -= value; }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private static void OnTitleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as AppWindow;
            // Only passed on while attached; a detached control keeps the value and hands it over
            // in the ParentWindow setter.
            if (window != null && window.ParentWindow != null)
                window.ParentWindow.Title = (string)e.NewValue;
        }

        /// <summary>
        /// The parent must also implement IParentWindowEx, or the cast throws; with no parent the
        /// call does nothing.
        /// </summary>
        public void Close()
        {
            ((IParentWindowEx)ParentWindow)?.Close();
        }
        public void Activate()
        {
            ((IParentWindowEx)ParentWindow)?.Activate();
        }
    }
}
