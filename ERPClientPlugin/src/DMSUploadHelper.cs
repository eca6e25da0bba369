/*
 * Uploads a stream into the DMS or picks where it should go, deciding the target from a parent
 * folder, an optional nested path in the file name, a case-insensitive lookup of a same-named
 * file, an overwrite question and, when still unclear, the save dialog. UploadFromStreamDirect
 * writes the data: it updates an existing file after checking the Write right, or creates a new
 * one after checking the NewSubFolder right on the folder. PickFileForSaving makes the same choice
 * but writes nothing and returns a link instead. Both log and show every exception through
 * ShowMessage and report failure as false or null rather than rethrowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using static MelnoTec.Common.UtilityFunctions;
using IParentWindow = MelnoTec.DMS.ClientPlugin.API.IParentWindow;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Stateless helpers: every method takes the connection it works on, and nothing is kept
    /// between calls.
    /// </summary>
    internal static class DMSUploadHelper
    {
        /// <summary>
        /// Returns true whenever no exception occurs; a missing Write right throws rather than
        /// returning false, so callers must catch to see failure.
        /// </summary>
        public static bool UpdateFile(Stream str, string fileID, MelveVoConnection connection)
        {
            // Check for "Allow to write" rights before saving!
            MelnoTec.DMS.App.Connect.Credential[] cred = connection.GetCredentials(fileID);

            if (!cred.Contains(MelnoTec.DMS.App.Connect.Credential.Write))
                throw new Exception("CredentialsWriteMissing");

            connection.UpdateFile(fileID, str);
            return true;
        }

        /// <summary>
        /// Splits at the last slash or backslash, e.g. "a/b\c.txt" gives folder "a/b\" and filename
        /// "c.txt". A name ending in a separator is all folder with an empty filename, and a name
        /// without separators stays whole as filename with an empty folder. A null name leaves
        /// filename null and folder empty and skips the sanitizing step.
        /// </summary>
        private static void splitFolderAndFilename(string save_name, out string folder, out string filename)
        {
            folder = String.Empty;
            filename = save_name;

            // check if save_name is a full path
            if (save_name != null)
            {
                if (save_name.Contains("/") || save_name.Contains(@"\"))
                {
                    if (save_name.EndsWith(@"\") || save_name.EndsWith("/"))
                    {
                        folder = save_name;
                        filename = String.Empty;
                    }
                    else
                    {
                        string[] saveNameParts = save_name.Split('/', '\\');
                        string last_part = saveNameParts.LastOrDefault();
                        // last_part is the suffix after the last separator, so its last occurrence
                        // starts exactly there and the folder keeps its trailing separator.
                        int pos = save_name.LastIndexOf(last_part);

                        folder = save_name.Substring(0, pos);
                        filename = last_part;
                    }
                }


                // replace invalid characters in filename
                filename = UtilityFunctions.CreateValidFileSystemName(filename);
            }
        }

        /// <summary>
        /// Copies the Automatic_Versions setting into the property's options as CreateVersion,
        /// written as bool text ("True" or "False"). Without the key the options are left
        /// untouched, not even created.
        /// </summary>
        public static void SetCreateVersion(Dictionary<string, string> cfgDict, ERPEntityPropertyBase prop)
        {
            if (cfgDict.ContainsKey("Automatic_Versions"))
            {
                bool autoVersion = cfgDict["Automatic_Versions"].ToBool();
                if (prop.Options == null) prop.Options = new Dictionary<string, string>();

                prop.Options["CreateVersion"] = autoVersion.ToString();
            }
        }

        /// <summary>
        /// The start of a document field's value while its file is still to be created: the link
        /// of a new entry, "\\parentId|filename" (DMSHelper.CreateDMSLink with isNew).
        /// </summary>
        public const string DMSLinkToUploadTemporaryFile = @"\\";

        /// <summary>
        /// True unless the connection's Infos list contains the NO_SERVER_TEMP_FILES marker.
        /// </summary>
        public static bool IsTempUploadSupported(MelveVoConnection connection)
        {
            // Tempfiles only supported for MelveVo >= 11.0 Services!
            return (!connection.Configuration.Infos.Contains(DMSConnection.NO_SERVER_TEMP_FILES));
        }

        public static bool UploadFromStream(Stream str, string fileName, MelveVoConnection connection, out string fileId)
        {
            string tempDirId = "@TEMP";

            fileId = connection.CreateFile(tempDirId, fileName, str);

            return true;
        }

        /// <summary>
        /// fileName is ref because the caller gets back the sanitized name or the one chosen in the
        /// dialog. initialLink is passed by value, so its changes only seed the dialog's start
        /// location.
        /// </summary>
        public static bool UploadFromStreamDirect(IParentWindow pwin, Stream str, string parentId, ref string fileName, string initialLink, MelveVoConnection connection, bool alwaysAsk, bool alwaysOverride, out string fileId)
        {
            fileId = null;
            try
            {
                MelnoTec.DMS.App.Connect.FileSystemEntry existingFile = null;
                MelnoTec.DMS.App.Connect.FolderInfo parentFolder = null;
                bool doOverwriteFile = false;

                // check for nested folders
                splitFolderAndFilename(fileName, out string folder, out fileName);

                // With a folder part but no parent id, the folder path is resolved below the id
                // "\\".
                if (string.IsNullOrEmpty(parentId) && !string.IsNullOrEmpty(folder))
                    parentId = @"\\";

                if (!string.IsNullOrEmpty(parentId))
                {
                    // Missing folders are created along the way, and parentId then points at the
                    // innermost folder found or created.
                    if (!string.IsNullOrEmpty(folder))
                        parentId = connection.GetOrCreateDirectory(parentId, folder);

                    // A parentId that names no folder leaves parentFolder null, which later forces
                    // the save dialog.
                    parentFolder = connection.GetFolders(parentId).FirstOrDefault();

                    if (parentFolder != null)
                    {
                        // remember last used folder
                        initialLink = DMSLinkHelper.CreateLink(connection, parentFolder.Id);

                        // now check, if the file already exists
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            App.Connect.EntriesResult resultEntries =
                                connection.GetChildEntries(parentId, App.Connect.FileSystemEntryType.File);

                            if ((resultEntries != null) && (resultEntries.Entries != null) &&
                                (resultEntries.Entries.Length > 0))
                            {
                                // DMS is not case sensitive, so make comparison case insensitive
                                string fileNameToSearch = fileName.ToLower();
                                // Both sides are lowercased with the current culture, and the
                                // first match wins.
                                existingFile = resultEntries.Entries.FirstOrDefault(e => e.Name.ToLower().Equals(fileNameToSearch));

                                if (existingFile != null)
                                {
                                    // Points the dialog's start link at the existing file instead
                                    // of its folder.
                                    initialLink = DMSLinkHelper.CreateLink(connection, existingFile?.Id);
                                }
                            }
                        }
                    }
                }

                // first, ask if file should be overridden with existing file. depending on parameters
                if (alwaysOverride)
                {
                    // With no existing file this flag changes nothing, because a new file is
                    // created either way.
                    doOverwriteFile = true;
                }
                else if (!alwaysAsk && (existingFile != null))
                {
                    // Asked only when alwaysAsk is false and a same-named file exists: Yes
                    // overwrites, No falls through to the save dialog, and Cancel aborts with
                    // false.
                    var result = ShowMessage(pwin, tr._("OverwriteExistingChoice", existingFile.Name), tr._("Overwrite"), MessageBoxButton.YesNoCancel, MessageBoxImage.Information);

                    if (result == MessageBoxResult.Cancel) return false;

                    if (result == MessageBoxResult.Yes)
                        doOverwriteFile = true;
                    else
                        doOverwriteFile = false;
                }

                // file exists and should be overwritten?
                string existingFileId = existingFile?.Id;

                // save new file to dms
                if (alwaysAsk || (existingFile != null && !doOverwriteFile) || (parentFolder == null || string.IsNullOrEmpty(fileName)))
                {
                    // we use the fileName as file extension filter
                    string[] allowedExts = null;
                    // The current name's extension, lowercased, becomes the only allowed one, e.g.
                    // "Report.PDF" gives ".pdf"; with no name or no extension the dialog gets null
                    // and no filter.
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        var ext = Path.GetExtension(fileName);
                        if (!string.IsNullOrEmpty(ext))
                        {
                            allowedExts = new[] { ext.ToLowerInvariant() };
                        }
                    }

                    // dlg to get parent folder or filename from user
                    var saveResult = Helper.MelveVo.SaveFile(new SaveFileRequest()
                    {
                        RootConnection = connection.URI.ToString(),
                        InitialDirectory = initialLink,
                        InitialFilename = fileName,
                        AllowedExtensions = allowedExts,
                        ParentWindow = pwin
                    });

                    // The dialog's choice replaces folder, name and existing-file id, so the write
                    // below follows the user's pick rather than the earlier lookup.
                    if (!saveResult.Cancelled)
                    {
                        parentId = saveResult.ParentDirectoryId; fileName = saveResult.Filename; existingFileId = saveResult.ExistingFileId;
                    }
                    else
                    { 
                        return false;
                    }
                }

                // A non-null id means overwrite: it comes from the lookup when the user agreed or
                // alwaysOverride was set, or from the dialog when the user picked an existing
                // file.
                if (existingFileId != null)
                {
                    // Check for "Allow to write" rights before saving!
                    App.Connect.Credential[] cred = connection.GetCredentials(existingFileId);

                    // The check runs before the write, so a missing right ends as an error message
                    // and false with the file unchanged.
                    if (!cred.Contains(MelnoTec.DMS.App.Connect.Credential.Write))
                        throw new Exception("CredentialsWriteMissing");

                    connection.UpdateFile(existingFileId, str);

                    fileId = existingFileId;
                }
                else
                {
                    // Check for "New Sub Folder" rights before saving new file!
                    App.Connect.Credential[] cred = connection.GetCredentials(parentId);

                    // Creating a file requires the NewSubFolder right on the target folder, not
                    // Write.
                    if (!cred.Contains(MelnoTec.DMS.App.Connect.Credential.NewSubFolder))
                        throw new Exception("CredentialsNewSubfolderMissing");

                    fileId = connection.CreateFile(parentId, fileName, str);
                }

                return true;
            }
            catch (Exception e)
            {
                // Every failure, including the credential exceptions above, is logged and its
                // message text shown, and the caller only sees false.
                Logging.WriteException(e);
                ShowMessage(pwin, e.Message, tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Uses the parent's own message service when it implements IMessageBoxService, and
        /// otherwise a message box owned by the parent as a FrameworkElement; the as-cast yields
        /// null when it is neither.
        /// </summary>
        internal static MessageBoxResult ShowMessage(IParentWindow parent, string message, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var msgSrv = parent as IMessageBoxService;
            if (msgSrv != null)
            {
                return msgSrv.Show(message, caption, button, icon);
            }

            return Message.ShowMessageBox(parent as FrameworkElement, message, caption, button, icon);
        }

        /// <summary>
        /// Walks the path one segment at a time, e.g. "A/B" finds or creates A under baseDir, then
        /// B under A, and returns B's id. Empty segments are dropped by the split, and an empty
        /// name returns baseDir unchanged.
        /// </summary>
        public static string GetOrCreateDirectory(this MelveVoConnection connection, string baseDir, string name, bool createIfNotExists = true)
        {
            string resultId = baseDir;

            if (string.IsNullOrEmpty(name))
                return resultId;

            string[] pathParts = name.Split(new [] { @"/", @"\" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var singlePath in pathParts)
            {
                string result = getOrCreateFolderInternal(connection, resultId, singlePath, createIfNotExists);

                // When a segment is missing and creation is off, the walk stops and returns the
                // deepest folder reached so far instead of null.
                if (result == null)
                    return resultId;

                resultId = result;
            }

            return resultId;
        }
        
        /// <summary>
        /// A name that sanitizes to blank returns baseDir, so that segment is skipped. Folder names
        /// match case-insensitively after lowercasing.
        /// </summary>
        private static string getOrCreateFolderInternal(this MelveVoConnection connection, string baseDir, string name, bool createIfNotExists = true)
        {
            string folderName = name;

            // replace invalid characters in folder name
            folderName = UtilityFunctions.CreateValidFileSystemName(folderName);

            if (string.IsNullOrWhiteSpace(folderName))
                return baseDir;

            App.Connect.FileSystemEntry existingFolder =
                        connection.GetChildEntries(baseDir, App.Connect.FileSystemEntryType.Folder).Entries.FirstOrDefault(e => e.Name.ToLower()== folderName.ToLower());
            
            if (existingFolder == null && createIfNotExists)
            {
                // Only the name is set, and CreateFolder's return value is passed on as the new
                // folder id.
                App.Connect.FolderInfo newFolder = new App.Connect.FolderInfo() { Name = folderName };
                return connection.CreateFolder(baseDir, newFolder);
            }
            else
                return existingFolder?.Id;
        }

        /// <summary>
        /// Makes the same target choice as UploadFromStreamDirect but returns a link:
        /// "filename|fileId" to overwrite an existing file, or "\\parentId|filename" for a file
        /// still to be created. Returns null on cancel or error. Unlike the upload path, the name
        /// is neither split into folders nor sanitized here.
        /// </summary>
        public static string PickFileForSaving(IParentWindow pwin, string parentId, string fileName, string initialLink, MelveVoConnection connection, bool alwaysAsk)
        {
            try
            {
                MelnoTec.DMS.App.Connect.FileSystemEntry existingFile = null;
                MelnoTec.DMS.App.Connect.FolderInfo parentFolder = null;
                bool doOverwriteFile = false;

                if (!string.IsNullOrEmpty(parentId))
                {
                    parentFolder = connection.GetFolders(parentId).FirstOrDefault();

                    if (parentFolder != null && !string.IsNullOrEmpty(fileName))
                    {
                        // remember last used folder
                        initialLink = DMSLinkHelper.CreateLink(connection, parentFolder.Id);

                        // now check, if the file already exists
                        App.Connect.EntriesResult resultEntries =
                            connection.GetChildEntries(parentId, App.Connect.FileSystemEntryType.File);

                        if ((resultEntries != null) && (resultEntries.Entries != null) &&
                            (resultEntries.Entries.Length > 0))
                        {
                            // Invariant-culture, case-insensitive comparison, and the first match
                            // wins.
                            existingFile = resultEntries.Entries.FirstOrDefault(e => string.Equals(e.Name, fileName, StringComparison.InvariantCultureIgnoreCase));
                            if (existingFile != null)
                            {
                                initialLink = DMSLinkHelper.CreateLink(connection, existingFile?.Id);
                            }
                        }
                    }
                }

                // first, ask if file should be overridden with existing file. depending on parameters
                if (!alwaysAsk && (existingFile != null))
                {
                    // Yes keeps the existing file as target, No opens the dialog, and Cancel
                    // returns null.
                    var result = ShowMessage(pwin, tr._("OverwriteExistingChoice", existingFile.Name), tr._("Overwrite"), MessageBoxButton.YesNoCancel, MessageBoxImage.Information);

                    if (result == MessageBoxResult.Cancel) return null;

                    if (result == MessageBoxResult.Yes)
                        doOverwriteFile = true;
                    else
                        doOverwriteFile = false;
                }

                // file exists and should be overwritten?
                string existingFileId = existingFile?.Id;

                // save new file to dms
                if (alwaysAsk || ((existingFile != null || parentFolder == null || string.IsNullOrEmpty(fileName)) && doOverwriteFile == false))
                {
                    // we use the fileName as file extension filter
                    string[] allowedExts = null;
                    // The same single-extension filter as in the upload path.
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        var ext = Path.GetExtension(fileName);
                        if (!string.IsNullOrEmpty(ext))
                        {
                            allowedExts = new[] { ext.ToLowerInvariant() };
                        }
                    }

                    // dlg to get parent folder or filename from user
                    var saveResult = Helper.MelveVo.SaveFile(new SaveFileRequest()
                    {
                        RootConnection = connection.URI.ToString(),
                        InitialDirectory = initialLink,
                        InitialFilename = fileName,
                        AllowedExtensions = allowedExts,
                        ParentWindow = pwin
                    });

                    if (!saveResult.Cancelled)
                    {
                        parentId = saveResult.ParentDirectoryId; fileName = saveResult.Filename; existingFileId = saveResult.ExistingFileId;
                    }
                    else
                    {
                        return null;
                    }
                }

                // For an overwrite target the Write right is checked now, so a link is only
                // returned if the user may change that file at this point.
                if (existingFileId != null)
                {
                    // Check for "Allow to write" rights before saving!
                    App.Connect.Credential[] cred = connection.GetCredentials(existingFileId);
                    if (!cred.Contains(MelnoTec.DMS.App.Connect.Credential.Write))
                        throw new Exception("CredentialsWriteMissing");

                    // E.g. name "a.pdf" and id "42" give "a.pdf|42", which DMSHelper.GetLinkParts
                    // splits at the last '|' into name and link.
                    return DMSHelper.CreateDMSLink(connection, existingFileId, fileName);
                }

                // Check for "New Sub Folder" rights before saving new file!
                App.Connect.Credential[] parentCredentials = connection.GetCredentials(parentId);
                if (!parentCredentials.Contains(MelnoTec.DMS.App.Connect.Credential.NewSubFolder))
                    throw new Exception("CredentialsNewSubfolderMissing");

                // E.g. parent "7" and "a.pdf" give "\\7|a.pdf"; for this form GetLinkParts reads
                // the name after the first '|' and yields no link.
                return DMSHelper.CreateDMSLink(connection, parentId, fileName, true);
            }
            catch (Exception e)
            {
                // null tells the caller that nothing was picked, whether the user cancelled or an
                // error was shown.
                Logging.WriteException(e);
                ShowMessage(pwin, e.Message, tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }
    }
}
