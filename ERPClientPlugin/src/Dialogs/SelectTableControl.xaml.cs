/*
 * Popup picker that stores a chosen table or interface in the Table property. The AppList tree is
 * built from ElementCache. It lists the tables of the preset application, optionally its
 * interfaces, other applications to browse into, and an entry for a new interface. Assigning
 * SelectedTreeItem turns a pickable item into a Table value and closes the popup, while browsing
 * nodes are only expanded. Each Table change brings SelectedApplication in line and raises
 * PropertyChanged for the computed DisplayName.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectTableControl.xaml
    /// </summary>
    internal partial class SelectTableControl : UserControl, INotifyPropertyChanged
    {
        public SelectTableControl()
            : base()
        {
            // The selector exists before InitializeComponent runs and starts with interfaces off;
            // OnAllowResetPropertyChanged later copies the effective AllowInterfaces into it.
            _childSelector = new ApplicationChildSelector();
            // Disable interfaces for default child selector
            ChildSelector.AllowInterfaces = false;
            InitializeComponent();

            // Reset clears Table, after which OnTablePropertyChanged brings SelectedApplication in
            // line with the empty table. It can run only while the control is editable and a table
            // is set.
            _resetCommand = new DelegateCommand(() => Table = null, () => !IsReadOnly && Table != null);
        }

        #region AllowOtherApplications

        /// <summary>
        /// True by default, so the tree also offers other applications to browse. When false, only
        /// entries of the ApplicationId application are listed.
        /// </summary>
        public static readonly DependencyProperty AllowOtherApplicationsProperty =
                DependencyProperty.Register(nameof(AllowOtherApplications), typeof(bool), typeof(SelectTableControl),
                new PropertyMetadata(true));

        public bool AllowOtherApplications
        {
            get { return (bool)GetValue(AllowOtherApplicationsProperty); }
            set { SetValue(AllowOtherApplicationsProperty, value); }
        }
        #endregion AllowOtherApplications

        #region ResetCommand

        private readonly DelegateCommand _resetCommand;
        public DelegateCommand ResetCommand
        {
            get
            {
                return _resetCommand;
            }
        }
        #endregion

        #region Table
        /// <summary>
        /// Chosen table or interface wrapper; every change runs OnTablePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TableProperty =
                DependencyProperty.Register(nameof(Table), typeof(MgmtTableWrapperBase), typeof(SelectTableControl),
                new PropertyMetadata(OnTablePropertyChanged));

        public MgmtTableWrapperBase Table
        {
            get { return (MgmtTableWrapperBase)GetValue(TableProperty); }
            set { SetValue(TableProperty, value); }
        }
        #endregion Table

        #region SelectedApplication

        /// <summary>
        /// Application of the current Table, set by OnTablePropertyChanged rather than by the tree.
        /// </summary>
        public static readonly DependencyProperty SelectedApplicationProperty =
                DependencyProperty.Register(nameof(SelectedApplication), typeof(MgmtApplication), typeof(SelectTableControl));

        public MgmtApplication SelectedApplication
        {
            get { return (MgmtApplication)GetValue(SelectedApplicationProperty); }
            set { SetValue(SelectedApplicationProperty, value); }
        }

        #endregion SelectedApplication

        #region AllowCreateNewInterface

        public static readonly DependencyProperty AllowCreateNewInterfaceProperty =
                DependencyProperty.Register(nameof(AllowCreateNewInterface), typeof(bool), typeof(SelectTableControl),
                new PropertyMetadata(false));

        public bool AllowCreateNewInterface
        {
            get { return (bool)GetValue(AllowCreateNewInterfaceProperty); }
            set { SetValue(AllowCreateNewInterfaceProperty, value); }
        }
        #endregion AllowCreateNewInterface

        #region IsReadOnly

        public static readonly DependencyProperty IsReadOnlyProperty =
                DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(SelectTableControl),
                new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        #endregion IsReadOnly

        #region ChildSelector

        private readonly ApplicationChildSelector _childSelector;
        public ApplicationChildSelector ChildSelector
        {
            get { return _childSelector; }
        }

        #endregion ChildSelector

        #region AllowInterfaces

        public static readonly DependencyProperty AllowInterfacesProperty =
                DependencyProperty.Register(nameof(AllowInterfaces), typeof(bool), typeof(SelectTableControl),
                new PropertyMetadata(false));

        /// <summary>
        /// The getter reports false while ElementCache is null, whatever value is stored. Bindings
        /// and GetValue read the dependency property directly and bypass this check, but the
        /// members of this class read through the getter.
        /// </summary>
        public bool AllowInterfaces
        {
            get
            {             
            if (ElementCache == null)
                {
                    return false;
                }
                return (bool)GetValue(AllowInterfacesProperty);
            }
            set { SetValue(AllowInterfacesProperty, value); }
        }
        #endregion AllowInterfaces

        #region AllowReset

        public static readonly DependencyProperty AllowResetProperty =
                DependencyProperty.Register(nameof(AllowReset), typeof(bool), typeof(SelectTableControl),
                new PropertyMetadata(false, OnAllowResetPropertyChanged));

        /// <summary>
        /// Runs when AllowReset or ElementCache changes and copies the effective AllowInterfaces
        /// into the child selector. Example: with AllowInterfaces true, setting a cache turns
        /// interfaces on in the selector, and clearing the cache turns them off again.
        /// </summary>
        private static void OnAllowResetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SelectTableControl)
            {
                ((SelectTableControl)d).ChildSelector.AllowInterfaces = ((SelectTableControl)d).AllowInterfaces;
            }
        }

        public bool AllowReset
        {
            get { return (bool)GetValue(AllowResetProperty); }
            set { SetValue(AllowResetProperty, value); }
        }
        #endregion AllowReset

        #region ApplicationId

        /// <summary>
        /// Application whose tables are listed first; null means none is preset.
        /// </summary>
        public static readonly DependencyProperty ApplicationIdProperty =
                DependencyProperty.Register(nameof(ApplicationId), typeof(int?), typeof(SelectTableControl));

        public int? ApplicationId
        {
            get { return (int?)GetValue(ApplicationIdProperty); }
            set { SetValue(ApplicationIdProperty, value); }
        }
        #endregion ApplicationId

        #region ElementCache

        public static readonly DependencyProperty ElementCacheProperty =
                DependencyProperty.Register(nameof(ElementCache), typeof(MgmtCache), typeof(SelectTableControl),
                new PropertyMetadata(null, OnAllowResetPropertyChanged));

        public MgmtCache ElementCache
        {
            get { return (MgmtCache)GetValue(ElementCacheProperty); }
            set { SetValue(ElementCacheProperty, value); }
        }
        #endregion ElementCache

        #region PropertyChanged handling

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by hand for DisplayName, which is computed from Table and has no dependency
        /// property to report its changes.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion PropertyChanged handling

        /// <summary>
        /// When the new table's application differs from SelectedApplication, the application is
        /// looked up in the table's own ElementCache, and FirstOrDefault leaves null if none
        /// matches. Example: a table with ApplicationId 7 while application 3 is selected looks up
        /// application 7, and a null table clears the selection. The DisplayName change is raised
        /// in every case.
        /// </summary>
        private static void OnTablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectTableControl control = d as SelectTableControl;
            if (control != null)
            {
                var newValue = e.NewValue as MgmtTableWrapperBase;
                if (newValue?.ApplicationId != control.SelectedApplication?.Id)
                {
                    if (newValue == null)
                    {
                        control.SelectedApplication = null;
                    }
                    else
                    {                       
                        control.SelectedApplication = control.Table.ElementCache.GetMgmtApplications(newValue.ApplicationId).FirstOrDefault();
                    }
                }
               
                control.RaisePropertyChanged(nameof(DisplayName));
            }
        }

        #region SelectedTreeItem

        /// <summary>
        /// Plain field, not a dependency property. The setter acts on each assignment and raises no
        /// change for SelectedTreeItem itself.
        /// </summary>
        private ERPTreeItem _selectedTreeItem = null;

        public ERPTreeItem SelectedTreeItem
        {
            get { return _selectedTreeItem; }
            // Picking a table, an allowed interface or the allowed new-interface entry sets Table
            // and closes the popup. The new-interface entry yields a fresh MgmtNewInterfaceWrapper
            // each time. Any other item, such as an application node, is only expanded, so the
            // popup stays open and its children become visible.
            set
            {
                _selectedTreeItem = value;
                if (_selectedTreeItem is ERPTableTreeItem)
                {
                    // Update row
                    Table = ((ERPTableTreeItem)_selectedTreeItem).Table;
                    popupEdit.ClosePopup();
                }
                else if (AllowInterfaces && _selectedTreeItem is ERPInterfaceTreeItem)
                {
                    // Update row
                    Table = ((ERPInterfaceTreeItem)_selectedTreeItem).Interface;                  
                    popupEdit.ClosePopup();
                }
                else if (AllowInterfaces && AllowCreateNewInterface && _selectedTreeItem is ERPNewInterfaceTreeItem)
                {
                    // Update row
                    Table = new MgmtNewInterfaceWrapper(this.ElementCache);                   
                    popupEdit.ClosePopup();
                }
                else
                {
                    // Avoid closing the tree. Reselect current element
                    if (_selectedTreeItem != null && !_selectedTreeItem.IsExpanded)
                    {
                        _selectedTreeItem.IsExpanded = true;
                    }
                }
                // Update visualized value
                RaisePropertyChanged(nameof(DisplayName));
            }
        }
        #endregion SelectedTreeItem

        /// <summary>
        /// Builds a new collection on every read. With AllowOtherApplications and an ApplicationId,
        /// the list holds that application's tables sorted by DisplayName, then its interfaces in
        /// cache order if allowed, then every other application sorted. Without an ApplicationId it
        /// holds only the applications, sorted. ElementCache must be set in every case.
        /// </summary>
        public IEnumerable<ERPTreeItem> AppList
        {
            get
            {
                var treeList = new System.Collections.ObjectModel.ObservableCollection<ERPTreeItem>();

                var hasApplication = ApplicationId != null;

                if (AllowOtherApplications)
                {
                    // Display tables of supplied application first, other applications later
                    if (hasApplication)
                    {
                        foreach (var column in ElementCache.GetApplicationTables(ApplicationId.Value).OrderBy(a => a.DisplayName).Select(a => new ERPTableTreeItem(new MgmtTableWrapper(a, ElementCache))))
                        {
                            treeList.Add(column);
                        }
                        if (AllowInterfaces)
                        {
                            foreach (var column in ElementCache.GetApplicationInterfaces(ApplicationId.Value))
                            {
                                treeList.Add(new ERPInterfaceTreeItem(new MgmtInterfaceWrapper(column, ElementCache)));
                            }
                        }

                        // List every application as elemnt so user can select the table
                        foreach (var column in ElementCache.GetMgmtApplications().Where(a=>a.Id != ApplicationId ).OrderBy(a => a.DisplayName))
                        {
                            treeList.Add(new ERPAppTreeItem(column, ElementCache));
                        }
                    }
                    else
                    {
                        // List every application as elemnt so user can select the table
                        foreach (var column in ElementCache.GetMgmtApplications().OrderBy(a => a.DisplayName))
                        {
                            treeList.Add(new ERPAppTreeItem(column, ElementCache));
                        }
                    }
                }
                else
                {
                    // Manage tables and interfaces                
                    foreach (var column in ElementCache.GetApplicationTables(ApplicationId.Value).OrderBy(a => a.DisplayName).Select(a => new ERPTableTreeItem(new MgmtTableWrapper(a, ElementCache))))
                    {
                        treeList.Add(column);
                    }
                    if (AllowInterfaces)
                    {
                        foreach (var column in ElementCache.GetApplicationInterfaces(ApplicationId.Value))
                        {
                            treeList.Add(new ERPInterfaceTreeItem(new MgmtInterfaceWrapper(column, ElementCache)));
                        }
                    }
                }

                // The new-interface entry always comes last, after any tables, interfaces and
                // application nodes.
                if (AllowInterfaces && AllowCreateNewInterface)
                {
                    treeList.Add(new ERPNewInterfaceTreeItem(ElementCache));
                }

                return treeList;
            }
        }

        #region DisplayName

        /// <summary>
        /// Returns an empty string rather than null when no table is chosen.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Table != null)
                {
                    return Table.DisplayName;
                }
                return string.Empty;
            }
        }
        #endregion DisplayName

        /// <summary>
        /// Moves focus one step forward from the element that holds keyboard focus when the popup
        /// opens; if nothing has focus, nothing happens.
        /// </summary>
        private void popupEdit_PopupOpened(object sender, RoutedEventArgs e)
        {
            // Set cursor focus to search phrase if opened via keyboard
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);

            var control = Keyboard.FocusedElement as UIElement;
            if (control != null)
            {
                control.MoveFocus(request);
            }
        }

        /// <summary>
        /// Opening is cancelled while the control is read-only.
        /// </summary>
        private void popupEdit_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            e.Cancel = IsReadOnly;
        }
    }
}
