/*
 * Edits the aggregation expression of a DATEV online export configuration. SetData parses the
 * stored JSON, turns legacy plain values into expressions, keeps the result as baseline and shows
 * it unmasked; GetData masks and serializes the current expression, and HasChanged compares it
 * with the baseline, so SetData is expected to run first.
 */
using System;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnlineExport
{
    class DatevOnlineAdditionalConfigModel : AdditionalConfigModelBase
    {
        private DatevOnlineAdditionalConfig m_initConfig;

        public DatevOnlineAdditionalConfigModel()
        {
        }

        public override bool HasChanged
        {
            get
            {
                // Before SetData has run there is no baseline, so the model counts as changed.
                if (m_initConfig == null) return true;
                return DoAggregateExpression != UnmaskExpression(m_initConfig.DoAggregate);
            }
        }

        public override string GetData()
        {

            var config = new DatevOnlineAdditionalConfig(MaskExpression(DoAggregateExpression));
            return JsonConvert.SerializeObject(config);
        }

        public override void SetData(MgmtExportConfiguration config, Models.MgmtEditExportConfigModel parent)
        {
            var json = config.AdditioanlConfigJson;
            this.Parent = parent;
            DatevOnlineAdditionalConfig cfg = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Malformed JSON is logged and treated like missing JSON, falling back to the
                    // default config.
                    cfg = JsonConvert.DeserializeObject<DatevOnlineAdditionalConfig>(json);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
            if (cfg == null)
            {
                cfg = new DatevOnlineAdditionalConfig();
            }

            // Non-empty values not yet masked, such as a stored "true", go through ToBool and
            // MigrateExpression; empty values pass unchanged.
            if (!string.IsNullOrEmpty(cfg.DoAggregate) && !IsMaskedExpression(cfg.DoAggregate))
                cfg.DoAggregate = MigrateExpression(UtilityFunctions.ToBool(cfg.DoAggregate));

            m_initConfig = cfg;
            DoAggregateExpression = UnmaskExpression(cfg.DoAggregate);
        }

        public string DoAggregateExpression
        {
            get { return GetValue<string>("DoAggregateExpression"); }
            set { SetValue(value, "DoAggregateExpression"); }
        }
    }
}
