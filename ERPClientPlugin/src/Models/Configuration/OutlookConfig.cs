/*
 * Holds the Outlook action links read from JSON and splits them by version. An entry whose Version
 * is at or below ERPOutlookActionLinkModel.CurrentVersion counts as valid, and a higher one as
 * invalid.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    public class OutlookConfig
    {
        public ERPOutlookActionLinkModel[] Actions;

        /// <summary>
        /// JsonIgnore keeps both derived lists out of the serialized config. A null Actions array
        /// yields an empty array, and each read builds a new array.
        /// </summary>
        [JsonIgnore]
        internal ERPOutlookActionLinkModel[] ValidActions
        {
            get
            {
                if (Actions == null)
                {
                    return new ERPOutlookActionLinkModel[0];
                }
                return Actions.Where(a => a.Version <= ERPOutlookActionLinkModel.CurrentVersion).ToArray();
            }
        }

        [JsonIgnore]
        internal ERPOutlookActionLinkModel[] InValidActions
        {
            get
            {
                if (Actions == null)
                {
                    return new ERPOutlookActionLinkModel[0];
                }
                return Actions.Where(a => a.Version > ERPOutlookActionLinkModel.CurrentVersion).ToArray();
            }
        }
    }
}
