/*
 * Pairs an expression string with the field name it refers to.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    public class TranslationFormatCondition
    {
        public string Expression { get; set; }
        public string FieldName { get; set; }
    }
}
