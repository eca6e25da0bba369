namespace MelnoTec.DMS.PAC
{
    /// <summary>
    /// Marks a class as a PAC archive (implemented by <see cref="PACFile"/>).
    /// </summary>
    public interface IPacArchive
    {
    }
}
