using MelnoTec.Common;

/// <summary>
/// File source with the default file pattern and a keyed variable loader.
/// </summary>
sealed class DefaultImportContext : FileArchiver
{
    protected override bool ValidateConfig(IConfig config)
    {
        // Configuration is ignored; the pattern and loader are always the fixed defaults and
        // validation always passes.
        FilePattern = StringTable.Get(-1086288566);
        Loader = new KeyedVariableMapper();
        return true;
    }
}
