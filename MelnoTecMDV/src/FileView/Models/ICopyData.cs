namespace TorroNix.FileView.Models
{
    /// <summary>
    /// A view that copies the data of its selection (to the clipboard).
    /// </summary>
    internal interface ICopyData
    {
        void CopyData(object selectedContext);
    }
}
