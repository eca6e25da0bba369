namespace TorroNix.FieldManagement.Models
{
    internal class SelectionConfiguration
    {

    }
}
