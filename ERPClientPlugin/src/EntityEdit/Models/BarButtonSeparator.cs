namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Helper class for the suppression of DevExpress BarButtons (resulting in a separator)
    /// </summary>
    internal class BarButtonSeparator : ButtonModel
    {
        public BarButtonSeparator()
        {
            // A separator model makes the toolbar show a divider instead of a button.
            IsSeparator = true;
        }
    }
}
