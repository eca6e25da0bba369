/*
 * Extends the archiver so that, after a run, it also moves the files listed for each processed
 * file in the group map, and raises the exit code when such a move fails. Files of failed results
 * are moved before those of successful ones, and each related file is moved at most once.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Archives the files that belong to processed files and adjusts the exit code when they cannot be moved.
/// </summary>
internal sealed class ImportDependencySorter : FileArchiver
{
    private string m_FallbackName;
    /// <summary>
    /// Maps a processed file's path to the paths of its related files; a null or empty map leaves
    /// the base exit code unchanged.
    /// </summary>
    private IDictionary<string, string[]> m_GroupMap = new Dictionary<string, string[]>();

    internal IDictionary<string, string[]> GetGroupMap()
    {
        return m_GroupMap;
    }

    internal void SetGroupMap(IDictionary<string, string[]> map)
    {
        m_GroupMap = map;
    }

    protected override bool ValidateConfig(IConfig config)
    {
        // The fallback name serves as the file pattern unless it is blank, in which case the
        // default pattern is used.
        if (string.IsNullOrWhiteSpace(GetFallbackName()))
            FilePattern = Strings.Misc_DefaultFilePattern;
        else
            FilePattern = GetFallbackName();
        Loader = new KeyedVariableMapper();
        return true;
    }

    public string GetFallbackName()
    {
        return m_FallbackName;
    }

    public void SetFallbackName(string name)
    {
        m_FallbackName = name;
    }

    public override int GetExitCode(IEnumerable<IImportResult> results)
    {
        int exitCode = base.GetExitCode(results.ToArray());
        IDictionary<string, string[]> map = GetGroupMap();
        if (map == null || !map.Any())
            return exitCode;

        List<string> failedAfterSuccess = new List<string>();
        List<string> failedAfterError = new List<string>();
        List<string> handled = new List<string>();

        // Failed results are handled first, so a related file shared with a successful result is
        // moved with the failure's status code and then skipped as handled.
        foreach (IImportResult result in results.Where(r => r.StatusCode() != 0))
        {
            string path = (result.GetFile() as FileArchiver.FileSource).GetFilePath();
            if (GetGroupMap().ContainsKey(path))
            {
                foreach (string related in GetGroupMap()[path])
                {
                    if (!handled.Contains(related))
                    {
                        if (!MoveFile(related, result.StatusCode()))
                            failedAfterError.Add(related);
                        handled.Add(related);
                    }
                }
            }
        }

        foreach (IImportResult result in results.Where(r => r.StatusCode() == 0))
        {
            string path = (result.GetFile() as FileArchiver.FileSource).GetFilePath();
            if (GetGroupMap().ContainsKey(path))
            {
                foreach (string related in GetGroupMap()[path])
                {
                    if (!handled.Contains(related))
                    {
                        if (!MoveFile(related, result.StatusCode()))
                            failedAfterSuccess.Add(related);
                        handled.Add(related);
                    }
                }
            }
        }

        // A failed move after an error outranks one after success: with a base code of 0 they give
        // 6 and 5, while a higher base code is kept.
        if (failedAfterError.Any())
            return Math.Max(exitCode, 6);
        if (failedAfterSuccess.Any())
            return Math.Max(exitCode, 5);
        return exitCode;
    }
}
