/*
 * Marks a document value as mail-backed so the mail property model can pick it out; it adds
 * nothing to the base document value.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityMailDocumentValueModel : EntityDocumentValueModel
    {
        public EntityMailDocumentValueModel(EntityValueContainer parent, ERPDialogField field, int refPath) : base(parent, field, refPath)
        {

        }
    }
}
