namespace TorroNix.FieldManagement.Models
{
    internal class SelectionEntry
    {

    }
}
