namespace TorroNix
{
    internal class Checkout
    {

    }
}
