namespace TorroNix
{
    using MelnoTec.DMS.ClientPlugin.API;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Hands a plain WPF element to the host as a view. It has no selection, no view properties and
    /// no navigation.
    /// </summary>
    internal class ViewControlWrapper : IViewControlWrapper, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewControlWrapper"/> class.
        /// </summary>
        /// <param name="control">The control.</param>
        public ViewControlWrapper(UIElement control)
        {
            this.Control = control;
        }

        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <value>The control.</value>
        public UIElement Control
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the view properties.
        /// </summary>
        /// <value>The view properties.</value>
        public ViewProperties ViewProperties
        {
            get
            {
                return ViewProperties.None;
            }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ISelection> GetSelection()
        {
            // The host receives null here, not an empty sequence.
            return null;
        }

        /// <summary>
        /// Reloads this instance.
        /// </summary>
        public void Reload()
        {
        }

        /// <summary>
        /// Called if the control is removed to <see cref="IViewControlWrapper.Control"/> from a <see cref="IViewWindow"/>
        /// </summary>
        public void Detached()
        {
        }

        /// <summary>
        /// Called if the control gets attached to <see cref="IViewControlWrapper.Control"/> from a <see cref="IViewWindow"/>
        /// </summary>
        public void Attached()
        {
            // Signals the host to re-read HasSearch each time the view is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasSearch"));
        }

        /// <summary>
        /// Occurs when selection changed.
        /// </summary>
        public event EventHandler SelectionChanged
        {
            // Handlers are discarded because the selection never changes.
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Navigates to the given content path.
        /// </summary>
        /// <param name="contentPath"></param>
        public void Goto(string[] contentPath)
        {
        }
    }
}
