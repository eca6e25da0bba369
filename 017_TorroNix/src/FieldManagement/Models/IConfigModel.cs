namespace TorroNix.FieldManagement.Models
{
    internal interface IConfigModel
    {

    }
}
