/*
 * Creation and optional modification stamps, each with its author, for one imported file.
 */
using System;

namespace MelnoTec.DMS.Connection.DMSXImport;

public struct FileImportDate
{
    public DateTime Created { get; set; }

    public string CreatedBy { get; set; }

    public DateTime? Modified { get; set; }

    public string ModifiedBy { get; set; }
}
