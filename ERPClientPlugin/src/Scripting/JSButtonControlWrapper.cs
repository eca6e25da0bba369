using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    /// <summary>
    /// Represents simple controls with a button.
    /// </summary>
    [NoDefaultScriptAccess]
    public class JSButtonControlWrapper : JSSimpleControlWrapper
    {
        /// <summary>
        /// Passes the fixed type name "button" to the shared simple-control base.
        /// </summary>
        internal JSButtonControlWrapper(IDialogModel model) : base(model, "button")
        {
        }
    }
}
