/*
 * Shows one checkout group as a node under the connection's checkouts folder, taking most of its
 * action state from the group's main checkout item. When the group has no main file, the name
 * comes from the file name of the group's local path, and each forwarded property falls back to
 * null, false, zero or CKVersion.Zero. Children exist only outside the tree view and are built on
 * first request. They are the group's own checkout item, then members without a version that are
 * currently checked out, then server versions for members pinned to a version.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
    class CheckoutGroupItem : BaseItem, IActionItem
    {
        public CheckoutGroupItem(CheckoutGroup group)
            : base(group.Parent.Connection, group.Id)
        {
            _group = group;
            // One more than the member count, for the group's own checkout item that GetChildItems
            // adds first; e.g. 3 members give 4. Members that cannot be found later are skipped,
            // so the real list can be shorter.
            NumChildren = (uint)group.Items.Count() + 1;
            Timestamp = DateTime.Now;
            Type = tr._("Checkout");
            IconName = "icon_edit";
        }

        public override BaseItem Parent {
            get => Connection.CheckoutsRootItem;
            // The assigned parent is ignored; the parent is always looked up from the connection.
            set { }
        }

        public override string Name {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return Path.GetFileName(_group.LocalPath);
                return main.Item.Name;
            }
        }

        public override void SetName(IParentWindow pwin, string value)
        {
            // not applicable
        }

        private ObservableCollection<BaseItem> _childs;
        private CheckoutGroup _group;

        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            // The tree view never lists children, which matches HasChildren and VisibleChild
            // returning false there.
            if (mode == ViewMode.TreeView)
                return Task.FromResult<IBaseItemCollection>(EmptyList);

            // The list is built once and then reused, so later changes to the group's members do
            // not show until a new instance is made.
            if (_childs == null)
            {
                _childs = new ObservableCollection<BaseItem>();
                // Unlike the member lookups below, this lookup by the group's own id is not
                // guarded by ContainsKey.
                Checkout checkedout = _group.Parent.Checkouts[_group.Id];
                _childs.Add(checkedout.Item);

                // A zero version marks a member that is itself a checkout; it is listed only while
                // the connection still has it among its checkouts.
                foreach (CheckoutGroup.Item groupItem in _group.Items.Where(a => a.Version.IsZero))
                {
                    if (_group.Parent.Checkouts.ContainsKey(groupItem.Id))
                        _childs.Add(_group.Parent.Checkouts[groupItem.Id].Item);
                }

                // Each pinned member becomes "id:version", with the version written with three
                // fields, for a single batch request.
                string[] ids = _group.Items.Where(a => !a.Version.IsZero).Select(a => a.Id + ":" + a.Version.ToString(3)).ToArray();
                MelnoTec.DMS.Connection.Types.VersionInfo[] vi = null;

                if (ids.Length > 0)
                {
                    try
                    {
                        // If the request throws, vi stays null and no version children are added,
                        // but the checkout items above still appear.
                        vi = Connection.GetVersions(ids).ToArray();
                    }
                    catch { }
                }
                else
                {
                    // With no pinned members the server is not called, and an empty array lets the
                    // loop below run without entries.
                    vi = new MelnoTec.DMS.Connection.Types.VersionInfo[0];
                }

                if (vi != null)
                    foreach (var i in vi.Select(a => new CheckoutGroupVersionItem(Connection.GetItem(a.Id), a, _group, _group.Items.First(b => b.Id == a.Id))))
                        _childs.Add(i);
            }

            return Task.FromResult<IBaseItemCollection>(new Collections.WrappedBaseItemCollection(_childs));
        }
        public override bool HasChildren(ViewMode mode)
        {
            if (mode == ViewMode.TreeView)
                return false;
            return true;
        }
        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            if (mode == ViewMode.TreeView)
                return false;

            // Version entries are shown only under the group that created them.
            if (item is CheckoutGroupVersionItem)
                return item.Parent == this;

            // Other items are shown when their id matches any member of the group.
            return _group.Items.Any(a => a.Id == item.Id);
        }

        protected override uint SortLevel => 100;

        /// <summary>
        /// This property and the ones below forward to the main checkout item through IActionItem,
        /// or give the fallback when there is no main file.
        /// </summary>
        public string ParentId {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return null;
                return ((IActionItem)main.Item).ParentId;
            }
        }
        public string FileId => _group.Id;
        public string FileName {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return Path.GetFileName(_group.LocalPath);
                return main.Item.Name;
            }
        }
        /// <summary>
        /// Fixed flags: the group node itself is never a version, favourite or export target and
        /// never triggers OCR or version creation.
        /// </summary>
        public bool CanDatevExport => false;

        public CKVersion Version {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return CKVersion.Zero;
                return ((IActionItem)main.Item).Version;
            }
        }
        public byte[] Hash {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return null;
                return ((IActionItem)main.Item).Hash;
            }
        }
        public long Size {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return 0;
                return ((IActionItem)main.Item).Size;
            }
        }
        public bool IsVersion => false;
        public bool IsFavorite => false;
        public bool AlertUserOnChange => false;
        public bool CreateVersionCreate => false;
        public bool CreateVersionCheckin => false;
        public bool AutomaticOCR => false;

        public bool HasFileDeps(bool forEdit)
        {
            Checkout main = _group.MainFile;
            if (main == null)
                return false;
            return ((IActionItem)main.Item).HasFileDeps(false);
        }
        public FileGroupList GetDeps(bool forEdit)
        {
            Checkout main = _group.MainFile;
            if (main == null)
                return null;
            return ((IActionItem)main.Item).GetDeps(forEdit);
        }

        // permission and valid state actions
        public bool CanOpen => false;
        public bool CanEdit {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return false;
                return ((IActionItem)main.Item).CanEdit;
            }
        }
        public bool CanCreateVersion {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return false;
                return ((IActionItem)main.Item).CanCreateVersion;
            }
        }
        public bool CanArchive => false;
        public bool CanRename => false;
        public bool CanRevertTo => false;
        public bool CanDelete => false;
        public bool CanDestroy => false;
        public bool CanCheckout => false;
        public bool CanStopCheckout {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return false;
                return ((IActionItem)main.Item).CanStopCheckout;
            }
        }
        public bool CanUpdateCheckout => false;
        public bool CanBeFavorite => false;
        public bool CanAlertUserOnChange => false;
        public bool CanAddFiles => false;
        public bool CanReadInfo {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return false;
                return ((IActionItem)main.Item).CanReadInfo;
            }
        }
        public bool CanLinkTo => false;
        public GotoPath GotoPath {
            get {
                Checkout main = _group.MainFile;
                if (main == null)
                    return null;
                return ((IActionItem)main.Item).GotoPath;
            }
        }
    }
}
