/*
 * A WPF user control that turns a link string into a loaded item and shows it as a clickable
 * directory entry. Each change to DMSLink starts LoadItemAsync. That method clears Item and
 * ErrorString, derives a link from Connection and DMSLink, and fetches the item asynchronously. It
 * keeps the result only if no newer load has started in the meantime, and a failure sets
 * ErrorString instead. Item drives DisplayText, FolderPath and whether the HyperlinkClick command
 * can execute, and property changes raised by the item are relayed through this control's
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public partial class DirectoryControl : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        public static readonly DependencyProperty ConnectionProperty =
            DependencyProperty.Register(
                nameof(Connection),
                typeof(MelveVoConnection),
                typeof(DirectoryControl));

        public static readonly DependencyProperty ErrorStringProperty =
            DependencyProperty.Register(
                nameof(ErrorString),
                typeof(string),
                typeof(DirectoryControl));

        /// <summary>
        /// Defaults to an empty string, and each change of value starts a new load through
        /// OnDMSLinkPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DMSLinkProperty =
            DependencyProperty.Register(
                nameof(DMSLink),
                typeof(string),
                typeof(DirectoryControl),
                new PropertyMetadata(string.Empty, OnDMSLinkPropertyChanged));

        private PropertyChangedEventHandler _PropertyChanged;
        IDMSSystemItem _item;
        DelegateCommand _HyperlinkClick;
        /// <summary>
        /// Counter that every load increments. A finishing load compares its own number against
        /// this counter, so results from a superseded request are dropped.
        /// </summary>
        private int _loadGeneration;

        public DirectoryControl()
        {
            // Created before InitializeComponent because the HyperlinkClick setter raises no
            // change notification, so the command has to exist before anything binds to it.
            HyperlinkClick = new DelegateCommand(HyperlinkClick_opendirectory, HyperlinkClick_canexecuteOpenDirectory);

            this.InitializeComponent();
        }

        /// <summary>
        /// Lock-free add and remove. Each accessor builds a new combined delegate and swaps it in
        /// with CompareExchange, retrying if another thread replaced the field in between, so
        /// concurrent subscriptions are not lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler current = this._PropertyChanged;
                PropertyChangedEventHandler expected;
                do
                {
                    expected = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._PropertyChanged, updated, expected);
                } while (current != expected);
            }
            remove
            {
                PropertyChangedEventHandler current = this._PropertyChanged;
                PropertyChangedEventHandler expected;
                do
                {
                    expected = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._PropertyChanged, updated, expected);
                } while (current != expected);
            }
        }

        private void FirePropertyChanged(string PropertyName)
        {
            // Reads the field once into a local, so an unsubscribe between the null check and the
            // call cannot leave the delegate null.
            PropertyChangedEventHandler handler = this._PropertyChanged;
            if (handler == null)
                return;
            handler.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        public IDMSSystemItem Item
        {
            get { return _item; }
            set
            {
                if (_item != null)
                {
                    // The weak event manager holds no strong reference to this control. The old
                    // item is disposed only when a different object replaces it, so assigning the
                    // same item again keeps it alive and just re-subscribes.
                    WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(_item, nameof(INotifyPropertyChanged.PropertyChanged), this.Item_PropertyChanged);
                    if (_item != value)
                    {
                        if (_item is IDisposable disposable)
                            disposable.Dispose();
                    }
                }
                _item = value;
                if (_item != null)
                {
                    WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(_item, nameof(INotifyPropertyChanged.PropertyChanged), this.Item_PropertyChanged);
                }
                // DisplayText and FolderPath are computed from Item, so their notifications are
                // raised by name here, and the command re-queries CanRead.
                this.FirePropertyChanged(nameof(Item));
                this.FirePropertyChanged("DisplayText");
                this.FirePropertyChanged("FolderPath");
                this.HyperlinkClick.RaiseCanExecuteChanged();
            }
        }

        public string DisplayText
        {
            get
            {
                // Prefers the item's own name. When there is no item, or its name is null or
                // empty, the name is derived from Connection and DMSLink, so text still appears
                // while loading or after a failure.
                var name = this.Item?.Name;
                if (!string.IsNullOrEmpty(name))
                    return name;
                return DMSHelper.GetLinkName(this.Connection, this.DMSLink);
            }
        }

        public string FolderPath
        {
            get
            {
                return this.Item?.DisplayPath ?? "";
            }
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Item events may arrive on any thread, so the refresh is queued on this control's
            // dispatcher rather than run inline. The changed property name is ignored, and every
            // dependent value is refreshed.
            this.Dispatcher.BeginInvoke(new Action(this.firePropertyChanged));
        }

        public MelveVoConnection Connection
        {
            get { return (MelveVoConnection)GetValue(ConnectionProperty); }
            set { SetValue(ConnectionProperty, value); }
        }

        public string ErrorString
        {
            get { return (string)GetValue(ErrorStringProperty); }
            set { SetValue(ErrorStringProperty, value); }
        }

        public string DMSLink
        {
            get { return (string)GetValue(DMSLinkProperty); }
            set { SetValue(DMSLinkProperty, value); }
        }

        private static void OnDMSLinkPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as DirectoryControl;
            // The as-cast and null-conditional skip any object that is not a DirectoryControl.
            item?.LoadItemAsync();
        }

        private async void LoadItemAsync()
        {
            // Each call takes a new generation number. For example, if calls 1 and 2 overlap and
            // call 1's fetch finishes last, _loadGeneration is 2, so call 1's item is discarded.
            int myVersion = Interlocked.Increment(ref _loadGeneration);
            // Clearing Item right away also disposes the previous item and stops stale data from
            // showing while the new one loads.
            this.Item = null;
            this.ErrorString = null;

            var link = DMSHelper.GetLinkLink(this.Connection, this.DMSLink); ;
            this.FirePropertyChanged("FolderPath");
            this.FirePropertyChanged("DisplayText");

            // When no link can be derived, Item and ErrorString both stay null, and DisplayText
            // falls back to the link name.
            if (string.IsNullOrEmpty(link))
                return;

            try
            {
                var item = await Helper.MelveVo.GetItemAsync(link);
                lock (this)
                {
                    if (_loadGeneration == myVersion)
                        this.Item = item;
                }
            }
            catch (Exception e)
            {
                // Walks down through ContainerException, TargetInvocationException and
                // AggregateException wrappers until it reaches another type or an exception with
                // no inner one, so the message shown is the underlying cause.
                for (; (e is ContainerException || e is System.Reflection.TargetInvocationException || e is AggregateException) && e.InnerException != null; e = e.InnerException)
                {
                }
                // Only the newest load may report its error, so an older failing request leaves
                // the newer state alone.
                if (_loadGeneration == myVersion)
                {
                    this.ErrorString = e.Message;
                    this.Item = null;
                }
            }
        }

        public DelegateCommand HyperlinkClick
        {
            get { return _HyperlinkClick; }
            set { _HyperlinkClick = value; }
        }

        private bool HyperlinkClick_canexecuteOpenDirectory()
        {
            // With no item, the null-coalescing gives false, so the link is clickable only for a
            // loaded item that reports CanRead.
            return (this.Item?.CanRead ?? false);
        }

        private void HyperlinkClick_opendirectory()
        {
            try
            {
                if (this.Item != null)
                {
                    // The link is derived again from the current Connection and DMSLink rather
                    // than reused from the load.
                    var link = DMSHelper.GetLinkLink(this.Connection, this.DMSLink);
                    Helper.MelveVo.GotoLink(link, LinkOpenType.DMSLinkDirectory);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown in a message box instead of propagating out of the
                // command.
                Logging.WriteException(ex);
                Message.ErrorBox(this, tr._("Unable to open DMS Item: \n{0}", ex.Unwrap().Message), tr._("DMS"));
            }
        }

        /// <summary>
        /// Refresh target queued by Item_PropertyChanged, so it runs on the dispatcher thread.
        /// </summary>
        private void firePropertyChanged()
        {
            this.FirePropertyChanged("DisplayText");
            this.FirePropertyChanged("FolderPath");
            this.HyperlinkClick.RaiseCanExecuteChanged();
        }
    }
}
