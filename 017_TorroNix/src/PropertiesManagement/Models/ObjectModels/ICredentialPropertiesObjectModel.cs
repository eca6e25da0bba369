namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    internal interface ICredentialPropertiesObjectModel
    {

    }
}
