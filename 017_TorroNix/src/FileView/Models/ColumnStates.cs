namespace TorroNix.FileView.Models
{
    internal class ColumnStates
    {

    }
}
