/*
 * Copies and deletes repository entries as background jobs, each built from a lambda over a
 * PACConnection. Every job makes two passes over the given ids. The first pass uses
 * CountFilesRecursive to total files, folders, links and bytes. The second pass gives those totals
 * to CopyRecursive or DeleteRecursive and then acts on each entry. Both passes split a versioned
 * id the same way. The job's Cancel flag is read after each id: a cancelled job returns null, and
 * a finished one returns an empty dictionary.
 */
using MelnoTec.DMS.PAC;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

#pragma warning disable 0612, 1591

namespace MelnoTec.DMS.Connection
{
    internal static class PACBgJobs
    {
        /// <summary>
        /// Builds the copy lambda, checks the destination, then starts the job. Copies go into the
        /// folder whose id is destination. Versioned files are copied under a name that carries the
        /// version.
        /// </summary>
        public static BackgroundJob DoCopy(IProgressStatus progress, PACConnection conn, string[] ids, string destination)
        {
            // The lambda receives the running job. It returns null when cancelled and an empty
            // dictionary on success. An exception thrown inside it is raised within the job.
            Func<BackgroundJob, Dictionary<string, string>> job = (BackgroundJob theJob) =>
            {
                // The counting pass is given the same job object as the copy pass that follows.
                CountFilesRecursive recursiveCounter = new CountFilesRecursive(conn);
                recursiveCounter.Job = theJob;
                foreach (var id in ids)
                {
                    // CKVersion.Zero marks an id without a version. Later steps compare against it
                    // to choose between the version record and the current file.
                    var ver = CKVersion.Zero;
                    String itemId;
                    // An id longer than 37 characters carries a version. The first 36 characters
                    // are the item id and the version text starts at index 37, skipping the
                    // separator at index 36. A 36-character id stays unversioned.
                    if (id.Length > 36 + 1)
                    {
                        itemId = id.Substring(0, 36);
                        ver = new CKVersion(id.Substring(36 + 1));
                    }
                    else
                    {
                        itemId = id;
                    }

                    // An id that resolves to no entry is skipped in both passes, so it is neither
                    // counted nor copied.
                    var fsi = conn.GetEntriesInternal(new string[] { itemId }).FirstOrDefault();
                    if (fsi != null)
                    {
                        if (fsi.Type == FileSystemEntryType.File)
                        {
                            // A versioned file's size comes from its version record, looked up
                            // with three version fields. An unversioned file uses the size of its
                            // current file record.
                            if (ver != CKVersion.Zero)
                            {
                                var verInfo = conn.GetVersionInternal(itemId, ver.ToString(3), false);
                                recursiveCounter.NumFiles++;
                                recursiveCounter.Size += verInfo.Size;
                            }
                            else
                            {
                                var fileInfo = conn.GetFilesInternal(new string[] { itemId }, GetFilesFlag.None).FirstOrDefault();
                                recursiveCounter.NumFiles++;
                                recursiveCounter.Size += fileInfo.Size;
                            }
                        }
                        else if (fsi.Type == FileSystemEntryType.FileLink || fsi.Type == FileSystemEntryType.FolderLink)
                        {
                            // Links add to the link count only; they contribute no bytes.
                            recursiveCounter.NumLinks++ ;
                        }
                        else
                        {
                            // For a folder, the counter walks the subtree from it. NumFolders only
                            // grows inside Run, not in this loop.
                            recursiveCounter.Parent = fsi;
                            recursiveCounter.Run();
                        }
                        // Cancellation is checked once per top-level id, after that id is fully
                        // counted.
                        if (theJob.Cancel) return null;
                    }
                }
                string sourcePath = "";
                // The destination entry is looked up once. It becomes the target folder for every
                // top-level item.
                var destFolder = conn.GetEntriesInternal(new string[] { destination }).FirstOrDefault();
                var recursive = new CopyRecursive(progress, conn, destFolder);
                recursive.Job = theJob;
                recursive.DestinationPath = sourcePath;
                // The totals from the counting pass are given to the copier before any copy
                // starts.
                recursive.TotalFiles = recursiveCounter.NumFiles;
                recursive.TotalFolders = recursiveCounter.NumFolders;
                recursive.TotalLinks = recursiveCounter.NumLinks;
                recursive.TotalSize = recursiveCounter.Size;
                // The caller must hold Create on the destination. Otherwise the job throws before
                // anything is copied. The fetched credentials are stored in the copier's cache
                // under the destination id.
                var credentials = conn.GetCredentialsInternal(destination);
                if (!credentials.Contains(Credential.Create))
                {
                    throw new Exception("Permission denied");
                }
                recursive.CredentialCache[destination] = credentials;
                foreach (var id in ids)
                {
                    var ver = CKVersion.Zero;
                    String itemId;
                    if (id.Length > 36 + 1)
                    {
                        itemId = id.Substring(0, 36);
                        ver = new CKVersion(id.Substring(36 + 1));
                    }
                    else
                    {
                        itemId = id;
                    }

                    var fsi = conn.GetEntriesInternal(new string[] { itemId }).FirstOrDefault();
                    if (fsi != null)
                    {
                        if (fsi.Type == FileSystemEntryType.File)
                        {
                            // Example: if the version formats as 2.1 with the configured field
                            // count, report.pdf is copied as report-2-1.pdf. The dots become
                            // dashes and the extension stays last.
                            var fileName = fsi.Name;
                            if (ver != CKVersion.Zero)
                            {
                                fileName = Path.GetFileNameWithoutExtension(fileName) + "-" + ver.ToString(1,conn.Configuration.DisplayedVersionFields).Replace(".", "-")
                                + Path.GetExtension(fileName);
                            }
                            var fileInfo = conn.GetFilesInternal(new string[] { itemId }, GetFilesFlag.None).FirstOrDefault();
                            // SourcePath is reset for each top-level item, so it always holds the
                            // path of the item now being copied.
                            recursive.SourcePath = fileInfo.Path;
                            recursive.CopyFile(destFolder, fsi, fileName, ver);
                        }
                        else if (fsi.Type == FileSystemEntryType.FileLink || fsi.Type == FileSystemEntryType.FolderLink)
                        {
                            recursive.CopyLink(destFolder, fsi, fsi.Name);
                        }
                        else
                        {
                            // A folder is copied by pointing the copier's Parent and SourcePath at
                            // it and running the recursive walk.
                            var folderInfo = conn.GetFoldersInternal(new String[] { itemId }).FirstOrDefault();
                            recursive.SourcePath = folderInfo.Path;
                            recursive.Parent = fsi;
                            recursive.Run();
                        }
                        if (theJob.Cancel) return null;
                    }
                }
                // An empty dictionary marks success; no result values are produced.
                return new Dictionary<string, string>();
            };
            // This check runs on the calling thread before the job starts. A null or empty
            // destination therefore fails right away, not inside the job.
            if (string.IsNullOrEmpty(destination))
            {
                throw new Exception("Invalid parent.");
            }
            // The job object is passed both as the job being started and as the argument the
            // lambda receives.
            var ret = new BackgroundJob();
            ret.Start("copy", job, ret);
            return ret;
        }

