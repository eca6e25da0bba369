/*
 * Properties model for a link that cannot be resolved: it shows the item name captured at
 * construction and a fixed type label, and its Reload and SaveChanges do nothing.
 */
using System;
using TorroNix.SystemItems;
using MelnoTec.SME.GUI.Progress;
using Common = MelnoTec.Common;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    class InvalidLinkPropertiesObjectModel : PropertiesObjectModelBase
    {
        private string mName;

        public InvalidLinkPropertiesObjectModel(BaseItem item) 
            : base(item)
        {
            // The name is copied once here; a null item gives a null name.
            mName = item?.Name;
        }

        public override void Reload()
        {
        }

        public override void SaveChanges(IProgressParentWindow pgWin)
        {
        }

        #region PropertiesObjectModelBase Override
        public override string Name { get => mName; }

        public override string Type
        {
            get { return Common.tr._("Ungültiger Link"); }
        }
        #endregion
    }
}
