/*
 * A fixed leaf node with the translated "Plugins" label and the constant id passed to the base
 * class. It has no children in any view mode and ignores renaming.
 */
using System;
using System.Threading.Tasks;

using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{

    internal class PluginLoaderItem : BaseItem
    {
        #region Constructor

        public PluginLoaderItem(SystemConnection conn)
            : base(conn, "00001")
        {
            IconName = "PlugInLoader";
        }

        #endregion

        #region Properties

        public override String Name => tr._("Plugins");
        public override void SetName(IParentWindow pwin, string value)
        {
        }

        protected override uint SortLevel => 0;

        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            // Returns a null task instead of an empty collection; HasChildren reports false for
            // every mode.
            return null;
        }

        public override bool HasChildren(ViewMode mode)
        {
            return false;
        }

        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            return false;
        }

        #endregion
    }

}
