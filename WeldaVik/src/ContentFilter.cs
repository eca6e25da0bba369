using MelnoTec.Common;

/// <summary>
/// The data files of an ERP file import: the files of the source folder whose names match the
/// pattern given as source path (setting ImportPath), each one imported on its own.
/// </summary>
internal sealed class ContentFilter : FileArchiver
{
    private string sourcePath;

    public void SetSourcePath(string value)
    {
        sourcePath = value;
    }

    protected override bool ValidateConfig(IConfig config)
    {
        if (string.IsNullOrEmpty(sourcePath))
        {
            Logging.WriteError(tr._("No file pattern is set ({0}).", CkCfg.IMPORTPATH));
            return false;
        }
        FilePattern = sourcePath;
        Loader = new KeyedVariableMapper();
        return true;
    }
}
