/*
 * One package that an export depends on, identified by export id, version, import id and package
 * name, for JSON serialization.
 */
using Newtonsoft.Json;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Export.Export.V1
{
    internal class ExportDependencyV1
    {
        public ExportDependencyV1()
        {
        }

        public string ExportID { get; set; }

        public int Version { get; set; }

        public string ImportId { get; set; }

        /// <summary>
        /// Held only in memory and left out of the JSON.
        /// </summary>
        [JsonIgnore]  //ignore 
        public string RefernceExportID { get; set; }

        public string PackageName { get; set; }

    }
}
