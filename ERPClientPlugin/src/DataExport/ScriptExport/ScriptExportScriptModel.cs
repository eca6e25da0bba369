/*
 * Marks script exports as supporting, and also requiring, a server script function.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ScriptExport
{
    internal class ScriptExportScriptModel : ExportScriptModelBase
    {
        public override bool ServerScriptFunctionSupported => true;
        public override bool ServerScriptFunctionRequired => true;
    }
}
