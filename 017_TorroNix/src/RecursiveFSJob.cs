namespace TorroNix
{
    internal class RecursiveFSJob
    {

    }
}
