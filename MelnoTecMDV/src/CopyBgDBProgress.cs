/*
 * Copies items already stored on a server connection to a destination item, either with one
 * server-side CopyEntries call or, in DoLocalCopy, with a background job that the client drives
 * itself. That job runs two passes over the same items. The first is a CountFilesRecursive pass
 * that totals files, links and sizes, descending into folders and PAC items. The second is a
 * CopyRecursive pass that receives those totals for progress and copies each item according to its
 * kind. The destination path, the create-entry credential check and the credential cache are set
 * up once, between the two passes.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Progress;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroNix
{
    /// <summary>
    /// Copy Between Server Systems i.e INSIDE THE DATABASE
    /// </summary>
    class CopyBgDBProgress : CopyBgProgress<SystemItems.BaseItem>
    {
        /// <summary>
        /// Options passed to file and version copies and to the folder recursion; attachments,
        /// links and PAC items are copied without them.
        /// </summary>
        private FileSystemEditOptions m_FSOptions;

        public CopyBgDBProgress(IProgressParentWindow pwin, SystemItems.BaseItem destination,
            SystemConnection from, IEnumerable<SystemItems.BaseItem> copyItems,
            FileSystemEditOptions opt = FileSystemEditOptions.None, bool tmpUpload = false)
            : base(pwin, destination, from, copyItems, copyItems.Any(x => x is SystemItems.FileAttachmentItemBase), tmpUpload)
        {
            m_FSOptions = opt;
        }
        protected override int DoCopy()
        {
            // Hands every item id to the destination's connection in a single CopyEntries call and
            // returns whatever int that call reports.
            return m_destination.Connection.CopyEntries(ProgressStatus, m_copyItems.Select(x => x.Id).ToArray(), m_destination.Id, m_FSOptions);
        }

        protected override int DoLocalCopy()
        {
            // The job is stored in m_bgJob and its Id is returned, so the caller tracks the job
            // and not a copy result.
            m_bgJob = new MelnoTec.DMS.Connection.BackgroundJob();

            // The delegate returns null when cancelled and an empty dictionary on success; an
            // exception, such as the missing-credential one, leaves the delegate.
            m_bgJob.Start("CopyBgProgress", new System.Func<MelnoTec.DMS.Connection.BackgroundJob, Dictionary<string, string>>(job =>
            {

                CountFilesRecursive countVisitor = new CountFilesRecursive();
                countVisitor.Job = job;
                // Link sizes count toward the total, matching the first loop, which adds a
                // FileLinkItem's Size.
                countVisitor.IncludeFileLinkSize = true;
                foreach (var cp in m_copyItems)
                {
                    // The casts are tested in a fixed order, so an item matching several types is
                    // counted only by the first matching branch.
                    var version = cp as SystemItems.VersionItem;
                    var attachment = cp as SystemItems.FileAttachmentItemBase;
                    var linkItem = cp as SystemItems.ILinkItem;
                    var linkItemLink = cp as SystemItems.FileLinkItem;
                    var file = cp as SystemItems.FileItem;
                    var folder = cp as SystemItems.FolderItem;

                    if (file != null)
                    {
                        countVisitor.NumFiles++;
                        countVisitor.Size += file.Size;
                    }
                    else if (version != null)
                    {
                        countVisitor.NumFiles++;
                        countVisitor.Size += version.Size;
                    }
                    else if (attachment != null)
                    {
                        countVisitor.NumFiles++;
                        countVisitor.Size += attachment.Size;
                    }
                    else if (linkItem != null)
                    {
                        countVisitor.NumLinks++;
                        if (linkItemLink != null)
                        {
                            countVisitor.Size += linkItemLink.Size;
                        }
                    }
                    else if (folder != null || cp is SystemItems.PACItem)
                    {
                        // Folders and PAC items are not counted directly; the visitor walks their
                        // contents from cp and adds to the same running totals.
                        countVisitor.Parent = cp;
                        countVisitor.Run();
                    }
                    // Cancellation is checked only between top-level items, so a long folder walk
                    // finishes before the job stops.
                    if (job.Cancel)
                        return null;
                }
                // get the destination path
                string destinationPath = string.Empty;
                if (m_destination is SystemItems.FolderItem)
                {
                    var destFolder = (SystemItems.FolderItem)m_destination;
                    // Path lives in DataInfo, which is loaded on demand; the same check-then-load
                    // step comes before every DataInfo access below.
                    if (!destFolder.HasInfo)
                        destFolder.UpdateInfo(false);
                    destinationPath = destFolder.DataInfo.Path;

                }
                else if (m_destination is SystemItems.ServerItem)
                {
                    // A server or PAC destination copies to the tree root; any other destination
                    // type keeps the empty path.
                    destinationPath = TreeUtil.ROOTPAGE;
                }
                else if (m_destination is SystemItems.PACItem)
                {
                    destinationPath = TreeUtil.ROOTPAGE;
                }
                var cpr = new CopyRecursive(this.ProgressStatus, m_destination);
                cpr.Job = job;
                cpr.DestinationPath = destinationPath;
                cpr.TotalFiles = countVisitor.NumFiles;
                cpr.TotalFolders = countVisitor.NumFolders;
                cpr.TotalLinks = countVisitor.NumLinks;
                cpr.TotalSize = countVisitor.Size;
                // Versions are forced to be created when this progress was built for a temporary
                // upload.
                cpr.EnforceCreateVersion = this.TmpUpload;
                var cred = m_destination.Connection.GetCredentials(m_destination.Id);

                // No need to check Destination Override in Folder Object. 
                // GetCredentials resolves the check
                if (!cred.Contains(Credential.CreateEntry))
                    throw new Exception(Resources.GUI.NO_CREATE_CREDENTIAL);

                // Seeds the cache with the credentials already fetched, so the destination's
                // rights are on hand for the copy.
                cpr.CredentialCache[m_destination.Id] = cred;


                foreach (var cp in m_copyItems)
                {
                    // override between every copy, so version/attachments are copied without the options
                    cpr.DestinationOptions = FileSystemEditOptions.None;
                    var version = cp as SystemItems.VersionItem;
                    var attachment = cp as SystemItems.FileAttachmentItemBase;
                    var linkItem = cp as SystemItems.FileLinkItem;
                    var folderLinkItem = cp as SystemItems.FolderLinkItem;
                    var file = cp as SystemItems.FileItem;
                    var folder = cp as SystemItems.FolderItem;
                    // The second pass uses FileLinkItem and FolderLinkItem instead of ILinkItem,
                    // so each link kind has its own copy call.
                    if (file != null)
                    {
                        if (!file.HasInfo)
                            file.UpdateInfo(false);
                        cpr.SourcePath = file.DataInfo.Path;
                        cpr.CopyFile(m_destination, file, file.Name, CKVersion.Zero, m_FSOptions);
                    }
                    else if (version != null)
                    {
                        // A version is copied from its parent file's content at that version,
                        // under a new name in the destination.
                        var oneVersionParent = version.Parent as SystemItems.FileItem;
                        if (!oneVersionParent.HasInfo)
                            oneVersionParent.UpdateInfo(false);
                        var tmpName = oneVersionParent.Name;
                        // The version text has dots turned into underscores and sits between stem
                        // and extension: if it formats as 2.1, report.pdf becomes report_2_1.pdf.
                        tmpName = System.IO.Path.GetFileNameWithoutExtension(tmpName) + "_" + version.Version.ToString(1, version.Connection.Configuration.DisplayedVersionFields)
                            .Replace(".", "_") + System.IO.Path.GetExtension(tmpName);
                        cpr.SourcePath = oneVersionParent.DataInfo.Path;
                        cpr.CopyFile(m_destination, oneVersionParent, tmpName, version.Version, m_FSOptions);
                    }
                    else if (attachment != null)
                    {
                        // The owning file is looked for at the parent, then at the grandparent; if
                        // neither is a FileItem, a search result at those levels is tried.
                        var attachmentParent = attachment.Parent as SystemItems.FileItem ?? attachment.Parent.Parent as SystemItems.FileItem;
                        if (attachmentParent != null)
                        {
                            if (!attachmentParent.HasInfo)
                                attachmentParent.UpdateInfo(false);
                            cpr.SourcePath = attachmentParent.DataInfo.Path;
                        }
                        else
                        {
                            var srParent = (attachment.Parent as SystemItems.SearchResultItem ?? attachment.Parent.Parent as SystemItems.SearchResultItem);
                            if (srParent?.HasFullInfo == false) srParent.UpdateToFullInfo();
                            // With no file and no search-result owner found, the source path is
                            // empty rather than null.
                            cpr.SourcePath = srParent?.FileInfo?.Path ?? String.Empty;
                        }
                        cpr.CopyAttachmentFile(m_destination, attachment);
                    }
                    else if (linkItem != null)
                    {
                        cpr.CopyFileLink(m_destination, cp as SystemItems.FileLinkItem);
                    }
                    else if (folderLinkItem != null)
                    {
                        cpr.CopyFolderLink(m_destination, cp as SystemItems.FolderLinkItem);
                    }
                    else if (folder != null)
                    {
                        if (!folder.HasInfo)
                            folder.UpdateInfo(false);
                        cpr.SourcePath = folder.DataInfo.Path;
                        cpr.Parent = folder;
                        // Only a folder recursion gets m_FSOptions; the reset at the top of the
                        // loop keeps them from leaking into the next item.
                        cpr.DestinationOptions = m_FSOptions;
                        cpr.Run();
                    }
                    else if (cp is SystemItems.PACItem)
                    {
                        // A PAC item is walked from the root path and keeps the options None set
                        // at the loop start.
                        cpr.SourcePath = TreeUtil.ROOTPAGE;
                        cpr.Parent = cp;
                        cpr.Run();
                    }
                    if (job.Cancel)
                        return null;
                }
                // Runs only once every item has been copied without cancellation; a cancelled job
                // returns before reaching it.
                cpr.DoFinish(m_destination, this.ParentWindow);
                return new Dictionary<string, string>();
            }), new object[] { m_bgJob });

            return m_bgJob.Id;
        }
    }
    
}
