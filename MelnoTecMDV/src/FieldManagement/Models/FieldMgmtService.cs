/*
 * Forwards item-selection requests to the FieldManagement view it is attached to. It does nothing
 * when no view is attached or the attached object is another type.
 */
using TorroNix.FieldManagement.Views;
using TorroNix.SystemItems;
using DevExpress.Mvvm.UI;

namespace TorroNix.FieldManagement.Models
{
    internal class FieldMgmtService : ServiceBase, IFieldMgmtService
	{
        private Views.FieldManagement FieldMgmt
        {
            get { return AssociatedObject as Views.FieldManagement; }
        }

        public void TrySelectItem(BaseItem parent, string id)
        {
            FieldMgmt?.TrySelectItem(parent, id);
        }
    }
}
