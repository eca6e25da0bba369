namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// A model class to support the display of DialogAction items in ExportDropDownButton
    /// </summary>
    class DialogAcitonExportHelper
    {
        /// <summary>
        /// Plain data holder for one DialogAction entry in the export drop-down; it carries no
        /// logic.
        /// </summary>
        public string Name { get; set; }
        public string IconName { get; set; }
        public bool ExportShowDialog { get; set; }
        public bool ExportAction { get; set; }
    }
}
