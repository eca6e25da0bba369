namespace TorroNix
{
    internal enum AllocMethod
    {
        CoTaskMem,
        HGlobal
    }
}
