namespace TorroNix.FieldManagement.Models
{
    internal interface IEditObject
    {

    }
}
