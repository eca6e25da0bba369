/*
 * Downloads the content of an openable DMS item into a per-process temp file and remembers the
 * path by content hash and extension, so a repeated request for the same content returns the
 * existing file. DownloadFile runs under a lock on the singleton instance, so downloads are
 * serialized and only one thread at a time touches the cache dictionary. Failure paths log or
 * report the problem and return null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

using TorroNix.Config;

using MelnoTec.DMS.Connection;

using MelnoTec.Common;
using TorroNix.SystemItems;

namespace TorroNix
{
    class DownloadManager : Singleton<DownloadManager>
    {
        /// <summary>
        /// Maps hex hash plus lowercase extension to a temp file path. Entries are added only after
        /// a successful extraction and removed only when checkExists finds the file gone.
        /// </summary>
        private Dictionary<string, string> localStorePathByHash = new Dictionary<string, string>();

        public DownloadManager()
        {
        }

        public string DownloadFile(IProgressStatus progress, BaseItem item, Func<bool> cancel, bool reloadHash = false, bool checkExists = false)
        {
            lock (this)
            {
                IActionItem aitem = item as IActionItem;
                // File items without info refresh it before CanOpen, FileName and Hash are read.
                if (aitem is FileItem fileItem && !fileItem.HasInfo) fileItem.UpdateInfo(false);
                if (aitem == null || !aitem.CanOpen) return null;
                string ext = (Path.GetExtension(aitem.FileName) ?? string.Empty).ToLower();
                if (aitem.Hash == null)
                {
                    string ident = "unnamed file";
                    // Builds an identifier for the log entry: "name(id)" when both are present,
                    // otherwise the name, the id, or "unnamed file".
                    if (!string.IsNullOrWhiteSpace(aitem.FileName) && !string.IsNullOrWhiteSpace(aitem.FileId))
                        ident = string.Concat(aitem.FileName, "(", aitem.FileId, ")");
                    else if (!string.IsNullOrWhiteSpace(aitem.FileName))
                        ident = aitem.FileName ?? string.Empty;
                    else if (!string.IsNullOrWhiteSpace(aitem.FileId))
                        ident = aitem.FileId ?? string.Empty;
                    Logging.WriteError("DownloadManager.DownloadFile.hashMissing", ident);
                    return null;
                }
                else
                {
                    string hex = UtilityFunctions.ToHexString(aitem.Hash);
                    string localHashExt = hex + ext;
                    // Returns a path cached earlier in this process; with checkExists only while
                    // the file is still on disk (else it is downloaded again).
                    if (localStorePathByHash.ContainsKey(localHashExt))
                    {
                        if (!checkExists || File.Exists(localStorePathByHash[localHashExt])) return localStorePathByHash[localHashExt];
                        localStorePathByHash.Remove(localHashExt);
                    }
                    string temppath = UtilityFunctions.PathCombine(Path.GetTempPath(), "cdms.download");
                    // For hex h, process id 4242 and file report.PDF, the key is h.pdf and the
                    // path is cdms.download\h.dl.4242.pdf under the temp folder. The process id
                    // keeps separate running processes from writing to the same file.
                    string tempfile = UtilityFunctions.PathFileCombine(temppath, hex + ".dl." + Process.GetCurrentProcess().Id.ToString() + ext);
                    // A leftover file with the same name is removed first; if it cannot be
                    // deleted, the download is abandoned.
                    if (File.Exists(tempfile))
                    {
                        try
                        {
                            File.Delete(tempfile);
                        }
                        catch (Exception e)
                        {
                            Logging.WriteException(e);
                            return null;
                        }
                    }
                    if (!Directory.Exists(temppath))
                    {
                        try
                        {
                            Directory.CreateDirectory(temppath);
                        }
                        catch (Exception e)
                        {
                            Logging.WriteException(e);
                            return null;
                        }
                    }
                    // cancel is polled once, after the folder is ready and before any data is
                    // fetched.
                    if (cancel()) return null;
                    // The file is registered before writing, so it is recorded even when
                    // extraction fails and the path is never cached.
                    Program.TempFiles.Add(tempfile);
                    try
                    {
                        using (var fs = new FileStream(tempfile, FileMode.Create))
                            item.Connection.ExtractToStream(progress, item, fs, reloadHash);
                    }
                    catch (DMSSessionLostException)
                    {
                        // A lost session is not logged; the progress display is set to 100 with a
                        // message instead.
                        progress.Status(100, tr._("DownloadManager.DownloadFile.sessionLost"));
                        return null;
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                        return null;
                    }
                    // Cached only after the using block has closed the stream.
                    localStorePathByHash[localHashExt] = tempfile;
                    return tempfile;
                }
            }
        }
    }
}
