using System.Collections.Generic;
using System.Windows.Media;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    /// <summary>
    /// The properties of a file as the properties dialog edits them (a file or a link to one).
    /// </summary>
    internal interface IFileSystemPropertyObjectModel
    {
        string Id { get; }
        SystemConnection Connection { get; }
        FileDataInfo FileInfo { get; }
        FilePropertiesObjectModel File { get; }
        VersionPropertiesObjectModel Version { get; }
        IFolderPropertyObjectModel ParentFolder { get; }
        string FileName { get; set; }
        ImageSource FileIcon { get; }
        string FileType { get; }
        bool CanSaveInfo { get; }
        bool CanSaveChanges { get; }
        List<FilePropertiesObjectModel> AttachedFiles { get; }
        void UpdateAttachedFileData(bool syncToGroupData);
    }
}
