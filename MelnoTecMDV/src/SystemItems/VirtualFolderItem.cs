/*
 * Abstract item type that only forwards connection and id to BaseItem.
 */
namespace TorroNix.SystemItems
{
    abstract class VirtualFolderItem : BaseItem
    {
        
        public VirtualFolderItem(SystemConnection conn, string id) : base(conn, id)
        {
            
        }
    }
}
