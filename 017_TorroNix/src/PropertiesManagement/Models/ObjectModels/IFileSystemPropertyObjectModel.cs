namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    internal interface IFileSystemPropertyObjectModel
    {

    }
}
