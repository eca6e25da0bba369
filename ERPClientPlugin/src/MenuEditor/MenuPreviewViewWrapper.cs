/*
 * Wraps another view wrapper in a Border that is drawn at half scale and ignores input. The
 * wrapped content can be replaced at any time. It gets Attached and Detached calls and is placed
 * in the border only while this wrapper itself is attached. The two events use compare-and-swap
 * accessors so that adding and removing handlers from several threads loses none.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    internal class MenuPreviewViewWrapper : IViewControlWrapper, System.ComponentModel.INotifyPropertyChanged
    {
        private Border border;
        private ConnectionAddon plugin;

        public MenuPreviewViewWrapper(ConnectionAddon addon)
        {
            this.border = new Border();
            // With hit testing off, mouse input never reaches the wrapped control.
            this.border.IsHitTestVisible = false;
            // A LayoutTransform, unlike a RenderTransform, also shrinks the space taken in layout:
            // content measuring 800x600 occupies 400x300.
            this.border.LayoutTransform = new ScaleTransform(0.5, 0.5);

            this.plugin = addon;

            this.ViewProperties = ViewProperties.None;
        }

        private string id = Guid.NewGuid().ToString();

        /// <summary>
        /// This records whether the host has attached this wrapper; the ContentControl setter reads
        /// it to decide whether to pass the lifecycle on to new content.
        /// </summary>
        private bool attached = false;
        private IViewControlWrapper content;
        private ViewProperties properties;
        private EventHandler SelectionChangedInternal;
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedInternal;

        public System.Windows.UIElement Control
        {
            get { return this.border; }
        }

        public IViewControlWrapper ContentControl
        {
            get { return this.content; }
            set
            {
                // The old content is detached before it is replaced, so it does not stay attached
                // once it is no longer shown.
                if (this.content != null && this.attached)
                    this.content.Detached();
                this.content = value;
                // When this wrapper is not attached, the new content is only stored; Attached
                // places it in the border later.
                if (this.content != null && this.attached)
                {
                    this.content.Attached();
                    this.border.Child = this.content.Control;
                }
            }
        }

        public ViewProperties ViewProperties
        {
            get { return this.properties; }
            private set
            {
                if (this.properties != value)
                {
                    this.properties = value;
                    PropertyChangedInternal?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ViewProperties)));
                }
            }
        }

        public void Attached()
        {
            lock (this)
            {
                // This guard makes repeated Attached calls no-ops, so the content is attached only
                // once.
                if (!this.attached)
                {
                    this.attached = true;
                    if (this.content != null)
                        this.content.Attached();
                    // The border's child is set to null when there is no content.
                    this.border.Child = this.content?.Control;
                }
            }
        }

        public void Detached()
        {
            lock (this)
            {
                if (this.content != null)
                    this.content.Detached();
                this.attached = false;
            }
        }

        /// <summary>
        /// Re-raises a selection change with this wrapper as the sender.
        /// </summary>
        private void Content_SelectionChanged(object sender, EventArgs e)
        {
            SelectionChangedInternal?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This returns null rather than an empty sequence, so callers must handle null.
        /// </summary>
        public IEnumerable<ISelection> GetSelection()
        {
            return null;
        }

        public event EventHandler SelectionChanged
        {
            // This reads the current delegate and builds the combined one. It stores the combined
            // delegate only if the field still holds what was read, and otherwise retries with the
            // newer value the exchange returned.
            add
            {
                EventHandler handler = this.SelectionChangedInternal;
                EventHandler expected;
                do
                {
                    expected = handler;
                    EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.SelectionChangedInternal, updated, expected);
                }
                while (handler != expected);
            }
            // The same compare-and-swap loop as add, built with Delegate.Remove.
            remove
            {
                EventHandler handler = this.SelectionChangedInternal;
                EventHandler expected;
                do
                {
                    expected = handler;
                    EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.SelectionChangedInternal, updated, expected);
                }
                while (handler != expected);
            }
        }
        /// <summary>
        /// Both accessors use the same compare-and-swap loop as SelectionChanged, on the
        /// PropertyChangedInternal field that the ViewProperties setter invokes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedInternal;
                System.ComponentModel.PropertyChangedEventHandler expected;
                do
                {
                    expected = handler;
                    System.ComponentModel.PropertyChangedEventHandler updated = (System.ComponentModel.PropertyChangedEventHandler)Delegate.Combine(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedInternal, updated, expected);
                }
                while (handler != expected);
            }
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedInternal;
                System.ComponentModel.PropertyChangedEventHandler expected;
                do
                {
                    expected = handler;
                    System.ComponentModel.PropertyChangedEventHandler updated = (System.ComponentModel.PropertyChangedEventHandler)Delegate.Remove(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedInternal, updated, expected);
                }
                while (handler != expected);
            }
        }

        public void Goto(string[] contentPath)
        {
        }

        public void Reload()
        {
        }
    }
}
