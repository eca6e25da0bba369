using System.Collections.Generic;
using MelnoTec.Common.Expression;

/// <summary>
/// One file to import into the DMS: its handle, its path (set by the job's Classify), its
/// variables (the line data) and the metadata fields to set on it.
/// </summary>
internal sealed class ImportContext : IEvaluableRow, EntryBase, IFileEntry
{
    private FileHandle file;
    private string fileName;
    private EvaluationVars variables;
    private IList<TextSanitizer> fields;

    public FileHandle GetFile()
    {
        return file;
    }

    public void SetSource(FileHandle value)
    {
        file = value;
    }

    public string FileName()
    {
        return fileName;
    }

    public void SetFileName(string value)
    {
        fileName = value;
    }

    public EvaluationVars GetVariables()
    {
        return variables;
    }

    public void SetVariables(EvaluationVars value)
    {
        variables = value;
    }

    public IList<TextSanitizer> GetColumns()
    {
        return fields;
    }


    public void SetParts(IList<TextSanitizer> value)
    {
        fields = value;
    }

}
