/*
 * Supplies child nodes to a DevExpress tree grid: MgmtEditExportBaseModel items yield their
 * ChildModels, and any other item yields null.
 */
using DevExpress.Xpf.Grid;
using System.Collections;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    public class ExportModelChildNodeSelector : IChildNodesSelector
    {

        public IEnumerable SelectChildren(object item)
        {
            if(item is MgmtEditExportBaseModel model)  
            {
                return model.ChildModels;
            }
            return null;
        }
    }
}