        /// <summary>
        /// Deletes the given ids in a background job. It uses the same two-pass shape as DoCopy,
        /// but with no destination and no credential check.
        /// </summary>
        public static BackgroundJob DoDelete(PACConnection conn, string[] ids)
        {
            Func<BackgroundJob, Dictionary<string, string>> job = (BackgroundJob theJob) =>
            {
                CountFilesRecursive recursiveCounter = new CountFilesRecursive(conn);
                recursiveCounter.Job = theJob;
                foreach (var id in ids)
                {
                    var ver = CKVersion.Zero;
                    String itemId;
                    if (id.Length > 36 + 1)
                    {
                        itemId = id.Substring(0, 36);
                        ver = new CKVersion(id.Substring(36 + 1));
                    }
                    else
                    {
                        itemId = id;
                    }

                    var fsi = conn.GetEntriesInternal(new string[] { itemId }).FirstOrDefault();
                    if (fsi != null)
                    {
                        // HasFlag sends every type that includes the File flag bits into this
                        // branch, ahead of the link test below.
                        if (fsi.Type.HasFlag(FileSystemEntryType.File))
                        {
                            if (ver != CKVersion.Zero)
                            {
                                var verInfo = conn.GetVersionInternal(itemId, ver.ToString(3), false);
                                recursiveCounter.NumFiles ++;
                                recursiveCounter.Size += verInfo.Size;
                            }
                            else
                            {
                                var fileInfo = conn.GetFilesInternal(new string[] { itemId }, GetFilesFlag.None).FirstOrDefault();
                                recursiveCounter.NumFiles++;
                                recursiveCounter.Size += fileInfo.Size;
                            }
                        }
                        else if (fsi.Type == FileSystemEntryType.FileLink || fsi.Type == FileSystemEntryType.FolderLink)
                        {
                            recursiveCounter.NumLinks++;
                        }
                        else
                        {
                            recursiveCounter.Parent = fsi;
                            recursiveCounter.Run();
                        }
                        if (theJob.Cancel) return null;
                    }
                }
                // The deleter receives the file, folder and link totals from the counting pass.
                // The byte total is not passed on.
                var recursive = new DeleteRecursive(conn);
                recursive.Job = theJob;
                recursive.TotalFiles = recursiveCounter.NumFiles;
                recursive.TotalFolders = recursiveCounter.NumFolders;
                recursive.TotalLinks = recursiveCounter.NumLinks;
                foreach (var id in ids)
                {
                    var ver = CKVersion.Zero;
                    String itemId;
                    if (id.Length > 36 + 1)
                    {
                        itemId = id.Substring(0, 36);
                        ver = new CKVersion(id.Substring(36 + 1));
                    }
                    else
                    {
                        itemId = id;
                    }

                    var fsi = conn.GetEntriesInternal(new string[] { itemId }).FirstOrDefault();
                    if (fsi != null)
                    {
                        if (fsi.Type.HasFlag(FileSystemEntryType.File))
                        {
                            var fileInfo = conn.GetFilesInternal(new string[] { itemId }, GetFilesFlag.None).FirstOrDefault();
                            // BasePath is set for each item: the file's path for a file, an empty
                            // string for a link, and the folder's path for a folder.
                            recursive.BasePath = fileInfo.Path;
                            recursive.DeleteFile(fsi);
                        }
                        else if (fsi.Type == FileSystemEntryType.FileLink || fsi.Type == FileSystemEntryType.FolderLink)
                        {
                            recursive.BasePath = "";
                            recursive.DeleteLink(fsi);
                        }
                        else
                        {
                            var folderInfo = conn.GetFoldersInternal(new String[] { itemId }).FirstOrDefault();
                            recursive.BasePath = folderInfo.Path;
                            recursive.Parent = fsi;
                            recursive.Run();
                        }
                        // As in the copy, cancellation is seen only between top-level ids, so a
                        // cancelled job may already have deleted some of them.
                        if (theJob.Cancel) return null;
                    }
                }
                // Success is reported with an empty dictionary.
                return new Dictionary<string, string>();
            };
            // Starts the job under the name delete. The caller receives the job object to follow
            // it or cancel it.
            var ret = new BackgroundJob();
            ret.Start("delete", job, ret);
            return ret;
        }

    }
}
