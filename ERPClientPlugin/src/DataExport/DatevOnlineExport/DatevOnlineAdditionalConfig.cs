/*
 * Holds the aggregation setting as a string, defaulting to "false"; the config model stores it
 * masked as JSON.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnlineExport
{
    class DatevOnlineAdditionalConfig
    {
        public string DoAggregate;

        public DatevOnlineAdditionalConfig() : this("false") { }

        public DatevOnlineAdditionalConfig(string doAggregate)
        {
            DoAggregate = doAggregate;
        }
   }
}
