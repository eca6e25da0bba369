/*
 * Offers the dialog tree as a DevExpress popup editor that can sit inside a grid cell. The static
 * constructor makes the text part non-editable, and the constructor takes the popup content from a
 * shared template dictionary kept per thread. AppList builds the tree from Dialogs, or else from
 * ShowNotAvailable, IsDialog, Table, ApplicationId and ElementCache. Picking a dialog node through
 * SelectedTreeItem writes it to EditValue, ends the enclosing grid's cell edit and closes the
 * popup.
 */
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Templates;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    internal class SelectDialogEdit : PopupBaseEdit
    {
        /// <summary>
        /// Because of ThreadStatic, each thread that reads StaticResources builds its own
        /// DialogSelectorTemplate on first access and keeps it for later editors on that thread.
        /// </summary>
        [ThreadStatic]
        private static ResourceDictionary m_dict = null;

        public static readonly DependencyProperty ElementCacheProperty = DependencyProperty.Register(nameof(ElementCache), typeof(MgmtCache), typeof(SelectDialogEdit));
        public static readonly DependencyProperty ApplicationIdProperty = DependencyProperty.Register(nameof(ApplicationId), typeof(int?), typeof(SelectDialogEdit));
        /// <summary>
        /// Defaults to true. When it is false, AppList leaves out the first fixed entry.
        /// </summary>
        public static readonly DependencyProperty ShowNotAvaliableProperty = DependencyProperty.Register(nameof(ShowNotAvailable), typeof(bool), typeof(SelectDialogEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty TableProperty = DependencyProperty.Register(nameof(Table), typeof(MgmtTableWrapperBase), typeof(SelectDialogEdit));
        public static readonly DependencyProperty IsDialogProperty = DependencyProperty.Register(nameof(IsDialog), typeof(bool), typeof(SelectDialogEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty DialogsProperty = DependencyProperty.Register(nameof(Dialogs), typeof(List<DialogSelectionHelper>), typeof(SelectDialogEdit));

        private ERPTreeItem m_selectedTreeItem = null;

        /// <summary>
        /// Overriding the inherited default for this type only makes the text box read-only, so the
        /// user picks a value through the popup instead of typing it.
        /// </summary>
        static SelectDialogEdit()
        {
            DevExpress.Xpf.Editors.ButtonEdit.IsTextEditableProperty.OverrideMetadata(typeof(SelectDialogEdit), new FrameworkPropertyMetadata(false));
        }

        public SelectDialogEdit()
        {

            // The template is looked up by key in the shared dictionary on every construction. The
            // cast throws if that entry is not a ControlTemplate.
            PopupContentTemplate = (ControlTemplate)StaticResources["SelectDlgTemplate"];

            this.PopupOpened += popupEdit_PopupOpened;
            this.PopupOpening += popupEdit_PopupOpening;

        }

        public static ResourceDictionary StaticResources
        {
            get
            {
                if (m_dict == null)
                {
                    m_dict = new DialogSelectorTemplate();
                }
                return m_dict;
            }
        }

        public MgmtCache ElementCache
        {
            get { return (MgmtCache)GetValue(ElementCacheProperty); }
            set { SetValue(ElementCacheProperty, value); }
        }


        public int? ApplicationId
        {
            get { return (int?)GetValue(ApplicationIdProperty); }
            set { SetValue(ApplicationIdProperty, value); }
        }


        public bool ShowNotAvailable
        {
            get { return (bool)GetValue(ShowNotAvaliableProperty); }
            set { SetValue(ShowNotAvaliableProperty, value); }
        }

        public MgmtTableWrapperBase Table
        {
            get { return (MgmtTableWrapperBase)GetValue(TableProperty); }
            set { SetValue(TableProperty, value); }
        }


        public bool IsDialog
        {
            get { return (bool)GetValue(IsDialogProperty); }
            set { SetValue(IsDialogProperty, value); }
        }

        public List<DialogSelectionHelper> Dialogs
        {
            get { return (List<DialogSelectionHelper>)GetValue(DialogsProperty); }
            set { SetValue(DialogsProperty, value); }
        }

        /// <summary>
        /// A dialog node is written to EditValue before the surrounding grid view closes its editor
        /// and the popup closes, so the new value is already set when editing ends. Outside a grid
        /// the editor-closing step is skipped. Any other non-null node is only expanded if it is
        /// collapsed, which keeps the popup open.
        /// </summary>
        public ERPTreeItem SelectedTreeItem
        {
            get
            {
                return m_selectedTreeItem;
            }
            set
            {
                m_selectedTreeItem = value;
                if (m_selectedTreeItem is ERPDialogTreeItem)
                {
                    EditValue = (m_selectedTreeItem as ERPDialogTreeItem).Dialog;

                    GetParentOfType<GridViewBase>(this)?.CloseEditor();

                    ClosePopup();
                }
                else if (m_selectedTreeItem != null && !m_selectedTreeItem.IsExpanded)
                {
                    m_selectedTreeItem.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree recursively, starting from the parent of depObj, and returns
        /// the nearest ancestor of type T. It returns null when depObj is null or the root is
        /// reached without a match.
        /// </summary>
        private T GetParentOfType<T>(DependencyObject depObj)
            where T : class
        {
            if (depObj == null)
            {
                return null;
            }

            var parent = VisualTreeHelper.GetParent(depObj);

            if (parent == null)
            {
                return null;
            }

            if (parent is T)
            {
                return parent as T;
            }
            else
            {
                return GetParentOfType<T>(parent);
            }
        }


        /// <summary>
        /// Rebuilt as a new collection on every read. A non-empty Dialogs list is used as the whole
        /// tree.
        /// </summary>
        public IEnumerable<ERPTreeItem> AppList
        {
            get
            {
                var list = new System.Collections.ObjectModel.ObservableCollection<ERPTreeItem>();
                bool hasApplicationId = this.ApplicationId.HasValue;

                if (this.Dialogs != null && Dialogs.Any())
                {
                    Dialogs.ForEach(d => list.Add(new ERPDialogTreeItem(d, ElementCache)));
                }
                else
                {
                    // When ShowNotAvailable is false, only the fixed entry built with true
                    // remains, so the tree starts with a single fixed item.
                    if (ShowNotAvailable)
                    {
                        list.Add(new ERPDialogTreeItem(new DialogSelectionHelper(false, IsDialog), ElementCache));
                    }

                    list.Add(new ERPDialogTreeItem(new DialogSelectionHelper(true, IsDialog), ElementCache));

                    // ElementCache must be set whenever Table is, because the application nodes
                    // are read from it.
                    if (Table != null)
                    {
                        DialogApplicationChildSelector selector = new DialogApplicationChildSelector();

                        if (hasApplicationId)
                        {
                            // Only non-internal dialogs of the current application are listed
                            // flat, sorted by Name. The current application is then excluded from
                            // the application nodes so it is not repeated.
                            foreach (ERPDialogTreeItem dlg in Table.Dialogs.Where(dlg => !dlg.IsInternal && dlg.ApplicationId == ApplicationId).OrderBy(a => a.Name).Select(dlg => new ERPDialogTreeItem(new DialogSelectionHelper(dlg), ElementCache)))
                            {
                                list.Add(dlg);
                            }

                            var apps = ElementCache.GetMgmtApplications()
                                .Where(a => a.Id != ApplicationId)
                                .OrderBy(a => a.DisplayName);
                            foreach (MgmtApplication app in apps)
                            {
                                ERPAppTreeItem item = new ERPAppTreeItem(app, ElementCache, Table, 0);
                                // Applications for which the selector returns null are not
                                // offered.
                                if (selector.SelectChildren(item) != null)
                                {
                                    list.Add(item);
                                }
                            }
                        }
                        else
                        {
                            // With no ApplicationId, every application, sorted by display name,
                            // goes through the same selector check, and no flat dialogs are added.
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

        private void popupEdit_PopupOpened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opening is cancelled while the editor's inherited IsReadOnly is true.
        /// </summary>
        private void popupEdit_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            e.Cancel = IsReadOnly;
        }
    }
}
