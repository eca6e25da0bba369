/*
 * Drives the home view by keeping a list of models for the server and cloud connections, sorted by
 * root item, tracking which one is selected and exposing what to show: the selected connection, or
 * the start model when none is selected. The constructor subscribes to static background and
 * root-item events, fills the list from ConnectionManager and picks an initial selection. Close
 * must be called to remove those static handlers and to close the start model and every connection
 * model. Root-item events that arrive off the UI thread are re-posted through ParentWindow, and
 * Servers is locked while it is searched or changed by the constructor and event handlers.
 */
#region
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Data.Extensions;
using DevExpress.Mvvm;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;
#endregion

namespace TorroNix.HomeView.Models
{
    internal class HomeViewModel : ViewModelBase
    {
        #region Standard ViewModell Implementierung

        /// <summary>
        /// Shown through SelectedContent whenever SelectedConnection is null; created in the
        /// constructor and closed in Close.
        /// </summary>
        private HomeViewStartModel m_startModel;
        /// <summary>
        /// Built once, on first read of ConnectionActions.
        /// </summary>
        private ObservableCollection<object> m_connAction;

        /// <summary>
        /// Fixed per instance and handed to every HomeParentWindow, so all windows made from this
        /// view report the same Id.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();

        /// <summary>The connection id that favourite windows of the client itself (no connection) are kept under.</summary>
        public const string RealLocalSystemId = "LocalSystem";

        public ObservableCollection<HomeViewConnectionModel> Servers { get; } = new ObservableCollection<HomeViewConnectionModel>();

        public HomeViewModel()
        {
            // Selection is set before connecting so the view switches at once; an unconnected
            // model then starts its connect asynchronously through ParentWindow. A null parameter
            // would throw at model.NotConnected.
            SelectCommand = new DelegateCommand<HomeViewConnectionModel>(m =>
            {
                var model = m;

                SelectedConnection = model;
                if (model.NotConnected)
                {
                    ParentWindow.InvokeAsync(() => model.Connection.Connect(ParentWindow, true, false, true));
                }
            });

            // These are static events, so the handlers keep this instance referenced until Close
            // removes them.
            BackgroundImageManager.BackgroundChanged += BackgroundChanged;
            SystemConnection.RootItemAdded += SystemConnectionRootItemAdded;
            SystemConnection.RootItemRemoved += SystemConnectionRootItemRemoved;
            m_startModel = new HomeViewStartModel(this);

            // Cloud connections are added first, but AddNewConnection places each one by sort
            // order, so call order only decides the position among equal root items.
            lock (Servers)
            {
                foreach (var conn in ConnectionManager.GetCloudConnections())
                {
                    AddNewConnection(conn);
                }

                foreach (var conn in ConnectionManager.GetServers())
                {
                    AddNewConnection(conn);
                }

                EnsureSelection();
            }
        }

        private void BackgroundChanged(object sender, DataEventArgs<SystemConnection> e)
        {
            var ev = e;
            HomeViewConnectionModel tab;

            lock (Servers)
            {
                // Only the lookup is locked; the background handler of the matching tab runs
                // outside the lock, and an unknown connection is ignored.
                tab = Servers.FirstOrDefault(a => a.Connection == ev.Data);
            }

            tab?.OnBackgroundImageChanged();
        }

        /// <summary>
        /// Without force, an existing selection is kept; with force, the choice is redone even if
        /// something is selected.
        /// </summary>
        public void EnsureSelection(bool force = false)
        {
            if (SelectedConnection == null || force)
            {
                // Priority is: a connected global-settings connection, then a connected one with
                // menu items, then any connected one, then one set to auto-connect.
                var sel = Servers.FirstOrDefault(a => a.Connection.Connected && ConnectionManager.IsGlobalSettingsConnection(a.Connection));
                if (sel == null)
                {
                    sel = Servers.FirstOrDefault(a => a.Connection.Connected && a.HasMenuItems) ??
                          Servers.FirstOrDefault(a => a.Connection.Connected) ??
                          Servers.FirstOrDefault(a => a.Connection.AutoConnect);
                }

                // May be null when no connection matches, which makes SelectedContent fall back to
                // the start model.
                SelectedConnection = sel;
            }
        }

        public DelegateCommand<HomeViewConnectionModel> SelectCommand { get; }

        private void AddNewConnection(SystemConnection connection)
        {
            // Connections that are neither server nor cloud connections never get a tab.
            if (!connection.IsServerConnection && !connection.IsCloudConnection)
            {
                return;
            }

            // Suche den Index des Servers in der Liste durch einfügen sortieren
            int i;
            // Insertion sort. For existing roots A and C and new root B, B<A fails, B<C succeeds,
            // so i=1 and the result is A, B, C. If no existing root compares greater, i ends at
            // Count and the model is appended, so equal roots go after existing ones.
            for (i = 0; i < Servers.Count; i++)
            {
                var server = Servers[i].Connection;
                if (FolderViewComparer.StaticCompare(connection.RootItem, server.RootItem) < 0)
                {
                    break;
                }
            }

            Servers.Insert(i, new HomeViewConnectionModel(this, connection));
        }

