/*
 * Accepts or rejects a configuration for a file-archiving step. If one particular setting is
 * present, it logs an error and rejects the configuration. Otherwise it sets the inherited
 * FilePattern and Loader and accepts.
 */
using MelnoTec.Common;

internal sealed class ConfigValidationStep : FileArchiver
{
    public ConfigValidationStep()
    {
    }

    protected override bool ValidateConfig(IConfig config)
    {
        if (config.HasSetting(StringTable.yf(-1086278752)))
        {
            Logging.WriteError(tr._(StringTable.yf(-1086276412)));
            return false;
        }

        FilePattern = StringTable.yf(-1086276420);
        Loader = new KeyedVariableMapper();
        return true;
    }
}
