namespace TorroNix.FieldManagement.Models
{
    internal interface IFSModel
    {

    }
}
