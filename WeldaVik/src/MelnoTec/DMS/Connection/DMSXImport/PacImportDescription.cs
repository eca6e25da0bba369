/*
 * Import settings: conflict and version handling, rule-source identifiers, a metadata name map,
 * per-file dates and OCR file names. The constants give the settings file name and the data folder
 * name. Version defaults to 1, and the collections start empty rather than null.
 */
using System.Collections.Generic;

#nullable disable
namespace MelnoTec.DMS.Connection.DMSXImport;

public class PacImportDescription
{
    public const string FileName = "import.conf";

    public const string DataDirectory = "data";

    public bool AllowCreateFolder { get; set; }

    public string ConflictAction { get; set; }

    public VersionMode VersionMode { get; set; }

    public string RulesFieldId { get; set; }

    public string RulesSourceName { get; set; }

    public string RulesSourceDisplayName { get; set; }

    public int Version { get; set; } = 1;

    public Dictionary<string, string> MetaDataNameLookUpTable { get; set; } = new Dictionary<string, string>();

    public Dictionary<string, FileImportDate> FileImportDates { get; set; } = new Dictionary<string, FileImportDate>();

    public List<string> OCRFiles { get; set; } = new List<string>();
}
