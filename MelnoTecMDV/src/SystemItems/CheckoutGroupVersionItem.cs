/*
 * Wraps a server version of one checkout-group member in a proxy around a VersionItem whose parent
 * is the member's server item. The name and shown version come from the group entry. The icon is
 * set at once when the extension's system icon is cached. Otherwise a default icon is shown and
 * the real one is loaded later through the dispatcher.
 */
using System.IO;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{
    class CheckoutGroupVersionItem : ProxyItem, IActionItem
    {

        public CheckoutGroupVersionItem(BaseItem parent, MelnoTec.DMS.Connection.Types.VersionInfo vi, CheckoutGroup group, CheckoutGroup.Item item)
            : base(new VersionItem(parent.Connection, vi, parent), parent)
        {
            _item = item;
            _group = group;
            Type = FileTypeNames.GetExtensionTypeName(Name);
            var sync = new System.Action(() =>
            {
                Image = MainActions.IconWrapper.getSystemIconForExtension(global::System.IO.Path.GetExtension(Name));
            });
            // A cached icon is applied right away; otherwise Image holds DefaultIcon until the
            // queued BeginInvoke call replaces it.
            if (MainActions.IconWrapper.HasCachedSystemIconForExtension(global::System.IO.Path.GetExtension(Name)))
                sync.Invoke();
            else
            {
                Image = MainActions.IconWrapper.DefaultIcon;
                MainActions.Dispatcher.BeginInvoke(sync);
            }
        }

        public override string Name => _item.FileName;

        public override void SetName(IParentWindow pwin, string value)
        {
            // not applicable
        }

        private CheckoutGroup.Item _item;
        private CheckoutGroup _group;

        public string LocalFile {
            get {
                // Path of the member file inside the group's local folder; null when no file
                // exists there.
                string fn = UtilityFunctions.PathFileCombine(_group.LocalPath, _item.FileName);
                if (File.Exists(fn))
                    return fn;
                return null;
            }
        }

        /// <summary>
        /// The version is taken from the group entry, not from the server's VersionInfo, and is
        /// formatted from field 1 with the connection's configured count of displayed fields.
        /// </summary>
        public override string VersionString => _item.Version.ToString(1, Connection.Configuration.DisplayedVersionFields);
        protected override uint SortLevel => 1000;
    }
}
