/*
 * Carries a field name, text, an IsText flag and a reference expression as plain settable
 * properties.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    public class ERPFieldDataInfo
    {
        public ERPFieldDataInfo()
        {
        }

        public bool IsText { get; set; }
        public string Field { get; set; }
        public string Text { get; set; }
        public string ReferenceExpression { get; set; }
    }
}
