/*
 * Lets the user pick a dialog from a popup tree and stores the pick in the Dialog dependency
 * property. AppList supplies the tree's roots and is rebuilt on every read, either from Dialogs or
 * from IsDialog, Table, ApplicationId and ElementCache. Setting SelectedTreeItem to a dialog node
 * writes Dialog and closes the popup, while any other node is expanded instead. The popup refuses
 * to open while IsReadOnly is true.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaktionslogik für SelectDialogControl.xaml
    /// </summary>
    internal partial class SelectDialogControl : UserControl
    {
        public static readonly DependencyProperty DialogProperty = DependencyProperty.Register("Dialog", typeof(DialogSelectionHelper), typeof(SelectDialogControl));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SelectDialogControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ElementCacheProperty = DependencyProperty.Register("ElementCache", typeof(MgmtCache), typeof(SelectDialogControl));

        public static readonly DependencyProperty ApplicationIdProperty = DependencyProperty.Register("ApplicationId", typeof(int?), typeof(SelectDialogControl));

        public static readonly DependencyProperty TableProperty = DependencyProperty.Register("Table", typeof(MgmtTableWrapper), typeof(SelectDialogControl));

        /// <summary>
        /// IsDialog defaults to true and is passed into both fixed entries that AppList creates
        /// when no Dialogs list is given.
        /// </summary>
        public static readonly DependencyProperty IsDialogProperty = DependencyProperty.Register("IsDialog", typeof(bool), typeof(SelectDialogControl), new PropertyMetadata(true));

        public static readonly DependencyProperty DialogsProperty = DependencyProperty.Register("Dialogs", typeof(List<DialogSelectionHelper>), typeof(SelectDialogControl));

        public SelectDialogControl()
        {
            InitializeComponent();
        }

        #region Dialog

        public DialogSelectionHelper Dialog
        {
            get { return (DialogSelectionHelper)GetValue(DialogProperty); }
            set { SetValue(DialogProperty, value); }
        }

        #endregion

        #region IsReadOnly

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        #endregion
 
        #region ElementCache

        public MgmtCache ElementCache
        {
            get { return (MgmtCache)GetValue(ElementCacheProperty); }
            set { SetValue(ElementCacheProperty, value); }
        }

        #endregion

        #region ApplicationId

        public int? ApplicationId
        {
            get { return (int?)GetValue(ApplicationIdProperty); }
            set { SetValue(ApplicationIdProperty, value); }
        }

        #endregion

        #region Table

        public MgmtTableWrapper Table
        {
            get { return (MgmtTableWrapper)GetValue(TableProperty); }
            set { SetValue(TableProperty, value); }
        }

        #endregion

        #region IsDialog

        public bool IsDialog
        {
            get { return (bool)GetValue(IsDialogProperty); }
            set { SetValue(IsDialogProperty, value); }
        }

        #endregion

        #region Dialogs

        public List<DialogSelectionHelper> Dialogs
        {
            get { return (List<DialogSelectionHelper>)GetValue(DialogsProperty); }
            set { SetValue(DialogsProperty, value); }
        }

        #endregion

        /// <summary>
        /// Backing field for SelectedTreeItem. Unlike the dependency properties above, changes to
        /// it raise no notification.
        /// </summary>
        private ERPTreeItem selectedTreeItem = null;

        /// <summary>
        /// Choosing a dialog node commits it to Dialog and closes popupEdit. Choosing any other
        /// non-null node only expands it if it is collapsed, so the popup stays open for drilling
        /// down. Null is simply stored.
        /// </summary>
        public ERPTreeItem SelectedTreeItem
        {
            get { return selectedTreeItem; }
            set
            {
                selectedTreeItem = value;
                if (selectedTreeItem is ERPDialogTreeItem)
                {
                    Dialog = (selectedTreeItem as ERPDialogTreeItem).Dialog;

                    popupEdit.ClosePopup();
                }
                else if (selectedTreeItem != null && !selectedTreeItem.IsExpanded)
                {
                    selectedTreeItem.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// A new ObservableCollection with new tree items is built on every read; nothing is cached
        /// between reads.
        /// </summary>
        public IEnumerable<ERPTreeItem> AppList
        {
            get
            {
                ObservableCollection<ERPTreeItem> list = new ObservableCollection<ERPTreeItem>();
                bool hasApplicationId = this.ApplicationId.HasValue;

                // A non-empty Dialogs list replaces the whole default tree, with each entry
                // becoming one root, and Table, ApplicationId and the fixed entries are ignored. A
                // null or empty list falls through to the default tree.
                if (this.Dialogs != null && Dialogs.Any())
                {
                    Dialogs.ForEach(d => list.Add(new ERPDialogTreeItem(d, ElementCache)));
                }
                else
                {
                    // The default tree always starts with two fixed entries. The first is built
                    // with false and the second with true as the first argument, and both take
                    // IsDialog as the second.
                    list.Add(new ERPDialogTreeItem(new DialogSelectionHelper(false, IsDialog), ElementCache));
                    list.Add(new ERPDialogTreeItem(new DialogSelectionHelper(true, IsDialog), ElementCache));

                    // Without a Table only the two fixed entries are shown. With a Table,
                    // ElementCache must also be set, because the applications are read from it.
                    if (Table != null)
                    {
                        DialogApplicationChildSelector selector = new DialogApplicationChildSelector();

                        if (hasApplicationId)
                        {
                            // Example: with ApplicationId 5, non-internal table dialogs of
                            // application 5 named B and A are added as A then B, directly after
                            // the fixed entries. Internal dialogs and dialogs of other
                            // applications are left out.
                            foreach (ERPDialogTreeItem dlg in Table.Dialogs.Where(a => !a.IsInternal && a.ApplicationId == ApplicationId).OrderBy(a => a.Name).Select(a => new ERPDialogTreeItem(new DialogSelectionHelper(a), ElementCache)))
                            {
                                list.Add(dlg);
                            }

                            // The current application is excluded here because its dialogs were
                            // already listed flat above. The other applications follow, sorted by
                            // display name.
                            var apps = ElementCache.GetMgmtApplications()
                                .Where(a => a.Id != ApplicationId)
                                .OrderBy(a => a.DisplayName);
                            foreach (MgmtApplication app in apps)
                            {
                                ERPAppTreeItem item = new ERPAppTreeItem(app, ElementCache, Table, 0);
                                // An application node is kept only when the selector returns a
                                // non-null result for it.
                                if (selector.SelectChildren(item) != null)
                                {
                                    list.Add(item);
                                }
                            }
                        }
                        else
                        {
                            // With no ApplicationId no flat dialogs are added. Every application,
                            // sorted by display name, is offered, subject to the same selector
                            // check.
                            foreach (MgmtApplication app in ElementCache.GetMgmtApplications().OrderBy(a => a.DisplayName))
                            {
                                ERPAppTreeItem item = new ERPAppTreeItem(app, ElementCache, Table, 0);
                                if (selector.SelectChildren(item) != null)
                                {
                                    list.Add(item);
                                }
                            }
                        }
                    }
                }

                return list;
            }
        }


        /// <summary>
        /// Once the popup is open, keyboard focus moves one step forward from whichever element
        /// holds it. If nothing is focused, or the focused element is not a UIElement, focus is
        /// left alone.
        /// </summary>
        private void popupEdit_PopupOpened(object sender, RoutedEventArgs e)
        {
            TraversalRequest tR = new TraversalRequest(FocusNavigationDirection.Next);
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
            if (elementWithFocus != null)
            {
                elementWithFocus.MoveFocus(tR);
            }
        }

        /// <summary>
        /// Opening is cancelled while IsReadOnly is true.
        /// </summary>
        private void popupEdit_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            e.Cancel = IsReadOnly;
        }
    }
}
