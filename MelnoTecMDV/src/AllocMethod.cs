namespace TorroNix
{
    /// <summary>
    /// Memory from one allocator family must be freed by the same family.
    /// </summary>
    public enum AllocMethod
    {
        CoTaskMem,
        HGlobal
    }
}
