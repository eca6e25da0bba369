namespace TorroNix.HomeView.Models
{
    internal class ButtonModel
    {

    }
}
