namespace TorroNix.FieldManagement.Models
{
    internal interface IFieldMgmtService
    {

    }
}
