/*
 * Holds the data for one file import and turns incoming entries into import work without reading
 * what the files contain. ImportPayload carries a file handle, parsed rows, field definitions, a
 * file import configuration and a header row count, each stored and read through its own pair of
 * methods. DefaultImportHandler configures a DefaultImportContext as the source and returns a
 * ScanImportProcessor with code 0. Its Classify method accepts an existing file as an entry and
 * reports a missing one as an error result.
 */
using System.IO;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util.DataImport;
using MelnoTec.ERP.Connection;

/// <summary>
/// SetSource stores the handle that GetFile returns, and every setter keeps its value as given,
/// null included, without checks.
/// </summary>
internal sealed class ImportPayload : EntryBase, IFileEntry
{
    private FileHandle _file;
    private string[][] _rows;
    private DataImportField[] _fields;
    private ERPFileImportConfig _fileConfig;
    private int _headerRowCount;

    public ImportPayload() { }

    public FileHandle GetFile()
    {
        return this._file;
    }
    public void SetSource(FileHandle value)
    {
        this._file = value;
    }

    public string[][] GetRows()
    {
        return this._rows;
    }
    public void SetRows(string[][] value)
    {
        this._rows = value;
    }

    public DataImportField[] GetFields()
    {
        return this._fields;
    }
    public void SetFields(DataImportField[] value)
    {
        this._fields = value;
    }

    public ERPFileImportConfig GetFileConfig()
    {
        return this._fileConfig;
    }
    public void SetFileConfig(ERPFileImportConfig value)
    {
        this._fileConfig = value;
    }

    public int GetHeaderRowCount()
    {
        return this._headerRowCount;
    }
    public void SetHeaderRowCount(int value)
    {
        this._headerRowCount = value;
    }
}

/// <summary>
/// Accepts any existing file as it is, without parsing it.
/// </summary>
internal sealed class DefaultImportHandler : ImportJobBase
{
    public DefaultImportHandler(string filename, IConfig config) : base(filename, config)
    {

    }

    protected override IImportSource OpenSource(EvaluationVars vars)
    {
        var context = new DefaultImportContext();
        // If configuration fails, the method returns a null source and discards the context.
        if (!context.Configure(Config, vars))
        {
            return null;
        }
        return context;
    }

    public override (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars vars)
    {
        // Connect is never called here, and the returned code is always 0.
        return (0, new ScanImportProcessor());
    }

    public override void Classify(IFileEntry file, out EntryBase entry, out IImportResult result)
    {
        // Both outputs start as null, so each early return leaves them assigned.
        entry = null;
        result = null;

        // Entries of any other type produce neither an entry nor a result.
        if (!(file is MailAttachmentContext xFile))
        {
            return;
        }
        // Only existence is checked and the file is not opened, so an unreadable file still
        // becomes an entry here.
        if (File.Exists(xFile.FileName()))
        {
            entry = new FileEntryAdapter(xFile);
            return;
        }

        // On this path a missing file yields an error result in place of an entry, so only one
        // output is set.
        var record = new ExecutionRecord();
        record.SetFile(xFile.GetFile());
        // 3 is the retry count used for every error except a locked file, which gets 7.
        record.SetStatusCode(3);
        record.SetText(string.Format("File {0} does not exist.", xFile.FileName()));
        record.SetStatus(ResultStatus.Error);

        result = record;
    }
}