        private void SystemConnectionRootItemRemoved(object sender, DataEventArgs<BaseItem> e)
        {
            var ev = e;
            // Re-posts itself to the UI thread and returns, so the list is only changed there.
            if (ParentWindow?.InvokeRequired ?? false)
            {
                ParentWindow.InvokeAsync(() => SystemConnectionRootItemRemoved(sender, ev));
                return;
            }

            lock (Servers)
            {
                // Suche den Index des Servers in der Liste
                var index = Servers.FindIndex(a => a.Connection == ev.Data.Connection);
                if (index >= 0)
                {
                    Servers.RemoveAt(index);
                }

                // Removing the selected connection forces a new choice; removing any other keeps
                // the current selection.
                if (SelectedConnection?.Connection == ev.Data.Connection)
                {
                    EnsureSelection(true);
                }
            }
        }

        private void SystemConnectionRootItemAdded(object sender, DataEventArgs<BaseItem> e)
        {
            var ev = e;
            lock (Servers)
            {
                // The lock is held only while dispatching; the queued AddNewConnection runs later
                // on the UI thread without it.
                if (ParentWindow?.InvokeRequired ?? false)
                {
                    ParentWindow.InvokeAsync(() => AddNewConnection(ev.Data.Connection));
                }
                else
                {
                    AddNewConnection(ev.Data.Connection);
                }
            }
        }

        public ISMEHelperService HelperService => GetService<ISMEHelperService>();

        /// <summary>
        /// A new wrapper is built on each read, combining this view's Id with the helper service
        /// from the service container.
        /// </summary>
        public IParentWindow ParentWindow
        {
            get
            {
                return new HomeParentWindow(Id, HelperService);
            }
        }

        public void Close()
        {
            Logging.WriteDebug("HomeViewModel.Close");
            BackgroundImageManager.BackgroundChanged -= BackgroundChanged;
            SystemConnection.RootItemAdded -= SystemConnectionRootItemAdded;
            SystemConnection.RootItemRemoved -= SystemConnectionRootItemRemoved;
            m_startModel.Close();
            foreach (var a in Servers)
            {
                a.Close();
            }
        }

        public HomeViewConnectionModel SelectedConnection
        {
            get
            {
                return GetProperty(() => SelectedConnection);
            }

            set
            {
                // SelectedContent is derived from SelectedConnection, so its change is raised only
                // when the value actually changed.
                if (SetProperty(() => SelectedConnection, value))
                {
                    RaisePropertyChanged(() => SelectedContent);
                }
            }
        }

        public IHomeViewContent SelectedContent
        {
            get
            {
                return (IHomeViewContent)SelectedConnection ?? m_startModel;
            }
        }

        public ObservableCollection<object> ConnectionActions
        {
            get
            {
                // Locking prevents two callers from each building their own collection.
                lock (this)
                {
                    if (m_connAction == null)
                    {
                        m_connAction = new ObservableCollection<object>();

                        // Setting SelectedConnection to null makes SelectedContent return the
                        // start model, i.e. the home page.
                        var button = new ButtonModel
                        {
                            IconName = "DevAV/Home_16x16.png",
                            Text = tr._("Zurück zu Home"),
                            Command = new DelegateCommand(delegate { SelectedConnection = null; })
                        };
                        m_connAction.Add(button);
                    }
                }

                return m_connAction;
            }
        }

        #endregion Standard ViewModell Implementierung

        #region Helper Methods

        /// <summary>
        /// Builds three buttons split by two separators: documentation, send log files and the
        /// about box, each bound through SetSafeCommand to the given parent window.
        /// </summary>
        public static ObservableCollection<object> GetDefaultMenuItems(IParentWindow parentWindow, SystemConnection conn = null)
        {
            var parentWindow1 = parentWindow;
            var items = new ObservableCollection<object>();

            var button = new ButtonModel { Text = tr._("Dokumentation anzeigen") };
            // Program.DocumentationLoaded is passed as an extra condition for the documentation
            // command only.
            button.SetSafeCommand(parentWindow1, () => MainActions.ActionOpenDocumentation(parentWindow), () => Program.DocumentationLoaded);
            items.Add(button);
            items.Add(new BarButtonSeparator());

            button = new ButtonModel { Text = tr._("Logdateien zusenden...") };
            button.SetSafeCommand(parentWindow1, () => MainActions.SendLogFiles(parentWindow));
            items.Add(button);

            items.Add(new BarButtonSeparator());

            button = new ButtonModel { Text = tr._("Info..."), IconName = "DevAV/Icon2_255.ico" };
            button.SetSafeCommand(parentWindow1, () => MainActions.ShowAboutBox(parentWindow));
            items.Add(button);

            return items;
        }

        #endregion Helper Methods

        #region Factory Methods

        /// <summary>
        /// Wraps an existing model in a tab model without creating or copying view state.
        /// </summary>
        internal static ITabModel CreateHomeViewTab(HomeViewModel model)
        {
            return new HomeViewTabModel
            {
                Model = model
            };
        }

        #endregion Factory Methods

        /// <summary>
        /// Reports the home view's Id in place of the wrapped parent's, passing the parent to the
        /// base class.
        /// </summary>
        private sealed class HomeParentWindow : ExtParentWindow
        {
            private readonly string m_id;

            public HomeParentWindow(string id, IParentWindow parent) : base(parent)
            {
                m_id = id;
            }

            public override string Id
            {
                get
                {
                    return m_id;
                }
            }
        }
    }
}
