/*
 * Offers scripts folder and file operations on the DMS connection of the script context's add-on.
 * The capitalized members are deprecated and log a warning naming their replacement. Path-based
 * members walk slash-separated folder names from the root folder, one segment at a time, through
 * GetOrCreateDirectory, which resolves, creates or rejects each segment. Link-based members first
 * check the link's form and then resolve it, raising a separate error when resolution fails or
 * access is missing. getRootDir and getSystemRootDir return DirectoryObject wrappers as starting
 * points for navigation.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting.DMS;
using MelnoTec.DMS.ClientPlugin.Base;
using Microsoft.ClearScript;
using System;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    public class JavaScriptDMSHelper
    {
        ScriptContext ScriptContext { get; }
        MelveVoConnection Connection { get; }

        internal JavaScriptDMSHelper(ScriptContext ctx)
        {
            ScriptContext = ctx;
            Connection = ctx.Addon.Connection;
        }

        [Obsolete]
        [ScriptMember("CreateDirectory")]
        public bool CreateDirectory(string path)
        {
            ScriptContext.WarnDeprecated("DMS.createDirectory");
            // The walk starts at the root folder id, and each segment's resulting id becomes the
            // parent for the next segment.
            string currentId = MelnoTec.DMS.App.Connect.Internal.CRED_CONSTANTS.RootFolderId;
            bool create = false;
            if (!string.IsNullOrEmpty(path))
            {
                // Both separators are accepted and empty pieces are dropped, so "/a//b\\c/" walks
                // a, then b, then c.
                foreach (var part in path.Split(new string[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    currentId = GetOrCreateDirectory(currentId, part, true, out create);
                }
            }
            // Reflects only the last segment. For "a/b" with a existing and b missing it is true.
            // A null or empty path returns false without touching the DMS, and so does a last
            // segment that sanitizes to blank.
            return create;
        }

        [Obsolete]
        [ScriptMember("Rename")]
        public void Rename(string link, string newName)
        {
            ScriptContext.WarnDeprecated("DMS.rename");
            if (!DMSHelper.IsValidDMSLink(Connection, link))
            {
                throw new Exception(tr._("{0} is not a valid DMS link.", link));
            }

            // Only the first part of the split link is used; it serves as both the lock target and
            // the entry being renamed.
            DMSHelper.SplitDMSLink(Connection, link, out var repository, out _);

            // The using block releases the lock even when RenameEntry throws.
            using (Connection.AcquireLock(repository, false, false))
            {
                Connection.RenameEntry(repository, newName);
            }
        }

        [Obsolete]
        [ScriptMember("CopyFile")]
        public string CopyFile(string fileLink, string destinationLink)
        {
            ScriptContext.WarnDeprecated("DMS.copyFile");
            if (!DMSHelper.IsValidDMSLink(Connection, fileLink))
            {
                throw new Exception(tr._("{0} is not a valid DMS link.", fileLink));
            }
            // Resolution returns null for an entry that cannot be found or is not accessible,
            // which gives the second, distinct error below.
            FileDataInfo file = DMSHelper.GetFileFromDMSLink(Connection, fileLink);

            if (file == null)
            {
                throw new Exception(tr._("{0} is not a valid DMS link or you do not have access.", fileLink));
            }

            if (!DMSHelper.IsValidDMSLink(Connection, destinationLink))
            {
                throw new Exception(tr._("{0} is not a valid DMS link.", destinationLink));
            }
            FolderInfo destination = DMSHelper.GetFolderFromDMSLink(Connection, destinationLink);

            if (destination == null)
            {
                throw new Exception(tr._("{0} is not a valid DMS link or you do not have access.", destinationLink));
            }

            // The copy keeps the source file's name; the overload below lets the caller choose the
            // name instead.
            var link = Connection.CopyEntry(file.Id, destination.Id, file.Name);

            // The id from CopyEntry is returned to the script as a DMS link rather than as a raw
            // id.
            return DMSHelper.ToValidLink(Connection, link);
        }

        [Obsolete]
        [ScriptMember("CopyFile")]
        public string CopyFile(string fileLink, string destinationLink, string destinationName)
        {
            ScriptContext.WarnDeprecated("DMS.copyFile");
            if (!DMSHelper.IsValidDMSLink(Connection, fileLink))
            {
                throw new Exception(tr._("{0} is not a valid DMS link.", fileLink));
            }
            FileDataInfo file = DMSHelper.GetFileFromDMSLink(Connection, fileLink);

            if (file == null)
            {
                throw new Exception(tr._("{0} is not a valid DMS link or you do not have access.", fileLink));
            }

            if (!DMSHelper.IsValidDMSLink(Connection, destinationLink))
            {
                throw new Exception(tr._("{0} is not a valid DMS link.", destinationLink));
            }
            FolderInfo destination = DMSHelper.GetFolderFromDMSLink(Connection, destinationLink);

            if (destination == null)
            {
                throw new Exception(tr._("{0} is not a valid DMS link or you do not have access.", destinationLink));
            }

            var link = Connection.CopyEntry(file.Id, destination.Id, destinationName);

            return DMSHelper.ToValidLink(Connection, link);
        }

        [Obsolete]
        [ScriptMember("GetParentFromFile")]
        public string GetParentFromFile(string link)
        {
            ScriptContext.WarnDeprecated("DMS.getParentFromFile");
            if (!DMSHelper.IsValidDMSLink(Connection, link))
            {
                throw new Exception(tr._("{0} is not a valid DMS link.", link));
            }
            FileDataInfo file = DMSHelper.GetFileFromDMSLink(Connection, link);

            if (file == null)
            {
                throw new Exception(tr._("{0} is not a valid DMS link or you do not have access.", link));
            }

            // The last id in the file's GuidPath is taken as its containing folder.
            var parentId = file.GuidPath.LastOrDefault();

            return DMSHelper.ToValidLink(Connection, parentId);
        }

        [Obsolete]
        [ScriptMember("GetLinkFromPath")]
        public string GetLinkFromPath(string path)
        {
            ScriptContext.WarnDeprecated("DMS.getLinkFromPath");
            string currentId = MelnoTec.DMS.App.Connect.Internal.CRED_CONSTANTS.RootFolderId;
            var parts = path.Split(new string[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
            try
            { 
                foreach (var part in parts)
                {
                    // canCreate is false, so a missing segment throws, and the catch reports it
                    // together with the whole path.
                    currentId = GetOrCreateDirectory(currentId, part, false, out var create);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw new Exception(tr._("Path is not a valid DMS link path: {0}", path));
            }
            // Returns the reached folder id as it is, without ToValidLink; an empty path yields
            // the root folder id.
            return currentId;
        }

        [Obsolete]
        [ScriptMember("PathExists")]
        public bool PathExists(string path)
        {
            ScriptContext.WarnDeprecated("DMS.pathExists");
            string currentId = MelnoTec.DMS.App.Connect.Internal.CRED_CONSTANTS.RootFolderId;
            var parts = path.Split(new string[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                foreach (var part in parts)
                {
                    currentId = GetOrCreateDirectory(currentId, part, false, out var create);
                }
            }
            catch
            {
                // Any failure, including one from the connection itself, is reported as a missing
                // path.
                return false;
            }
            return true;
        }

        private string GetOrCreateDirectory(string parent, string name, bool canCreate, out bool create)
        {
            create = false;
            // Names are sanitized first, so both the comparison and any newly created folder use
            // the sanitized form.
            name = UtilityFunctions.CreateValidFileSystemName(name);
            // A segment that sanitizes to blank is skipped by returning the parent unchanged.
            if (string.IsNullOrWhiteSpace(name))
                return parent;
            // Only folder children are considered. They are matched case-insensitively by
            // lower-casing both names, and the first match wins when several differ only by case.
            var existing = Connection.GetChildEntries(parent, FileSystemEntryType.Folder).Entries.FirstOrDefault(a => a.Name.ToLower() == name.ToLower());
            if (existing == null)
            {
                if (!canCreate)
                    throw new Exception(tr._("The specified path does not exist!"));
                var fold = new FolderInfo()
                {
                    Name = name
                };
                create = true;
                return Connection.CreateFolder(parent, fold);
            }
            return existing.Id;
        }

        [ScriptMember("getRootDir")]
        public DirectoryObject GetRootDir()
        {
            // The application's own root is preferred when it is configured and resolves to an
            // entry; otherwise the system root is used.
            if (!string.IsNullOrEmpty(ScriptContext.ApplicationRootDir))
            {
                var root = ScriptContext.Addon.Connection.GetEntries(new[] { ScriptContext.ApplicationRootDir })
                    .FirstOrDefault();
                if (root != null)
                    return new DirectoryObject(ScriptContext, root);
            }
            return GetSystemRootDir();
        }

        [ScriptMember("getSystemRootDir")]
        public DirectoryObject GetSystemRootDir()
        {
            var root = ScriptContext.Addon.Connection.GetEntries(new[] { MelnoTec.DMS.App.Connect.Internal.CRED_CONSTANTS.RootFolderId })
                .FirstOrDefault();
            return new DirectoryObject(ScriptContext, root);
        }
    }
}
