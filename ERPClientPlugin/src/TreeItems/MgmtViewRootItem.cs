/*
 * Shows the root of one application's view-group tree. Its children are built on first request
 * from the element cache: the groups whose parent is this item's group, sorted by display name,
 * each wrapped as a MgmtViewGroupItem. Reload does nothing until that first build has happened;
 * after it, Reload re-syncs the list and reloads each child. The editor and its edit model are
 * created together on first use of EditControl, and save, revert and change state are all read
 * from that model. The create commands offer to save pending edits, create a group under this one,
 * reload and then select the new child.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
    internal class MgmtViewRootItem : MgmtViewItemBase, IApplicationItem
    {
        // fields

        private MgmtApplication application;
        private MgmtViewGroup group;
        private AppManagementModel model;
        /// <summary>
        /// Stays null until ChildItems is first read; Reload and HasChildren both use null to mean
        /// the children have not been loaded yet.
        /// </summary>
        private LinkedCollectionsTreeItem<MgmtViewGroup, MgmtViewGroupItem> childrenLookup;
        private MgmtApplicationItem parentItem;
        /// <summary>
        /// Held weakly, so the control can be collected; EditControl builds a new one once the
        /// target is gone.
        /// </summary>
        private WeakReference<EditViewGroupControl> editControl;
        /// <summary>
        /// Set only in EditControl, so until an editor has been opened HasChanged, CanSave and
        /// CanRevert all report false.
        /// </summary>
        private MgmtEditViewGroupModel editModel;

        // constructors

        public MgmtViewRootItem(MgmtApplication app, MgmtViewGroup group, AppManagementModel model, MgmtApplicationItem parentItem)
        : base(parentItem, group.Id.ToString(), tr._("Application tree"), group.Id.ToString())
        {
            this.application = app;
            this.parentItem = parentItem;
            this.group = group;
            this.model = model;
            this.IconName = Icons.View;
        }
        public override int ApplicationId { get { return this.application.Id; } }

        public void SetApplication(MgmtApplication app)
        {
            this.application = app;
            // Reload afterwards does nothing if the children were never loaded.
            RaisePropertyChanged(("ChildItems"));
            Reload();
        }

        public override void SetViewGroup(MgmtViewGroup grp)
        {
            // Ignores a group that is not newer than the current one.
            if (!IsNewerThanGroup(grp))
            {
                return;
            }

            // Reached only when IsNewerThanGroup accepts grp, so an older or equal group never
            // replaces the current one.
            this.group = grp;
            RaisePropertiesChanged(("Group"), ("IconName"));
            Reload();
        }

        public override MgmtViewGroup Group => this.group;

        private LinkedCollectionsTreeItem<MgmtViewGroup, MgmtViewGroupItem> GetChildrenList()
        {
            if (this.childrenLookup == null)
            {
                // The lambdas define how a cached group matches an existing child (the child's Id
                // equals the group Id as text), how a new child is built, and how an existing
                // child is updated with its group.
                this.childrenLookup = new LinkedCollectionsTreeItem<MgmtViewGroup, MgmtViewGroupItem>(this.model.ElementCache.GetMgmtViewGroupsByParent(this.group.Id).OrderBy(a => a.DisplayName), (a, b) => b.Id == a.Id.ToString(), GenerateItemFromValue, (a, b) => b.SetViewGroup(a));
                RaisePropertyChanged(nameof(ChildItems));
            }

            return this.childrenLookup;
        }

        public override void Reload()
        {
            if (this.childrenLookup == null)
            {
                return;
            }

            // Re-queries the cache with the same filter and order as GetChildrenList, so the list
            // matches the current cache.
            this.childrenLookup.ChangeCollection(this.model.ElementCache.GetMgmtViewGroupsByParent(this.group.Id).OrderBy(a => a.DisplayName));
            RaisePropertyChanged(nameof(ChildItems));

            // ToArray takes a snapshot first, so a child's Reload cannot change the collection
            // while this loop enumerates it.
            foreach (var item in this.childrenLookup.Collection.OfType<MgmtViewGroupItem>().ToArray())
            {
                item.Reload();
            }
        }

        public override int SortIndex
        {
            get
            {
                // Replaces the base default of 100.
                return 20;
            }
        }

        public override bool HasChanged
        {
            get
            {
                // With no edit model yet, there is nothing unsaved, so the result is false.
                return GetModel()?.HasChanges ?? false;
            }
        }

        private void DoCreateEditViewGroup(bool isBlackBox)
        {
            // Continues only if AskForSave returns true for the currently selected item.
            if (this.model.AskForSave(this.model.SelectedTreeItem, false))
            {
                // Differs from DoCreateLogicGroup only in passing true and isBlackBox where that
                // method passes false and false.
                var newGroup = ERPItemHelper.CreateViewGroup(this.group, ApplicationId, true, isBlackBox, this.model.ElementCache, this.model.HelperService);
                // Must run before SelectViewGroup, otherwise the new group is not yet among
                // ChildItems and nothing matches.
                Reload();
                SelectViewGroup(newGroup);
            }
        }

        private void DoCreateLogicGroup()
        {
            if (this.model.AskForSave(this.model.SelectedTreeItem, false))
            {
                var newGroup = ERPItemHelper.CreateViewGroup(this.group, ApplicationId, false, false, this.model.ElementCache, this.model.HelperService);
                Reload();
                SelectViewGroup(newGroup);
            }
        }

        private void SelectViewGroup(MgmtViewGroup newGroup)
        {
            if (newGroup != null)
            {
                // If no child has the new group's Id, the selection is set to null.
                this.model.SelectedTreeItem = ChildItems.OfType<MgmtViewGroupItem>().FirstOrDefault(a => a.Group.Id == newGroup.Id);
            }
        }

        public override ObservableCollection<IDynTreeItem> ChildItems => GetChildrenList().Collection;

        /// <summary>
        /// Before loading, the group's HasChildViewGroups hint is used so the expander can show
        /// without querying the cache; if the hint is null, base.HasChildren reads ChildItems and
        /// loads the children.
        /// </summary>
        public override bool HasChildren => this.childrenLookup == null
            ? this.Group.HasChildViewGroups.HasValue ? this.Group.HasChildViewGroups.Value : base.HasChildren
            : base.HasChildren;

        /// <summary>
        /// A new menu is built on each read; the main button and the first sub-item both create a
        /// non-black-box group.
        /// </summary>
        public override ToolbarItemModel AddItem =>
            new()
            {
                Name = tr._("Create new"),
                IconName = Icons.Add,
                Command = new DelegateCommand(() => DoCreateEditViewGroup(false)),

                SubItems =
                [
                    new ToolbarItemModel() { Name = tr._("Create new"), IconName = Icons.View, Command = new DelegateCommand(DoCreateView) },
                    new ToolbarItemModel() { Name = tr._("Black box"), IconName = Icons.BlackBox, Command = new DelegateCommand(() => DoCreateEditViewGroup(true)), },
                    new ToolbarItemModel() { Name = tr._("Group"), IconName = Icons.Group, Command = new DelegateCommand(DoCreateLogicGroup), },
                ],
            };

        #region dynamic items

        public override void DoSave()
        {
            // Execute runs only when CanExecute is true; a missing model or command does nothing.
            if (GetModel()?.SaveCommand?.CanExecute(null) == true)
            {
                GetModel()?.SaveCommand?.Execute(null);
            }
        }

        public override bool CanSave()
        {
            return GetModel()?.SaveCommand?.CanExecute(null) ?? false;
        }

        public override void DoRevert()
        {
            if (GetModel()?.RevertCommand?.CanExecute(null) == true)
            {
                GetModel()?.RevertCommand?.Execute(null);
            }
        }

        public override bool CanRevert()
        {
            return GetModel()?.RevertCommand?.CanExecute(null) ?? false;
        }

        public override Control EditControl
        {
            get
            {
                // Covers both cases: no reference stored yet, or the earlier control has been
                // collected.
                if (this.editControl?.TryGetTarget(out var ctrl) != true)
                {
                    ctrl = new EditViewGroupControl();

                    // Re-reads the root group from the element cache by the application's root id,
                    // so the editor works on the cached state when it is newer than the group this
                    // item was given; if none is found, the current group is kept.
                    var cached = this.model.ElementCache.GetMgmtViewGroups(new[] { this.application.RootViewGroupId }).FirstOrDefault();
                    if (cached != null && IsNewerThanGroup(cached))
                    {
                        this.group = cached;
                    }

                    // Each rebuild replaces the edit model, so HasChanged and the save and revert
                    // state then come from the new model.
                    SetModel(new MgmtEditViewGroupModel(this.model, Group, this));
                    ctrl.DataContext = GetModel();

                    this.editControl = new WeakReference<EditViewGroupControl>(ctrl);
                }

                return ctrl;
            }
        }

        public override void DisposeEditControl()
        {
            // Only the weak reference is dropped; the edit model stays, so save and revert state
            // remain until a new editor is created.
            this.editControl = null;
        }

        #endregion

        public override void PerformRollback()
        {
            // Rollback just re-syncs the children from the element cache.
            Reload();
        }

        private MgmtEditViewGroupModel GetModel()
        {
            return this.editModel;
        }

        private void SetModel(MgmtEditViewGroupModel value)
        {
            this.editModel = value;
        }

        #region private helpers

        private MgmtViewGroupItem GenerateItemFromValue(MgmtViewGroup viewGroup)
        {
            return new MgmtViewGroupItem(this, viewGroup, this.model);
        }

        #endregion

        /// <summary>
        /// Has the same effect as the main Create new button.
        /// </summary>
        private void DoCreateView()
        {
            DoCreateEditViewGroup(false);
        }
    }
}
