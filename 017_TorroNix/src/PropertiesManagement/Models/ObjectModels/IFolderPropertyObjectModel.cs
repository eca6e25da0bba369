using MelnoTec.DMS.Connection.Types;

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
        string FolderName { get; }
        string FolderType { get; }
        bool CreateVersionCreate { get; }
        bool CreateVersionCheckin { get; }
        bool AutomaticOCR { get; }
        bool CanSaveChanges { get; }
        void Reload();
    }
}
