using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.PropertiesManagement.Models
{
    /// <summary>
    /// The tab that hosts a file group editor: its window, the folder the add dialog opened last, and going to a
    /// member of the group.
    /// </summary>
    internal interface IFileGroupEditParentModel
    {
        IParentWindow ParentWindow { get; }

        GotoPath LastRootPath { get; set; }

        void OnGotoPath(GotoPath gotoPath);
    }
}
