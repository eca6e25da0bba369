/*
 * Base type for the ERP plugin's tree nodes. It keeps identity and bindable state (name, icon,
 * expansion, import and loading flags) in BindableBase's property store. It provides empty
 * defaults for children, editor, add menu, save, revert, delete and rollback, which subclasses
 * override. Two nodes are equal when they have the same runtime type and the same item id. A
 * shared command copies a node's internal name to the clipboard.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
    internal abstract class TreeItemBase : BindableBase, IExpandableTreeItem, INotifyPropertyChanged, IDynTreeItem
    {
        // constructors

        public TreeItemBase(TreeItemBase parent, string id, string name, string itemId)
        {
            this.Id = id;
            this.Name = name;
            this.ItemId = itemId;
            this.IsImported = false;
            this.Parent = parent;
            // The CanExecute check is false by default, because HasInternalName is false; a
            // subclass turns it on by overriding HasInternalName and InternalName.
            this.CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);
        }

        public DelegateCommand CopyInternalNameCommand { get; }

        private bool CanCopyInternalName()
        {
            return HasInternalName && !string.IsNullOrEmpty(this.InternalName);
        }

        private void DoCopyInternalName()
        {
            try
            {
                // A clipboard failure is logged and swallowed, so the command never throws into
                // the UI.
                System.Windows.Clipboard.SetText(this.InternalName);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        #region virtual properties and methods

        public virtual string InternalName
        {
            get { return null; }
        }

        public virtual bool HasInternalName
        {
            get { return false; }
        }

        #endregion

        #region IDynTreeItem Impl

        // fields

        private string ItemId { get; set; }

        /// <summary>
        /// Assigned only in the constructor; the private setter keeps the tree shape fixed for the
        /// node's lifetime.
        /// </summary>
        public IDynTreeItem Parent { get => GetValue<IDynTreeItem>("Parent"); private set => SetValue(value, "Parent"); }

        public bool IsImported { get => GetValue<bool>("IsImported"); set => SetValue<bool>(value, "IsImported"); }

        public virtual bool HasError => false;

        /// <summary>
        /// Fixed at construction; equality uses the separate item id, not this value.
        /// </summary>
        public string Id { get; private set; }

        public virtual string Name { get => GetValue<string>("Name"); set => SetValue(value, "Name"); }

        public virtual int SortIndex { get { return 100; } }

        public virtual ObservableCollection<IDynTreeItem> ChildItems => null;

        /// <summary>
        /// Reading this evaluates ChildItems, and in subclasses that may build the child list.
        /// </summary>
        public virtual bool HasChildren => ChildItems?.Any() == true;

        public virtual void DisposeEditControl()
        {
        }

        public string IconName
        {
            get
            {
                // An error state overrides the stored icon without overwriting it, so the stored
                // icon shows again once HasError is false.
                if (HasError)
                    return MelnoTec.SME.Icon.ExclamationMark;
                return GetValue<string>(nameof(IconName));
            }

            set { SetValue(value, nameof(IconName)); }
        }

        public bool IsExpanded
        {
            get { return GetValue<bool>(nameof(IsExpanded)); }
            // SetValue returns true only when the value actually changes, so setting the same
            // value does not call IsExpandedChanged.
            set { if (SetValue<bool>(value, nameof(IsExpanded))) IsExpandedChanged(); }
        }

        protected virtual void IsExpandedChanged()
        {
        }

        #endregion

        #region Dynamic ToolBar Items

        public virtual Control EditControl => null;

        public virtual ToolbarItemModel AddItem
        {
            get { return null; }
        }

        #endregion

        #region Dynamic save/revert commands

        public virtual void DoSave()
        {
        }

        public virtual bool CanSave()
        {
            return false;
        }

        public virtual void DoRevert()
        {
        }

        public virtual bool CanRevert()
        {
            return false;
        }

        public virtual void DoDelete()
        {
        }

        public virtual bool CanDelete()
        {
            return false;
        }

        #endregion

        public virtual void PerformRollback()
        {
        }

        public bool IsLoading { get => GetValue<bool>(nameof(IsLoading)); set => SetValue(value, nameof(IsLoading)); }

        /// <summary>
        /// A bindable holder for a caption, an image and a command, for binding one action.
        /// </summary>
        public class ItemCommand : BindableBase
        {
            // constructors

            public ItemCommand()
            {
            }

            public string Caption { get => GetValue<string>("Caption"); set => SetValue<string>(value, "Caption"); }

            public ImageSource Image { get => GetValue<ImageSource>("Image"); set => SetValue<ImageSource>(value, "Image"); }

            public DelegateCommand Command { get => GetValue<DelegateCommand>("Command"); set => SetValue<DelegateCommand>(value, "Command"); }
        }

        public override bool Equals(object obj)
        {
            // Null and non-TreeItemBase objects are never equal.
            if (!(obj is TreeItemBase))
                return false;

            var item = obj as TreeItemBase;
            // Requires an exact type match, so a derived node never equals a base-type node with
            // the same item id.
            return item.GetType() == this.GetType() && item.ItemId == this.ItemId;
        }

        public override int GetHashCode()
        {
            // Uses the same two inputs as Equals, so equal nodes always produce the same hash.
            return this.GetType().GetHashCode() + this.ItemId.GetHashCode();
        }

        public virtual bool HasChanged => false;
    }
}
