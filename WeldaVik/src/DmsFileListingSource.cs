/*
 * Supplies import field names by yielding the name of each root entry from the shared DMS session
 * manager. During configuration it copies one optional setting from a config section into the
 * evaluation variables, where later expressions can read it. Subclasses supply the entry
 * processing.
 */
using System.Collections.Generic;

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection.Types;

abstract class DmsFileListingSource : IImportFieldSource, IImportProcessor
{
    protected DmsFileListingSource() {}

    public IEnumerable<string> FieldNames()
    {
        foreach (FileSystemEntry entry in Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetRootEntries())
        {
            yield return entry.Name;
        }
    }

    /// <summary>
    /// Always returns true. The variable is written only when the setting is present, so a missing
    /// section or key leaves evalVars untouched instead of storing the empty default.
    /// </summary>
    public virtual bool Configure(IConfig config, EvaluationVars evalVars)
    {
        if (config.HasSection(StringTable.Get(-1086278350)))
        {
            IConfig section = config.GetSection(StringTable.Get(-1086278350));
            bool foundIn = false;
            string value = ConfigExtensions.GetSettingOrDefault(section,
                StringTable.Get(-1086282663),
                string.Empty, out foundIn);
            if (foundIn)
            {
                ImportExtensions.SetVariable(evalVars, StringTable.Get(-1086282663), value);
            }
        }
        return true;
    }

    #region Abstract

    public abstract IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> entries);

    #endregion
}
