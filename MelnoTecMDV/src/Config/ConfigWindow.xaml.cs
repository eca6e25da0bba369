using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Config {

    public class ConfigWindow : MelnoTec.SME.GUI.Views.AppWindow, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #region Statics

        private static ConfigWindow s_instance;

        #endregion Statics

        #region Members

        private ConfigModel m_ViewModel;
        private bool m_CloseForced;
        private bool m_InitializeComponentCalled;

        #endregion Members

        #region Constructor

        public ConfigWindow() : base( "com.cki.dms.manager" ) {
            m_ViewModel = new ConfigModel();
            InitializeComponent();

            DataContext = m_ViewModel;
            Loaded += OnWindowLoaded;
        }

        private void OnWindowLoaded( object sender, RoutedEventArgs e ) {
            m_ViewModel.InitServerConfigItems();
            Loaded -= OnWindowLoaded;
        }

        #endregion Constructor

        #region Methods

        private void ShowInternal( string nodeToSelect, bool bFirstCall ) {
            if( !string.IsNullOrEmpty( nodeToSelect ) ) {
                string[] idSegments = nodeToSelect.Split( '/' );

                // select correct ServerItem root
                IDynTreeItem item = m_ViewModel.RootItem?.ChildItems?.FirstOrDefault( i => String.Equals( i.Id, idSegments.First() ) );

                // descend into tree and find searched tree node
                foreach( string treeElement in idSegments.Skip( 1 ) ) {
                    IDynTreeItem nextTreeElement = item?.ChildItems?.FirstOrDefault( i => String.Equals( i.Id, item.Id + '/' + treeElement ) );

                    // is the tree element found
                    if( nextTreeElement != null ) {
                        item = nextTreeElement;
                        continue;
                    }

                    // is the tree element not found, only wait for the plugins on the first call
                    if( !bFirstCall ) {
                        break;
                    }

                    var configItem = item as ServerConfigItem;
                    if( configItem == null ) {
                        break;
                    }

                    // continue this method when IConfiguration has been loaded
                    configItem.PluginLoadingTask?.ContinueWith( _ => ShowInternal( nodeToSelect, false ) );

                    // returns because the setup has not been loaded complete
                    return;

                }

                var treeItem = item as ConfigTreeItemBase;
                if( treeItem == null ) {
                    return;
                }

                if( !Dispatcher.CheckAccess() ) {
                    Dispatcher.BeginInvoke( new Action( () => {
                        m_ViewModel.SelectedTreeItem = treeItem;
                        treeItem.IsExpanded = true;
                    } ) );
                    return;
                }

                m_ViewModel.SelectedTreeItem = treeItem;
                treeItem.IsExpanded = true;
            }
        }

        internal static void Show( IParentWindow parent, string nodeToSelect = null ) {
            Show( parent.Id, nodeToSelect );
        }

        internal static void Show( string parent, string nodeToSelect = null ) {
            if( s_instance == null ) {
                RoutedEventHandler handler = null;
                handler = ( sender, e ) => {
                    var loadedWindow = sender as ConfigWindow;
                    if( loadedWindow != null ) {
                        loadedWindow.ShowInternal( nodeToSelect, true );
                        loadedWindow.Loaded -= handler;
                    }
                };
                Singleton<WindowManager, WindowManager>.Instance.GetOrShowAppWindow( parent, "com.cki.dms.manager", appparentwindow => {
                                                                                                                                                           s_instance = new ConfigWindow() { ParentWindow = appparentwindow };
                                                                                                                                                           s_instance.Closed += new EventHandler( OnClosed );
                                                                                                                                                           if( !string.IsNullOrEmpty( nodeToSelect ) ) {
                                                                                                                                                               s_instance.Loaded += handler;
                                                                                                                                                           }
                                                                                                                                                           return s_instance;
                                                                                                                                                       } );
                return;
            }
            s_instance.Activate();
            s_instance.ShowInternal( nodeToSelect, true );
        }

        private static void OnClosed( object sender, EventArgs e ) {
            s_instance.Closed -= OnClosed;
            s_instance = null;
        }

        private void OnWindowClosing( object sender, CancelEventArgs e ) {
            try {
                if( m_CloseForced ) {
                    return;
                }

                if( !m_ViewModel.AskForSave( m_ViewModel?.SelectedTreeItem, true ) ) {
                    e.Cancel = true;
                }

                if( !e.Cancel && ( m_ViewModel.SelectedTreeItem != null ) && !m_ViewModel.SelectedTreeItem.PerformReleaseLock() ) {
                    e.Cancel = true;
                }
            }
            catch( Exception ex ) {
                Logging.WriteException( ex );
            }
        }

        public bool CanClose() {
            return m_ViewModel.AskForSave( m_ViewModel?.SelectedTreeItem, true );
        }

        public void ForceClose() {
            m_CloseForced = true;

            if( m_ViewModel.SelectedTreeItem != null ) {
                m_ViewModel.SelectedTreeItem.PerformReleaseLock();
            }

            Close();
        }
        #endregion Methods

        #region Properties

        public bool CloseForced => m_CloseForced;

        #endregion Properties

        #region Event handlers

        private void OnBarCancelButtonClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e) {
            Close();
        }

        private void DynamicTreeListView_FocusedRowChanging( object sender, CanceledEventArgs e ) {
            var jobtreeView = sender as DynTreeListView;
            if( m_ViewModel == null )
                return;

            var selTreeItem = jobtreeView.DataControl.GetRow( e.OldRowHandle ) as ConfigTreeItemBase;

            if( !m_ViewModel.AskForSave( selTreeItem, true ) ) {
                e.Cancel = true;
            }

            if( !e.Cancel ) {
                var newSelTreeItem = jobtreeView.DataControl.GetRow( e.NewRowHandle ) as ConfigTreeItemBase;
                if( selTreeItem != null && newSelTreeItem != null && String.Compare( selTreeItem.LockId, newSelTreeItem.LockId ) != 0 ) {
                    if( !selTreeItem.PerformReleaseLock() )
                        e.Cancel = true;
                }
            }

        }

        private void OnConfigWindowClosed( object Sender, EventArgs e ) {
            m_ViewModel?.Dispose();
            m_ViewModel = null;
            DataContext = null;
        }

        private void OnConfigTreeListViewShowGridMenu(object sender, DevExpress.Xpf.Grid.GridMenuEventArgs e) {
            try {
                if( e.MenuType == DevExpress.Xpf.Grid.GridMenuType.RowCell ) {
                    var newBarItems = GetNewBarItems();
                    int i = 0;
                    foreach( var barItem in newBarItems ) {
                        e.Customizations.Add( new DevExpress.Xpf.Bars.InsertBarItemAction { Item = barItem, ItemIndex = i++ } );
                    }
                }
            }
            catch(Exception ex ) {
                Logging.WriteException( ex );
            }
        }

        /// <summary>
        /// Creatates the new bar item for usage in the grid row cell context menu
        /// </summary>
        /// <returns>All new created Bar Items</returns>
        private IEnumerable<DevExpress.Xpf.Bars.BarItem> GetNewBarItems() {
            if( m_ViewModel?.ContextMenuItems?.Any() ?? false ) {
                bool hasVisibleItems = false;
                var items = m_ViewModel.ContextMenuItems.Select( a => ContextMenuItemBuilder.BuildButton(a) ).ToList();
                DevExpress.Xpf.Bars.BarItemSeparator currentVisibleSeparator = null;
                foreach(var item in items ) {
                    // press on eligible positions empty separators to avoid multiple or separator at starting point
                    if( item is DevExpress.Xpf.Bars.BarItemSeparator separator ) {
                        if( hasVisibleItems && currentVisibleSeparator != null ) {
                            currentVisibleSeparator.IsVisible = true;
                            hasVisibleItems = false;
                        }
                        currentVisibleSeparator = item as DevExpress.Xpf.Bars.BarItemSeparator;
                        currentVisibleSeparator.IsVisible = false;
                    }
                    else {
                        hasVisibleItems |= item.IsVisible;
                    }
                }

                // if there is a visible separator left at the end of the list make it visible
                if( hasVisibleItems && currentVisibleSeparator != null ) {
                    currentVisibleSeparator.IsVisible = true;
                    hasVisibleItems = false;
                }
                return items;
            }
            else {
                return Enumerable.Empty<DevExpress.Xpf.Bars.BarItem>();
            }
        }

        #endregion Event handlers

        #region IComponentConnector

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "11.0.0.0")]
        public void InitializeComponent() {
            if (m_InitializeComponentCalled) {
                return;
            }
            m_InitializeComponentCalled = true;
            System.Uri resourceLocater = new System.Uri("/PlugIns/TorroNix/Config/ConfigWindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "11.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if (connectionId == 1) {
                ((ConfigWindow)target).Closing += new System.ComponentModel.CancelEventHandler(this.OnWindowClosing);
                ((ConfigWindow)target).Closed += new System.EventHandler(this.OnConfigWindowClosed);
                return;
            }
            this.m_InitializeComponentCalled = true;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            if (connectionId == 2) {
                ((MelnoTec.Common.WPF.TreeView.DynTreeListView)(target)).FocusedRowChanging += new System.EventHandler<MelnoTec.Common.WPF.TreeView.CanceledEventArgs>(this.DynamicTreeListView_FocusedRowChanging);

                ((DevExpress.Xpf.Grid.TreeListView)(target)).CustomColumnSort += (ob, ev) => {
                    var config1 = ev.Node1.Content as ConfigTreeItemBase;
                    var config2 = ev.Node2.Content as ConfigTreeItemBase;
                    if( config1 == null || config2 == null )
                        return;
                    if( config1.SortIndex != config2.SortIndex ) {
                        ev.Result = config1.SortIndex - config2.SortIndex;
                        ev.Handled = true;
                    }
                };

                ((DevExpress.Xpf.Grid.DataViewBase)(target)).ShowGridMenu += new DevExpress.Xpf.Grid.GridMenuEventHandler(this.OnConfigTreeListViewShowGridMenu);
            }
        }
        
        #endregion IComponentConnector
    }
}
