namespace TorroNix.PropertiesManagement.Models
{
    internal interface IFileGroupEditParentModel
    {

    }
}
