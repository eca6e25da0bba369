/*
 * Exposes a dialog label to scripts; the simple-control base wrapper receives the dialog model and
 * the type name "label".
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [Microsoft.ClearScript.NoDefaultScriptAccess]
    public class JSLabelControlWrapper : JSSimpleControlWrapper
    {
        internal JSLabelControlWrapper(IDialogModel model)
            : base(model, "label")
        {
        }
    }
}
