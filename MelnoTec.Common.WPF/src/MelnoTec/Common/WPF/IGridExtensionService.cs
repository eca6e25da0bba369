namespace MelnoTec.Common.WPF
{
    /// <summary>
    /// Service to deal with grid events via view model.
    /// </summary>
    public interface IGridExtensionService
    {
        /// <summary>
        /// Initiates editing the selected row.
        /// </summary>
        void EditSelectedRow();

        /// <summary>
        /// Refreshes the grid control.
        /// </summary>
        void Refresh();
    }
}
