using TorroNix.SystemItems;
using MelnoTec.SME.GUI.Progress;
using Common = MelnoTec.Common;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    /// <summary>
    /// A folder of the client's own (checkouts, favourites, recent edits): it has no server object, so only its
    /// name and type are shown; reload and save do nothing, and it has no rights.
    /// </summary>
    class VirtualItemPropertiesObjectModel : PropertiesObjectModelBase
    {
        private readonly string mName;

        public VirtualItemPropertiesObjectModel(VirtualFolderItem item)
            : base(item)
        {
            mName = item?.DisplayName;
        }

        public override void Reload()
        {
        }

        public override void SaveChanges(IProgressParentWindow pgWin)
        {
        }

        public override string Name => mName;

        public override string Type => Common.tr._("Ordner");
    }
}
