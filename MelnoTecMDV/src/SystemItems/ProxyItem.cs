/*
 * Wraps another tree node so it can appear under a different parent while nearly every query is
 * answered by the wrapped node. The constructor takes the parent from the caller, copies the
 * wrapped node's connection and type, and caches its action interface once. Name, image, counters,
 * failure flag and child queries all pass straight through, so edits through the proxy change the
 * original. The static Is and As helpers let callers test or cast a node without knowing whether
 * it is wrapped, and the action members depend on the cached interface.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;

using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// Forwards display, state and child queries to the wrapped node; its id is the wrapped id
    /// prefixed with "P".
    /// </summary>
    internal class ProxyItem : BaseItem
    {
        /// <summary>
        /// The wrapped node; the constructor reads item.Connection before storing it, so a null
        /// item fails there and this field is never null afterwards.
        /// </summary>
        private BaseItem _item;
        /// <summary>
        /// Set once in the constructor by an as-cast; null when the wrapped node does not implement
        /// IActionItem, which is what makes the action members below throw.
        /// </summary>
        private IActionItem _actionitem;

        #region child / virtual constructor

        /// <summary>
        /// The parent comes from the argument, not from the wrapped node, so the same node can be
        /// shown under several parents; for a node with id "42" the proxy id is "P42", and a proxy
        /// of that proxy gets "PP42".
        /// </summary>
        public ProxyItem(BaseItem item, BaseItem parent)
            : base(item.Connection, "P" + item.Id)
        {
            Parent = parent;
            // Type is assigned here once, unlike Name, which is read from the wrapped node on
            // every access.
            Type = item.Type;
            _item = item;
            _actionitem = _item as IActionItem;
        }

        /// <summary>
        /// Unwraps any chain of proxies before the type test, so a proxy of a proxy still matches
        /// the innermost node.
        /// </summary>
        public static bool Is<T>(object obj) where T : BaseItem
        {
            while (obj is ProxyItem)
                obj = ((ProxyItem)obj).Item;

            // A null argument skips the loop and yields false.
            return obj is T;
        }

        /// <summary>
        /// Unwraps the same way as Is; returns null when the innermost node is not a T or when obj
        /// is null.
        /// </summary>
        public static T As<T>(object obj) where T : BaseItem
        {
            while (obj is ProxyItem)
                obj = ((ProxyItem)obj).Item;

            return obj as T;
        }

        #endregion

        public BaseItem Item => _item;

        #region BaseItem overrides

        public override string Name => _item.Name;

        public override void SetName(IParentWindow pwin, string value)
        {
            _item.SetName(pwin, value);
        }

        /// <summary>
        /// The setter changes the wrapped node's image, so every place that shows the original sees
        /// the new image too.
        /// </summary>
        public override ImageSource Image
        {
            get => _item.Image;
            set => _item.Image = value;
        }

        public override string DisplayIconName => _item.DisplayIconName;

        public override DateTime? Date => _item.Date;
        public override string DateString => _item.DateString;

        /// <summary>
        /// Setting these counters or the failure flag writes through to the wrapped node, so both
        /// always agree.
        /// </summary>
        public override bool LoadFailed { get => _item.LoadFailed; set => _item.LoadFailed = value; }
        public override uint NumChildren { get => _item.NumChildren; set => _item.NumChildren = value; }
        public override uint NumContainers { get => _item.NumContainers; set => _item.NumContainers = value; }

        public override string StateString => _item.StateString;
        public override string UserString => _item.UserString;
        public override string VersionString => _item.VersionString;

        /// <summary>
        /// Refreshing the proxy refreshes the wrapped node itself; the proxy holds no display state
        /// of its own to update.
        /// </summary>
        public override void Update() => _item.Update();

        /// <summary>
        /// The action properties below work only if the wrapped node implements IActionItem;
        /// otherwise every access throws NotImplementedException.
        /// </summary>
        public virtual string ParentId => (_actionitem ?? throw new NotImplementedException()).ParentId;
        public virtual string FileId => (_actionitem ?? throw new NotImplementedException()).FileId;
        public virtual string FileName => (_actionitem ?? throw new NotImplementedException()).FileName;
        public virtual CKVersion Version => (_actionitem ?? throw new NotImplementedException()).Version;
        public virtual byte[] Hash => (_actionitem ?? throw new NotImplementedException()).Hash;
        /// <summary>
        /// For value-typed members the null-conditional read is null only when the cached interface
        /// is missing, so the throw fires in exactly the same case as the explicit form above.
        /// </summary>
        public virtual long Size => _actionitem?.Size ?? throw new NotImplementedException();
        public virtual bool IsVersion => _actionitem?.IsVersion ?? throw new NotImplementedException();
        public bool CanDatevExport => _actionitem?.CanDatevExport ?? throw new NotImplementedException();
        public virtual bool IsFavorite => _actionitem?.IsFavorite ?? throw new NotImplementedException();
        public virtual bool AlertUserOnChange => _actionitem?.AlertUserOnChange ?? throw new NotImplementedException();
        public bool CreateVersionCreate => _actionitem?.CreateVersionCreate ?? throw new NotImplementedException();
        public bool CreateVersionCheckin => _actionitem?.CreateVersionCheckin ?? throw new NotImplementedException();
        public bool AutomaticOCR => _actionitem?.AutomaticOCR ?? throw new NotImplementedException();

        /// <summary>
        /// Same rule for methods: the dependency check is forwarded with its flag, and throws when
        /// the wrapped node has no action interface.
        /// </summary>
        public virtual bool HasFileDeps(bool forEdit) => _actionitem?.HasFileDeps(forEdit) ?? throw new NotImplementedException();
        public virtual FileGroupList GetDeps(bool forEdit) => (_actionitem ?? throw new NotImplementedException()).GetDeps(forEdit);

        public virtual bool CanOpen => _actionitem?.CanOpen ?? throw new NotImplementedException();
        public virtual bool CanEdit => _actionitem?.CanEdit ?? throw new NotImplementedException();
        public virtual bool CanCreateVersion => _actionitem?.CanCreateVersion ?? throw new NotImplementedException();
        public virtual bool CanRename => _actionitem?.CanRename ?? throw new NotImplementedException();
        public virtual bool CanArchive => _actionitem?.CanArchive ?? throw new NotImplementedException();
        public virtual bool CanRevertTo => _actionitem?.CanRevertTo ?? throw new NotImplementedException();
        public virtual bool CanDelete => _actionitem?.CanDelete ?? throw new NotImplementedException();
        public virtual bool CanDestroy => _actionitem?.CanDestroy ?? throw new NotImplementedException();
        public virtual bool CanCheckout => _actionitem?.CanCheckout ?? throw new NotImplementedException();
        public virtual bool CanStopCheckout => _actionitem?.CanStopCheckout ?? throw new NotImplementedException();
        public virtual bool CanUpdateCheckout => _actionitem?.CanUpdateCheckout ?? throw new NotImplementedException();
        public virtual bool CanBeFavorite => _actionitem?.CanBeFavorite ?? throw new NotImplementedException();
        public virtual bool CanAlertUserOnChange => _actionitem?.CanAlertUserOnChange ?? throw new NotImplementedException();
        public bool CanAddFiles => _actionitem?.CanAddFiles ?? throw new NotImplementedException();
        public bool CanReadInfo => _actionitem?.CanReadInfo ?? throw new NotImplementedException();
        public bool CanLinkTo => _actionitem?.CanLinkTo ?? throw new NotImplementedException();

        public virtual GotoPath GotoPath => (_actionitem ?? throw new NotImplementedException()).GotoPath;

        /// <summary>
        /// The returned collection is the wrapped node's own, so its children keep the wrapped node
        /// as parent, not this proxy.
        /// </summary>
        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            return _item.GetChildItems(mode);
        }

        public override bool HasChildren(ViewMode mode)
        {
            return _item.HasChildren(mode);
        }

        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            // Visibility is decided by the wrapped node's rule, with the child passed unchanged.
            return _item.VisibleChild(mode, item);
        }

        #endregion

        /// <summary>
        /// Combines the wrapped node's sort value with its sort flags as bits, so the proxy sorts
        /// beside the original.
        /// </summary>
        protected override uint SortLevel => _item.SortValue | (uint)_item.SortFlags;

        public virtual long? SizeValue
        {
            get
            {
                // Read by member name from the wrapped node; yields null if the fetched value is
                // not a long.
                return (Singleton<MemberFetch, MemberFetch>.Instance.GetValue(_item, nameof(SizeValue)) as long?);
            }
        }
    }

}
