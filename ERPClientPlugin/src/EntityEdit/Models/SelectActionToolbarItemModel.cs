/*
 * Toolbar item for one view action whose command runs the parent's DoSelect for that action,
 * enabled whenever the parent's CanSelect allows it.
 */
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    class SelectActionToolbarItemModel : ActionToolbarItemModel
    {
        public SelectActionToolbarItemModel(EntityExtReferencePropertyModel parent, ERPViewAction action) : base(action)
        {
            Command = new DelegateCommand(() => parent.DoSelect(action), () => parent.CanSelect(action));
        }
    }
}
