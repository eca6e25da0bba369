// Stand-in for the scanning UI assembly MelnoTec.Scanning (MelnoTec.Scanning.ScanGui.Models), which was not shipped:
// the plain file kind that a scan offers when the caller has no kinds of its own (017 ScanFileSourceModel).
using System.Collections.Generic;

namespace MelnoTec.Scanning.ScanGui.Models
{
    /// <summary>A scanned document that becomes one file, with no sub-kinds.</summary>
    public class ScanFileDefinitionModel : IScanDataDefinition
    {
        public string DisplayName { get; set; }

        public bool NoSameSibling => false;

        public bool NoSiblings => false;

        public bool AllowSingleExport => false;

        public IEnumerable<IScanDataDefinition> Subdefinitions => null;
    }
}
