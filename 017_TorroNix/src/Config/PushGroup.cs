namespace TorroNix.Config
{
    internal class PushGroup
    {

    }
}
