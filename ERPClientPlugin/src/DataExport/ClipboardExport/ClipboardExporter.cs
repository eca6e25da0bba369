/*
 * Copies one text per export entity, read from the expression field, to the Windows clipboard,
 * joined by the separator from the export configuration's extra JSON.
 */
using System;
using System.Collections.Generic;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.Common.WPF;
using Newtonsoft.Json;
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ClipboardExport
{
    class ClipboardExporter : BaseExporter
    {
        public ClipboardExporter()
        {
        }
        protected override string ExportedAtField
        {
            // Null because this exporter has no exported-at field, and DoExport never calls
            // SetExportedDate.
            get { return null; }
        }

        public override bool ShouldSave
        {
            // Saves only if the export config defines a post operation; a missing action or config
            // gives false.
            get { return Action?.ExportConfig?.HasPostOperation ?? false; }
        }

        public override bool DoExport(EntityEditModel editModel, out string message)
        {
            message = string.Empty;
            ClipboardAdditionalConfig ac = null;
            if (!string.IsNullOrEmpty(Action.ExportConfig.AdditioanlConfigJson))
            {
                try
                {
                    ac = JsonConvert.DeserializeObject<ClipboardAdditionalConfig>(Action.ExportConfig.AdditioanlConfigJson);
                }
                catch (System.Exception e)
                {
                    Logging.WriteException(e);
                }
            }
            // A missing or unparsable config, or a null Separator, falls back to the verbatim
            // literal \n, which string.Join inserts exactly as written.
            string separator = ac != null ? ac.Separator ?? @"\n" : @"\n";
            List<string> linesLists = new List<string>();
            foreach (var entity in ExportEntities)
            {
                string text = ExportHelper.GetStringValue(entity, ClipboardExportType.EXPRESSION_FIELD, false);
                linesLists.Add(text);
            }
            try
            {
                // The clipboard is set on the UI thread through the dispatcher. Any exception is
                // logged, returned as message, and the method returns false.
                HelperService.ThreadDispatcher.Invoke(() => System.Windows.Clipboard.SetText(string.Join(separator, linesLists)));
               
            }
            catch (System.Exception e)
            {
                Logging.WriteException(e);
                message = e.Message;
                return false;
            }
            return true;
        }
    }
}
