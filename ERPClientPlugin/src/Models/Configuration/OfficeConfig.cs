/*
 * Holds the Office action links and splits them by version against
 * ERPOfficeActionLinkModel.CurrentVersion.
 */
using Newtonsoft.Json;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    public class OfficeConfig
    {
        public ERPOfficeActionLinkModel[] Actions;

        [JsonIgnore]
        internal ERPOfficeActionLinkModel[] ValidActions
        {
            get
            {
                if (Actions == null)
                {
                    return new ERPOfficeActionLinkModel[0];
                }
                // For example, if CurrentVersion were 2, links at versions 0 to 2 are valid and a
                // link at version 3 goes to InValidActions. A null Actions array gives empty
                // arrays for both.
                return Actions.Where(a => a.Version <= ERPOfficeActionLinkModel.CurrentVersion).ToArray();
            }
        }

        [JsonIgnore]
        internal ERPOfficeActionLinkModel[] InValidActions
        {
            get
            {
                if (Actions == null)
                {
                    return new ERPOfficeActionLinkModel[0];
                }
                return Actions.Where(a => a.Version > ERPOfficeActionLinkModel.CurrentVersion).ToArray();
            }
        }
    }
}
