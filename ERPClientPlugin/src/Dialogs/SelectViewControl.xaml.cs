/*
 * Lets the user pick a view group from a drop-down tree and exposes it as ViewGroup, which binds
 * two-way by default. ViewList supplies the tree's roots. With ApplicationId set, they are that
 * application's root view groups, narrowed to TableId when one is set and optionally followed by
 * the other applications; without it, they are every application. ViewGroupChildSelector supplies
 * the deeper nodes and receives TableId whenever it changes, and the same change asks the tree to
 * re-read ViewList. SelectedTreeItem sets ViewGroup only for groups that have a view, and
 * ResetCommand clears it unless the control is read-only.
 */
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaktionslogik für SelectViewControl.xaml
    /// </summary>
    internal partial class SelectViewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The field keeps the concrete type so TableIdChanged can pass TableId to it, while
        /// ChildSelector exposes only the interface.
        /// </summary>
        private ViewGroupChildSelector _childSelector;
        private DelegateCommand _resetCommand;
        private ERPTreeItem _selectedTreeItem;


        public SelectViewControl()
        {
            // The selector is created before InitializeComponent, so it exists when the markup is
            // loaded.
            _childSelector = new ViewGroupChildSelector();
            InitializeComponent();
            ResetCommand = new DelegateCommand(Reset, CanReset);
        }

        /// <summary>
        /// Unlike the table control, reset support is on by default here.
        /// </summary>
        public static readonly DependencyProperty AllowResetProperty =
            DependencyProperty.Register("AllowReset", typeof(bool), typeof(SelectViewControl), new PropertyMetadata(true));

        /// <summary>
        /// Binding two-way by default sends a pick back to the bound source without Mode=TwoWay in
        /// the markup.
        /// </summary>
        public static readonly DependencyProperty ViewGroupProperty =
            DependencyProperty.Register("ViewGroup", typeof(MgmtViewGroup), typeof(SelectViewControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(Boolean), typeof(SelectViewControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ElementCacheProperty =
            DependencyProperty.Register("ElementCache", typeof(MgmtCache), typeof(SelectViewControl));

        public static readonly DependencyProperty ApplicationIdProperty =
            DependencyProperty.Register("ApplicationId", typeof(int?), typeof(SelectViewControl));

        /// <summary>
        /// TableIdChanged is the only place here that raises ViewList, so changes to ApplicationId
        /// or ShowOtherApplications raise nothing.
        /// </summary>
        public static readonly DependencyProperty TableIdProperty =
            DependencyProperty.Register("TableId", typeof(int?), typeof(SelectViewControl), new PropertyMetadata(TableIdChanged));

        // use other applications as well
        public static readonly DependencyProperty ShowOtherApplicationsProperty =
            DependencyProperty.Register("ShowOtherApplications", typeof(bool), typeof(SelectViewControl));


        public DelegateCommand ResetCommand
        {
            get => _resetCommand;
            private set => _resetCommand = value;
        }

        public IChildNodesSelector ChildSelector
        {
            get => _childSelector;
        }

        /// <summary>Support for the 'reset' button to the right of the grid</summary>
        public bool AllowReset
        {
            get => (bool)GetValue(AllowResetProperty);
            set => SetValue(AllowResetProperty, value);
        }

        public MgmtViewGroup ViewGroup
        {
            get => (MgmtViewGroup)GetValue(ViewGroupProperty);
            set => SetValue(ViewGroupProperty, value);
        }

        /// <summary>Readonly mode, no editing</summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public MgmtCache ElementCache
        {
            get => (MgmtCache)GetValue(ElementCacheProperty);
            set => SetValue(ElementCacheProperty, value);
        }

        public int? ApplicationId
        {
            get => (int?)GetValue(ApplicationIdProperty);
            set => SetValue(ApplicationIdProperty, value);
        }

        public int? TableId
        {
            get => (int?)GetValue(TableIdProperty);
            set => SetValue(TableIdProperty, value);
        }

        /// <summary>
        /// Tabellenänderung
        /// </summary>
        public static void TableIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SelectViewControl selectView)
            {
                // A cleared TableId reaches the selector as null through the as-cast.
                selectView._childSelector.TableId = e.NewValue as int?;
                selectView.OnPropertyChanged(nameof(ViewList));
            }
        }

        public bool ShowOtherApplications
        {
            get => (bool)GetValue(ShowOtherApplicationsProperty);
            set => SetValue(ShowOtherApplicationsProperty, value);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ERPTreeItem SelectedTreeItem
        {
            get
            {
                return _selectedTreeItem;
            }
            set
            {
                _selectedTreeItem = value;
                // Only a view node whose group has a view becomes the result. Application nodes,
                // view nodes with a null group and groups without a view are expanded instead.
                if (_selectedTreeItem is ERPViewTreeItem && (_selectedTreeItem as ERPViewTreeItem)?.Group?.HasView == true)
                {
                    ViewGroup = (_selectedTreeItem as ERPViewTreeItem).Group;
                    popupEdit.ClosePopup();
                }
                else if (_selectedTreeItem != null)
                {
                    // Unlike the table control, this setter raises nothing, so ViewList is not
                    // re-read after a pick.
                    if (!_selectedTreeItem.IsExpanded)
                    {
                        _selectedTreeItem.IsExpanded = true;
                    }
                }
            }
        }

        public IEnumerable<ERPTreeItem> ViewList
        {
            get
            {
                // Each read returns a fresh collection. An exception in the lookups is logged and
                // the items gathered so far are returned, so a null ElementCache yields an empty
                // list.
                var items = new ObservableCollection<ERPTreeItem>();
                try
                {
                    if (ApplicationId != null)
                    {
                        // An unknown ApplicationId gives null here, which skips the view groups
                        // but still allows the other applications to be added below.
                        var appGroups = ElementCache.GetMgmtApplications(new[] { ApplicationId.Value }).FirstOrDefault();
                        if (appGroups != null)
                        {
                            foreach (var view in ElementCache.GetMgmtViewGroupsByParent(appGroups.RootViewGroupId).OrderBy(a => a.DisplayName))
                            {
                                // With TableId set, a group that has a view stays only if that
                                // view's table matches. With TableId 7, a view on table 3 is
                                // skipped, and so is a view GetView cannot find, since null
                                // differs from 7. Groups without a view stay regardless of
                                // TableId.
                                if (TableId != null && view.HasView
                                    && TableId != ElementCache.GetView(view.Id)?.TableId)
                                {
                                    continue;
                                }
                                items.Add(new ERPViewTreeItem(view, ElementCache));
                            }
                        }
                        // Each other application is appended as its own node after the groups,
                        // sorted by display name.
                        if (ShowOtherApplications)
                        {
                            foreach (var app in ElementCache.GetMgmtApplications()
                                .Where(a => a.Id != ApplicationId.Value)
                                .OrderBy(a => a.DisplayName))
                            {
                                items.Add(new ERPAppTreeItem(app, ElementCache));
                            }
                        }
                    }
                    else
                    {
                        // Without an application, every application becomes a root node sorted by
                        // display name, and TableId plays no part at this level.
                        foreach (var app in ElementCache.GetMgmtApplications().OrderBy(a => a.DisplayName))
                        {
                            items.Add(new ERPAppTreeItem(app, ElementCache));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

                return items;
            }
        }

        private void OnPopupOpened(object sender, RoutedEventArgs e)
        {
            // setting focus back to control

            // returns the focused UIElement object in the application
            var focusedElement = Keyboard.FocusedElement as UIElement;
            // Focus moves from the element holding it when the popup opens to the next one in tab
            // order. If nothing has keyboard focus, nothing moves.
            if (focusedElement != null)
            {
                // create a request to traverse focus
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                focusedElement.MoveFocus(request);
            }
        }

        private void OnPopupOpening(object sender, OpenPopupEventArgs e)
        {
            // A read-only control never shows the tree.
            e.Cancel = IsReadOnly;
        }

        /// <summary>
        /// Leert die Ansichtsgruppe
        /// </summary>
        private void Reset()
        {
            // Clearing ViewGroup also reaches the bound source, since the property binds two-way
            // by default.
            ViewGroup = null;
        }

        /// <summary>
        /// Prüft, ob die Ansichtsgruppe geleert werden kann
        /// </summary>
        /// <returns>wenn sie geleert werden kann</returns>
        private bool CanReset()
        {
            // Like the table control, this checks IsReadOnly, so reset is unavailable
            // in read-only mode even while a group is set.
            return ViewGroup != null && !IsReadOnly;
        }
    }
}
