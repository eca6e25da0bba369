using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    /// <summary>
    /// The properties of a folder as the properties dialog edits them (a folder, a link to one, a PAC archive's root).
    /// </summary>
    internal interface IFolderPropertyObjectModel
    {
        string Id { get; }
        SystemConnection Connection { get; }
        FolderInfo FolderInfo { get; }
        FolderInfo ParentFolderInfo { get; }
        PropertiesObjectModelBase PropertiesObjectModel { get; }
        string FolderName { get; set; }
        string FolderType { get; }
        bool CreateVersionCreate { get; set; }
        bool CreateVersionCheckin { get; set; }
        bool AutomaticOCR { get; set; }
        bool CanSaveChanges { get; }
        void Reload();
        void SaveChanges(IProgressParentWindow pgWin);
    }
}
