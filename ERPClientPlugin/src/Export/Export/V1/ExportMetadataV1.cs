/*
 * JSON-serializable header of a version 1 export: its identity, version, lock state, export API
 * version, descriptive texts, whether it carries data, a suggested root directory, and its
 * dependencies.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.Export.Export.V1
{
    internal class ExportMetadataV1
    {
        /// <summary>
        /// Starts as an empty list, so a newly constructed object never holds a null list.
        /// </summary>
        public List<ExportDependencyV1> Dependencies { get; set; } = new List<ExportDependencyV1>();

        public ExportMetadataV1()
        {
        }

        public string ExportID { get; set; }

        public string ImportId { get; set; }

        public string PackageName { get; set; }

        public int Version { get; set; }

        public bool IsLocked { get; set; }

        public int ExportAPIVersion { get; set; }

        public string Description { get; set; }

        public string Copyright { get; set; }

        public string Changelog { get; set; }

        public bool ContainsData { get; set; }

        public string RootDirSuggestion { get; set; }

    }
}
