namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    internal class VersionPropertiesObjectModel
    {

    }
}
