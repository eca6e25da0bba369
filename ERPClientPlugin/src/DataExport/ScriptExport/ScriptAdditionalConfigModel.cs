/*
 * Edits the script export's extra settings for the configuration dialog. SetData reads the saved
 * JSON from the export configuration and keeps it as the starting state, then fills the bound
 * property. GetData serializes the current property value back to JSON, and HasChanged compares
 * the two.
 */
using System;
using Newtonsoft.Json;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ScriptExport
{
    internal class ScriptAdditionalConfigModel : AdditionalConfigModelBase
    {
        private ScriptAdditionalConfig? m_initConfig;

        public bool AskForSingleFilePath
        {
            get => GetValue<bool>(nameof(AskForSingleFilePath));
            set => SetValue(value, nameof(AskForSingleFilePath));
        }

        /// <summary>
        /// Stays true until SetData has run, because before that there is no starting state to
        /// compare with. After SetData it is true only if the user toggled the value.
        /// </summary>
        public override bool HasChanged => m_initConfig == null
            || m_initConfig.AskForSingleFilePath != AskForSingleFilePath
            ;

        public override string GetData()
        {
            var config = new ScriptAdditionalConfig()
            {
                AskForSingleFilePath = AskForSingleFilePath,
            };
            return JsonConvert.SerializeObject(config);
        }

        /// <summary>
        /// A missing or unreadable JSON string is only logged and replaced by a default of false.
        /// This means the property is always set, and right after this call HasChanged is false.
        /// </summary>
        public override void SetData(MgmtExportConfiguration config, MgmtEditExportConfigModel parent)
        {
            var additionalConfigJson = config.AdditioanlConfigJson;
            Parent = parent;
            // Den eigenen Konfigurationsteil aus dem Json holen.
            if (!string.IsNullOrEmpty(additionalConfigJson))
            {
                try
                {
                    m_initConfig = JsonConvert.DeserializeObject<ScriptAdditionalConfig>(additionalConfigJson);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
            // Wenn immer noch keine Konfiguration, dann neue erzeugen.
            if (m_initConfig == null)
            {
                m_initConfig = new ScriptAdditionalConfig()
                {
                    AskForSingleFilePath = false,
                };
            }

            AskForSingleFilePath = m_initConfig.AskForSingleFilePath;
        }
    }
}
