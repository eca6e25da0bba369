using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
    internal interface IFileSystemView
    {
        IParentWindow Window { get; }
    }
}
