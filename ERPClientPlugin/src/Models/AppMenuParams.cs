/*
 * Carries the menu to show plus optional restore id and parameter into AppMenuModel.Reload.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class AppMenuParams
    {
        public AppMenuParams()
        {
        }
        public MelnoTec.ERP.Connection.IERPMenu Menu { get; set; }
        public string RestoreId { get; set; }
        public string RestoreParam { get; set; }    
    }
}
