/*
 * Shows one view group as a node in the application management tree. It builds its child nodes
 * lazily from the model's element cache and picks an icon from the group's icon name, its view and
 * its read-only state. Selecting the node asks EditControl for an editor: a group editor when the
 * group has no view, or else a view editor whose data loads on a background task behind a wait
 * window. Save, revert and change checks go to whichever edit model exists, so they do nothing
 * until EditControl has built one. Create and delete actions first ask the model to save pending
 * edits, then reload this node or its parent and select the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json.Linq;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
    internal class MgmtViewGroupItem : MgmtViewItemBase, ICustomContextMenuControl
    {
        /// <summary>
        /// Null until ChildItems is first read. Reload only refreshes it when it exists, so a node
        /// that was never expanded does not query the cache for its children.
        /// </summary>
        private LinkedCollectionsTreeItem<MgmtViewGroup, MgmtViewGroupItem> _ChildItems;
        private MgmtViewItemBase _Parent;
        private readonly AppManagementModel _Model;
        private MgmtView _View;
        /// <summary>
        /// The editor controls are held weakly so this tree item does not keep them alive. Once a
        /// target is collected, the next EditControl read builds a new control.
        /// </summary>
        private WeakReference<EditViewControl> _ViewControl;
        private WeakReference<EditViewGroupControl> _ViewGroupControl;
        /// <summary>
        /// When EditControl builds a new editor it sets the model it needs and nulls the other, so
        /// after each build only one of these two is set.
        /// </summary>
        private MgmtEditViewModel _EditViewModel;
        private MgmtEditViewGroupModel _EditViewGroupModel;
        private MgmtViewGroup _Group;
        /// <summary>
        /// Created once in the constructor and shared by every context menu list that Items
        /// returns.
        /// </summary>
        private DevExpress.Mvvm.DelegateCommand _ViewCommand;

        public MgmtViewGroupItem(MgmtViewItemBase parent, MgmtViewGroup group, AppManagementModel model)
            : base(parent, group.Id.ToString(), group.DisplayName, group.Id.ToString())
        {
            _Parent = parent;
            _Group = group;
            _Model = model;
            _ViewCommand = new DelegateCommand(ViewClick);
            // A read-only group counts as imported. That blocks deletion through CanDelete and
            // selects the imported icon variants in LoadIcon.
            IsImported = group.IsReadOnly;
            LoadIcon();
        }

        public AppManagementModel Model => _Model;

        /// <summary>
        /// Caches the view after the first successful lookup. A group without a view leaves _View
        /// null, so the check runs again on each call.
        /// </summary>
        private MgmtView GetERPViewFromApplication()
        {
            if (_View == null)
            {
                if (Group?.HasView == true)
                {
                    _View = Model.ElementCache.GetView(Group.Id);
                }
            }
            return _View;
        }

        public override bool HasInternalName
        {
            get
            {
                return GetERPViewFromApplication() != null;
            }
        }

        public override string InternalName
        {
            get
            {
                return GetERPViewFromApplication()?.Name;
            }
        }


        /// <summary>
        /// Chooses the icon in priority order. An explicit icon name comes first, for example
        /// "Report" on a read-only group gives "Report_imported". Next, a group with a view gets a
        /// query icon or a show/hide icon. Otherwise it gets the folder icon.
        /// </summary>
        private void LoadIcon()
        {
            if (!String.IsNullOrEmpty(Group.IconName))
            {
                string icon = Group.IconName;

                if (IsImported)
                    icon += "_imported";

                IconName = icon;
            }
            else if (Group.HasView)
            {

                // A null anywhere along this chain, or a "query-filter" token that is not a JSON
                // object, falls through to the show/hide icon.
                if (GetERPViewFromApplication()?.ViewConfig?.ExtendedConfiguration?.ToJObject()?.SelectToken("query-filter") is JObject)
                {
                    IconName = IsImported ? "SelectQueryWarning" : "SelectQuery";
                }
                else
                {
                    IconName = IsImported ? "ShowHide_Yellow" : "ShowHide";
                }
            }
            else
            {
                IconName = IsImported ? $"{KnownIconNames.Folder}_imported" : $"{KnownIconNames.Folder}";
            }
        }


       

        public override int ApplicationId { get { return this._Parent.ApplicationId; } }

        public override void SetViewGroup(MgmtViewGroup grp)
        {
            // Drop an incoming group whose timestamp is not newer than the current one.
            if (!IsNewerThanGroup(grp)) return;
            _Group = grp;
            // Announces Image and IconName for the new group; Reload then recomputes the name, the
            // icon and the loaded children from it.
            RaisePropertiesChanged(nameof(Image), nameof(IconName));
            Reload();
        }

        private LinkedCollectionsTreeItem<MgmtViewGroup, MgmtViewGroupItem> GetChildItems()
        {
            if (_ChildItems == null)
            {
                var erpViewGroups = Model.ElementCache.GetMgmtViewGroupsByParent(Group.Id);
                // The linked collection matches existing child items to groups by comparing the
                // item Id with the group Id as text. It creates items with this node as parent for
                // new groups and passes matched groups to SetViewGroup, so refreshed children keep
                // their item instances. Children are ordered by display name.
                _ChildItems = new LinkedCollectionsTreeItem<MgmtViewGroup, MgmtViewGroupItem>(erpViewGroups.OrderBy(a => a.DisplayName), (MgmtViewGroup a, MgmtViewGroupItem b) => b.Id == a.Id.ToString(), (MgmtViewGroup e) => new MgmtViewGroupItem(this, e, Model), (MgmtViewGroup a, MgmtViewGroupItem b) => b.SetViewGroup(a));
            }

            return _ChildItems;
        }

        public override void Reload()
        {
            IsImported = Group.IsReadOnly;
            Name = Group.DisplayName;
            if (_ChildItems != null)
                _ChildItems.ChangeCollection(Model.ElementCache.GetMgmtViewGroupsByParent(Group.Id).OrderBy(a => a.DisplayName));
            RaisePropertyChanged(nameof(HasChildren));
            LoadIcon();
            // Runs after this node's own collection is refreshed, so the reload recurses through
            // the loaded subtree only. ToArray snapshots the children so the loop does not run
            // over a collection that changes.
            if (_ChildItems != null)
                foreach (var child in _ChildItems.Collection.OfType<MgmtViewGroupItem>().ToArray())
                {
                    child.Reload();
                }
        }

        /// <summary>
        /// Adds a new group under this one through ERPItemHelper, passing saveChildViews through.
        /// It does nothing if the user cancels the save prompt. Afterwards it reloads so the new
        /// child exists before it is selected.
        /// </summary>
        private void CreateGroup(bool saveChildViews)
        {
            if (!Model.AskForSave(Model.SelectedTreeItem))
            {
                return;
            }
            if (ChildItems.Any())
            {
            }
            var clone = ERPItemHelper.CreateViewGroup(Group, ApplicationId, true, saveChildViews, Model.ElementCache, Model.HelperService);


            Reload();
            SetSelectedViewItem(clone);
        }

        /// <summary>
        /// Context menu action for a group with a view. It creates a new group from that view under
        /// the parent's group, making the result a sibling, so the parent is reloaded and the clone
        /// is searched for among the parent's children.
        /// </summary>
        private void ViewClick()
        {
            if (!Group.HasView)
            {
                return;
            }

            if (!Model.AskForSave(Model.SelectedTreeItem))
            {
                return;
            }

            var view = Model.ElementCache.GetView(Group.Id);

            var saveChildViews = false;

            var clone = ERPItemHelper.CreateViewGroup(_Parent.Group, ApplicationId, true, saveChildViews, Model.ElementCache, Model.HelperService, view);

            _Parent.Reload();

            SetSelectedViewGroupItem(clone);
        }

        /// <summary>
        /// Same flow as CreateGroup, but with false for both flags.
        /// </summary>
        private void CreateViewGroup()
        {
            if (!Model.AskForSave(Model.SelectedTreeItem))
            {
                return;
            }
            if (ChildItems.Any())
            {
            }
            var clone = ERPItemHelper.CreateViewGroup(Group, ApplicationId, false, false, Model.ElementCache, Model.HelperService);
            Reload();
            SetSelectedViewItem(clone);
        }

        /// <summary>
        /// Searches only this node's children. A null clone leaves the selection unchanged, while a
        /// clone not found among the children sets the selection to null.
        /// </summary>
        private void SetSelectedViewItem(MgmtViewGroup clone)
        {
            if (clone != null)
                Model.SelectedTreeItem = ChildItems.OfType<MgmtViewGroupItem>().FirstOrDefault((MgmtViewGroupItem a) => a.Group.Id == clone.Id);
        }

        private void SetSelectedViewGroupItem(MgmtViewGroup clone)
        {
            if (clone != null && _Parent != null)
                Model.SelectedTreeItem = _Parent.ChildItems.OfType<MgmtViewGroupItem>().FirstOrDefault(a => a.Group.Id == clone.Id);
        }

        /// <summary>
        /// True when either edit model reports unsaved changes. It is false before any editor has
        /// been built, because both models are null then.
        /// </summary>
        public override bool HasChanged
        {
            get
            {
                if (_EditViewModel?.HasChanges == true) return true;
                if (_EditViewGroupModel?.HasChanges == true) return true;
                return false;
            }
        }

        public override string Name
        {
            get
            {
                // A group with a view shows its table name in parentheses, for example "Orders
                // (ORD)"; a group without one shows the plain name.
                if (!Group.HasView) return base.Name;

                return string.Format("{0} ({1})", base.Name, Group.TableName);
            }
            set
            {
                base.Name = value;
            }
        }

        public override ObservableCollection<IDynTreeItem> ChildItems
        {
            get
            {
                return GetChildItems().Collection;
            }
        }

        public override bool HasChildren
        {
            get
            {
                // Before the children are loaded, the group's stored flag answers without a cache
                // query when it has a value. Once the children exist, or when the flag is null,
                // base.HasChildren decides.
                return _ChildItems == null && Group.HasChildViewGroups.HasValue ? Group.HasChildViewGroups.Value : base.HasChildren;
            }
        }

        public override void DoDelete()
        {
            try
            {
                // The parent reloads and the editor is released only when the model reports that
                // the deletion happened. Exceptions are logged and not rethrown.
                if (Model.DoDeleteView(Group))
                {
                    _Parent.Reload();
                    DisposeEditControl();
                }

            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        public override bool CanDelete()
        {
            return !IsImported;
        }

        private bool CanCreateView()
        {
            return !Group.HasView;
        }

        /// <summary>
        /// Saves the group editor first, then the view editor, each only when its command can run.
        /// Before EditControl has built an editor this does nothing.
        /// </summary>
        public override void DoSave()
        {
            if (_EditViewGroupModel?.SaveCommand?.CanExecute(null) == true)
            {
                _EditViewGroupModel?.SaveCommand?.Execute(null);
            }
            if (_EditViewModel?.SaveCommand?.CanExecute(null) == true)
            {
                _EditViewModel?.SaveCommand?.Execute(null);
            }
        }

        public override bool CanSave()
        {
            return _EditViewGroupModel?.SaveCommand?.CanExecute(null) == true || _EditViewModel?.SaveCommand?.CanExecute(null) == true;
        }

        public override void DoRevert()
        {
            if (_EditViewGroupModel?.RevertCommand?.CanExecute(null) == true)
            {
                _EditViewGroupModel?.RevertCommand?.Execute(null);
            }
            if (_EditViewModel?.RevertCommand?.CanExecute(null) == true)
            {
                _EditViewModel?.RevertCommand?.Execute(null);
            }
        }

        public override bool CanRevert()
        {
            return _EditViewGroupModel?.RevertCommand?.CanExecute(null) == true || _EditViewModel?.RevertCommand?.CanExecute(null) == true;
        }

        /// <summary>
        /// Builds an editor lazily and reuses it while its weak reference still holds a live
        /// control. The group's HasView flag decides which kind of editor is built.
        /// </summary>
        public override System.Windows.Controls.Control EditControl
        {
            get
            {
                if (!Group.HasView)
                {
                    // Switching to the group editor drops the view control reference, so a later
                    // switch back builds a new view editor.
                    _ViewControl = null;

                    EditViewGroupControl control = null;

                    if (_ViewGroupControl?.TryGetTarget(out control) != true)
                    {

                        _EditViewModel = null;

                        control = new EditViewGroupControl();

                        // Refetch the group from the cache so the editor works on the current
                        // state when it is newer. If the cache returns nothing, _Group is kept.
                        var cached = Model.ElementCache.GetMgmtViewGroups(new[] { _Group.Id }).FirstOrDefault();
                        if (cached != null && IsNewerThanGroup(cached))
                            _Group = cached;

                        _EditViewGroupModel = new MgmtEditViewGroupModel(Model, Group, this);
                        control.DataContext = _EditViewGroupModel;

                        _ViewGroupControl = new WeakReference<EditViewGroupControl>(control);
                    }

                    return control;
                }

                {
                    EditViewControl control = null;

                    _ViewGroupControl = null;

                    if (_ViewControl?.TryGetTarget(out control) != true)
                    {

                        _EditViewModel = null;

                        _EditViewGroupModel = null;

                        MgmtView view = null;
                        MgmtTableWrapperBase table = null;
                        MgmtDialog[] dialogs = null;
                        // The view, table and dialogs load off the UI thread. The locals are read
                        // only after WaitWindow has shown the task running.
                        var task = Task.Run(() =>
                        {
                            view = this.Model.ElementCache.GetView(this.Group.Id);
                            table = view.GetTable(this.Model.ElementCache);
                            dialogs = view.GetTable(this.Model.ElementCache).Dialogs.ToArray();
                        });

                        try
                        {
                            // Any exception from the task or from building the editor ends in the
                            // catch block. _ViewControl then stays unset, so the next read tries
                            // again, and the returned control may be null.
                            WaitWindow.Show(tr._("Lade Daten..."), task, this.Model.HelperService);

                            // Dispatcher.CurrentDispatcher belongs to the thread running this
                            // getter, not to the task's thread.
                            _EditViewModel = new MgmtEditViewModel(Dispatcher.CurrentDispatcher, this.Model.ElementCache, view, table, dialogs, this);
                            control = new EditViewControl();
                            // Weak event handlers let the control be collected while the model
                            // lives on. DisposeEditControl removes these same three handlers.
                            WeakEventManager<MgmtEditViewModel, ViewConfigurationEventArgs>.AddHandler(_EditViewModel, nameof(_EditViewModel.GetGridConfiguration), control.GetGridConfiguration);
                            WeakEventManager<MgmtEditViewModel, ViewConfigurationEventArgs>.AddHandler(_EditViewModel, nameof(_EditViewModel.RestoreViewConfiguration), control.RestoreViewConfiguration);
                            WeakEventManager<MgmtEditViewModel, EventArgs>.AddHandler(_EditViewModel, nameof(_EditViewModel.ResetColumnList), control.ResetColumnList);
                            control.DataContext = _EditViewModel;
                            // Called only after the data context and handlers are in place, so
                            // events it raises reach this control.
                            _EditViewModel.PushViewConfiguration();
                            _ViewControl = new WeakReference<EditViewControl>(control);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                            DevExpress.Mvvm.MessageBoxServicePlatformExtensions.Show(Model.HelperService, tr._("Fehler beim Aufbau der View Bearbeitung:\r\n{0}", ex.Message), tr._("Fehler"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        }
                    }


                    return control;
                }
            }
        }


        /// <summary>
        /// Works on the view control only if it is still alive: it unhooks the three handlers and
        /// clears the data contexts and the preview grid's items. The group control reference is
        /// dropped and the view edit model is disposed either way.
        /// </summary>
        public override void DisposeEditControl()
        {
            if (_ViewControl != null && _ViewControl.TryGetTarget(out var control))
            {
                if (_EditViewModel != null)
                {
                    WeakEventManager<MgmtEditViewModel, EventArgs>.RemoveHandler(_EditViewModel, nameof(_EditViewModel.ResetColumnList), control.ResetColumnList);
                    WeakEventManager<MgmtEditViewModel, ViewConfigurationEventArgs>.RemoveHandler(_EditViewModel, nameof(_EditViewModel.RestoreViewConfiguration), control.RestoreViewConfiguration);
                    WeakEventManager<MgmtEditViewModel, ViewConfigurationEventArgs>.RemoveHandler(_EditViewModel, nameof(_EditViewModel.GetGridConfiguration), control.GetGridConfiguration);
                }
                control.PreviewControl.grid.ItemsSource = null;
                control.DataContext = null;
                control.PreviewControl.DataContext = null;
                control.PreviewControl.grid.DataContext = null;
                _ViewControl = null;
            }
            _ViewGroupControl = null;
            ReleaseEditViewModel();
        }

        /// <summary>
        /// A rollback rereads the name, icon and loaded children from the current Group.
        /// </summary>
        public override void PerformRollback()
        {
            Reload();
        }

        private void ReleaseEditViewModel()
        {
            _EditViewModel?.Dispose();
            _EditViewModel = null;
        }

        /// <summary>
        /// A group with a view offers its parent's add item. Otherwise the menu offers three
        /// sub-items: the first two call CreateGroup without and with child views, and the third
        /// calls CreateViewGroup. The top entry runs the same action as the first sub-item.
        /// </summary>
        public override ToolbarItemModel AddItem
        {
            get
            {
                if (Group.HasView)
                {
                    return _Parent.AddItem;
                }
                return new ToolbarItemModel()
                {
                    Name = tr._("Ansichten hinzuf체gen"),
                    IconName = "NewDocument",
                    Command = new DelegateCommand(() => CreateGroup(false)),
                    SubItems = new[]
                    {
                                new ToolbarItemModel() { Name = tr._("Ansichten hinzuf체gen"), IconName = "SelectedPivotChart", Command = new DelegateCommand(() => CreateGroup(false)) },
                                new ToolbarItemModel()
                                {
                                    Name = tr._("Ansichten mit dem Sattamm hier hinzuf체gen"), IconName = "Tree_Chart_DC_Blue", Command = new DelegateCommand(() => CreateGroup(true))},
                                    new ToolbarItemModel()
                                {
                                    Name = tr._("Ansicht hinzuf체gen"), IconName = "ParentAndChild", Command = new DelegateCommand(() => CreateViewGroup())}
                    }
                };
            }
        }

        public override MgmtViewGroup Group
        {
            get
            {
                return _Group;
            }
        }

        /// <summary>
        /// Holds one entry, bound to the shared view command, for a group with a view, and is empty
        /// for any other group.
        /// </summary>
        public IEnumerable<IContextMenuItem> Items
        {
            get
            {
                List<IContextMenuItem> retval = new List<IContextMenuItem>();
                if (Group.HasView)
                {
                    retval.Add(new ContextMenuItem() { Name = tr._("Ansichtssicht"), Highlight = false, IsSeparator = false, Command = _ViewCommand, IconName = "DutyCalendar" });
                }
                return retval;
            }
        }


        /// <summary>
        /// Reads the field directly, so it reflects whichever group SetViewGroup or EditControl
        /// stored last.
        /// </summary>
        public override bool HasError
        {
            get
            {
                return _Group.HasError;
            }
        }
    }
}
