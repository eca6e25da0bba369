/*
 * Lets the user pick one table from a drop-down tree and exposes the choice as the Table
 * dependency property. AppList supplies the tree's roots: the tables of any mapping proposals
 * first, then every application in ElementCache. ChildSelector supplies the deeper nodes and is
 * told to hide the proposal tables. Choosing a table node through SelectedTreeItem sets Table, and
 * Table's change callback keeps SelectedApplication in step and asks the tree to re-read AppList.
 * ResetCommand clears Table, and read-only mode blocks both the popup and the reset.
 */
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaktionslogik für SelectTableForInterfaceControl.xaml
    /// </summary>
    internal partial class SelectTableForInterfaceControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SelectTableForInterfaceControl), new PropertyMetadata(false));

        public static readonly DependencyProperty AllowResetProperty =
            DependencyProperty.Register("AllowReset", typeof(bool), typeof(SelectTableForInterfaceControl), new PropertyMetadata(false));

        public static readonly DependencyProperty SelectedApplicationProperty =
           DependencyProperty.Register("SelectedApplication", typeof(MgmtApplication), typeof(SelectTableForInterfaceControl));

        /// <summary>
        /// Every change runs TableIdChanged, whatever sets the value: a tree pick, Reset or a
        /// binding.
        /// </summary>
        public static readonly DependencyProperty TableProperty =
            DependencyProperty.Register("Table", typeof(MgmtTableWrapperBase), typeof(SelectTableForInterfaceControl), new PropertyMetadata(TableIdChanged));

        public static readonly DependencyProperty MappingProposalsProperty =
            DependencyProperty.Register("MappingProposals", typeof(MgmtEditInterfaceModel.MappingProposal[]), typeof(SelectTableForInterfaceControl));

        public static readonly DependencyProperty ElementCacheProperty =
            DependencyProperty.Register("ElementCache", typeof(MgmtCache), typeof(SelectTableForInterfaceControl));


        private readonly DelegateCommand _resetCommand;
        private readonly ApplicationChildSelector _childSelector;
        private ERPTreeItem _selectedTreeItem;


        public SelectTableForInterfaceControl()
        {
            // The selector is built and configured before InitializeComponent, so it already
            // exists when the markup is loaded.
            _childSelector = new ApplicationChildSelector();
            ChildSelector.AllowInterfaces = false;

            InitializeComponent();
            _resetCommand = new DelegateCommand(Reset, CanReset);
        }

        public DelegateCommand ResetCommand
        {
            get => _resetCommand;
        }

        public MgmtTableWrapperBase Table
        {
            get => (MgmtTableWrapperBase)GetValue(TableProperty);
            set => SetValue(TableProperty, value);
        }

        public MgmtApplication SelectedApplication
        {
            get => (MgmtApplication)GetValue(SelectedApplicationProperty);
            set => SetValue(SelectedApplicationProperty, value);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>Readonly mode, no editing</summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Selector which provides the child nodes of the passed parent nodes in the DropDownTreeView.
        /// </summary>
        public ApplicationChildSelector ChildSelector
        {
            get => _childSelector;
        }

        /// <summary>Support for the 'reset' button to the right of the grid</summary>
        public bool AllowReset
        {
            get => (bool)GetValue(AllowResetProperty);
            set => SetValue(AllowResetProperty, value);
        }

        private static void TableIdChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is SelectTableForInterfaceControl erptable)
            {
                var newTable = e.NewValue as MgmtTableWrapperBase;

                // The application is looked up only when the new table belongs to a different one.
                // A table with ApplicationId 5 leaves application 5 selected, and a null table
                // against no selected application changes nothing.
                if (newTable?.ApplicationId != erptable.SelectedApplication?.Id)
                {
                    if (newTable == null)
                    {
                        erptable.SelectedApplication = null;
                    }
                    else
                    {
                        // The lookup uses the new table's own cache rather than the control's
                        // ElementCache, and SelectedApplication becomes null when no application
                        // matches.
                        erptable.SelectedApplication = newTable.ElementCache.GetMgmtApplications(newTable.ApplicationId).FirstOrDefault();
                    }
                }
                // This is raised on every change, even when the application stays the same, so the
                // tree rebuilds its roots.
                erptable.OnPropertyChanged("AppList");
            }
        }

        public MgmtCache ElementCache
        {
            get => (MgmtCache)GetValue(ElementCacheProperty);
            set => SetValue(ElementCacheProperty, value);
        }

        public MgmtEditInterfaceModel.MappingProposal[] MappingProposals
        {
            get => (MgmtEditInterfaceModel.MappingProposal[])GetValue(MappingProposalsProperty);
            set => SetValue(MappingProposalsProperty, value);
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
                // A table node is the only kind that becomes the result, and setting Table here
                // also runs TableIdChanged.
                if (_selectedTreeItem is ERPTableTreeItem)
                {
                    Table = (_selectedTreeItem as ERPTableTreeItem).Table;
                    popupEdit.ClosePopup();
                }
                else if (_selectedTreeItem != null)
                {
                    // Any other non-null node is opened instead of chosen, and the setter returns
                    // before raising AppList, so the tree keeps its current roots.
                    if (!_selectedTreeItem.IsExpanded)
                    {
                        _selectedTreeItem.IsExpanded = true;
                    }
                    return;
                }
                // Raised after every selection except an expanded node, so the tree is rebuilt
                // without discarding a drill-down.
                OnPropertyChanged("AppList");
            }
        }

        public IEnumerable<ERPTreeItem> AppList
        {
            get
            {
                // Logged, and an empty list is returned while no cache is set.
                if (ElementCache == null)
                {
                    Logging.WriteError("ElementCache == null");
                    return new ObservableCollection<ERPTreeItem>();
                }
                // Each read builds a fresh collection, so callers see the current cache and
                // proposals rather than a kept list.
                var items = new ObservableCollection<ERPTreeItem>();

                // The ids collected here replace the selector's ignore list on every read, so
                // reading AppList also reconfigures the shared selector. With no proposals it gets
                // an empty list.
                List<int> ignore = new List<int>();
                if (MappingProposals != null)
                {
                    // Proposal tables come first, in array order, each wrapped with this control's
                    // cache. A table named by two proposals appears twice.
                    foreach (var mappingProposal in MappingProposals)
                    {
                        ignore.Add(mappingProposal.Table.Id);
                        items.Add(new ERPTableTreeItem(new MgmtTableWrapper(mappingProposal.Table, ElementCache)));
                    }
                }

                // Ignore tables which are already used.
                ChildSelector.IgnoreTableIDs = ignore;

                // Applications follow the proposals, sorted by display name.
                foreach (var app in ElementCache.GetMgmtApplications().OrderBy(a => a.DisplayName))
                {
                    items.Add(new ERPAppTreeItem(app, ElementCache));
                }

                return items;
            }
        }

        public string DisplayName
        {
            get
            {
                // This is empty while no table is chosen.
                if (Table != null)
                {
                    return Table.DisplayName;
                }
                return String.Empty;
            }
        }

        private void popupEdit_PopupOpened(object sender, RoutedEventArgs e)
        {
            // setting focus back to control

            // returns the focused UIElement object in the application
            var focusedElement = Keyboard.FocusedElement as UIElement;
            // Focus moves from whichever element holds it when the popup opens to the next one in
            // tab order. If nothing has keyboard focus, nothing moves.
            if (focusedElement != null)
            {
                // create a request to traverse focus
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                focusedElement.MoveFocus(request);
            }
        }

        private void popupEdit_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            // Cancelling the opening keeps a read-only control from showing the tree at all.
            e.Cancel = IsReadOnly;
        }

        private void Reset()
        {
            Table = null;
        }

        private bool CanReset()
        {
            // Reset needs a table to clear and a control that is not read-only.
            return false == IsReadOnly && Table != null;
        }
    }
}
