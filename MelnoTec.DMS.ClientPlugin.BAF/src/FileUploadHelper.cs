/*
 * Writes stream content into the document store behind a MelveVoConnection, either overwriting an
 * existing file or creating a new one. Before each write it checks the matching credential.
 * UploadFile splits the given name into folders and a file name, resolves or creates those
 * folders, and looks for a same-named file. It then asks the user, or opens a save dialog, to pick
 * the target. Its errors are logged and shown instead of thrown. ResolveFolderPath and
 * TryGetSubFolderId walk a slash or backslash path one folder at a time.
 */
using MelnoTec.DMS.ClientPlugin.BAF;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using Code = MelnoTec.Common;

internal static class FileUploadHelper
{
    /// <summary>
    /// Throws when the caller lacks ModifyContent on the file. The stream is not read in that case,
    /// and exceptions reach the caller.
    /// </summary>
    public static bool UpdateFileContent(Stream stream, string fileId, MelveVoConnection connection)
    {
        var creds = connection.GetCredentials(fileId);
        if (!creds.Contains(Credential.ModifyContent))
        {
            throw new Exception(Strings.MissingUpdateFileContentPermission);
        }

        connection.UpdateFile(fileId, stream);

        return true;
    }

    /// <summary>
    /// Split a file given by "path/path/filename.ext" into "path/path" and "filename.ext".
    /// </summary>
    /// <param name="filename">The path/filename to split.</param>
    /// <param name="filePath">The path of the splitted file.</param>
    /// <param name="fileWithoutPath">The name of the splitted file.</param>
    private static void SplitFile(string filename, out string filePath, out string fileWithoutPath)
    {
        // Example: "a/b/c.txt" gives filePath "a/b/" with its trailing separator and the name
        // "c.txt". "a/b/" gives that whole path and an empty name. "c.txt" gives an empty path. A
        // null name returns before sanitizing.
        filePath = string.Empty;
        fileWithoutPath = filename;
        if (filename == null)
        {
            return;
        }

        if (filename.Contains('/') || filename.Contains('\\'))
        {
            if (filename.EndsWith("/") || filename.EndsWith(@"\"))
            {
                filePath = filename;
                fileWithoutPath = string.Empty;
            }
            else
            {
                var lastPath = filename.Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                var endpoint = filename.LastIndexOf(lastPath);
                filePath = filename.Substring(0, endpoint);
                fileWithoutPath = lastPath;
            }
        }

        // The name part is always passed through CreateValidFileSystemName, so the caller receives
        // the sanitized form through the ref parameter of UploadFile.
        fileWithoutPath = fileWithoutPath.CreateValidFileSystemName();
    }

    /// <summary>
    /// Creates a new file in the default location.
    /// </summary>
    /// <param name="stream">The content of the file.</param>
    /// <param name="filename">Name of the file.</param>
    /// <param name="connection">The connection to use</param>
    /// <param name="fileId">Resulting file id.</param>
    /// <returns>Always true.</returns>
    public static bool CreateNewFile(Stream stream, string filename, MelveVoConnection connection, out string fileId)
    {
        // The parent folder id comes from StringResolver for a fixed key. The new file's id is
        // returned through fileId, and failures propagate as exceptions.
        var parent = StringResolver.GetString(-1710208081);

        fileId = connection.CreateFile(parent, filename, stream);
        return true;
    }

    public static bool UploadFile(IParentWindow sender, Stream input, string path, ref string fileName, string link, MelveVoConnection connection, bool forceSaveDialog, bool skipConfirmation, out string newId)
    {
        newId = null;

        try
        {
            FileSystemEntry folderEntry = null;
            FolderInfo folder = null;
            var saveToAssociatedFile = false;
            string objectId;

            // fileName is a ref parameter, so the caller sees the sanitized name, or the one
            // chosen in the dialog.
            SplitFile(fileName, out var filePathFromFileName, out fileName);

            // With no explicit target folder but folders inside the name, resolution starts from
            // Constants.Escaping.
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(filePathFromFileName))
            {
                path = MelnoTec.DMS.ClientPlugin.BAF.Configuration.Constants.Escaping;
            }

            if (!string.IsNullOrEmpty(path))
            {
                // full path
                if (!string.IsNullOrEmpty(filePathFromFileName))
                {
                    // Missing folders are created, because createIfMissing is true. The resolved
                    // id replaces path, so the lookup below uses it as a folder id.
                    path = connection.ResolveFolderPath(path, filePathFromFileName, true);
                }

                folder = connection.GetFolders(new string[] { path }).FirstOrDefault();
                // When the folder cannot be found, folder stays null, which forces the save dialog
                // below. A found folder becomes the dialog's starting location.
                if (folder is not null)
                {
                    // path exists (even if not newly created)
                    link = DMSLinkHelper.CreateLink(connection, folder.Id);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        var childs = connection.GetChildEntries(path, FileSystemEntryType.File)
                            ?.Entries;
                        if (childs != null && childs.Length > 0)
                        {
                            // check if there is already a file with the given filename in the folder
                            var inputNameLower = fileName.ToLower();

                            folderEntry = childs.FirstOrDefault(e => e.Name.ToLower().Equals(inputNameLower));

                            if (folderEntry != null)
                            {
                                link = DMSLinkHelper.CreateLink(connection, folderEntry?.Id);
                            }
                        }
                    }
                }
            }

            // skipConfirmation overwrites a matching file without asking. With no match, objectId
            // stays null and a new file is created.
            if (skipConfirmation)
            {
                saveToAssociatedFile = true;
            }
            else if (!forceSaveDialog && folderEntry != null)
            {
                var result = ShowMessageBox(
                    sender, string.Format(Strings.SaveToAssociatedFile, folderEntry.Name), Strings.Confirmation, MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }

                // Yes overwrites the match. No leaves saveToAssociatedFile false, so the dialog
                // below opens. Cancel aborts with false.
                saveToAssociatedFile = result == MessageBoxResult.Yes;
            }

            objectId = folderEntry?.Id;

            // The dialog opens when it is forced, when the user declined to overwrite, when the
            // folder was not found, or when no file name is left.
            if (forceSaveDialog || (folderEntry != null && !saveToAssociatedFile) || folder == null || string.IsNullOrEmpty(fileName))
            {
                string[] allowedExtensions = null;

                if (!string.IsNullOrEmpty(fileName))
                {
                    var extension = Path.GetExtension(fileName);
                    if (!string.IsNullOrEmpty(extension))
                    {
                        // The dialog is limited to the name's own extension in lower case, for
                        // example ".pdf" for "Report.PDF".
                        allowedExtensions = [extension.ToLowerInvariant()];
                    }
                }

                var dialogResult = MelveVoHolder.GetMelveVo().SaveFile(new SaveFileRequest
                {
                    RootConnection = connection.URI.ToString(),
                    InitialDirectory = link,
                    InitialFilename = fileName,
                    AllowedExtensions = allowedExtensions,
                    ParentWindow = sender,
                });

                if (!dialogResult.Cancelled)
                {
                    path = dialogResult.ParentDirectoryId;
                    fileName = dialogResult.Filename;
                    // ExistingFileId is set when the user picked an existing file, which sends
                    // control to the overwrite branch below. Otherwise a new file is created in
                    // ParentDirectoryId.
                    objectId = dialogResult.ExistingFileId;
                }
                else
                {
                    return false;
                }
            }

            // Overwriting needs ModifyContent on the file itself. Creating needs AddChildNode on
            // the parent folder id held in path.
            if (objectId != null)
            {
                var creds = connection.GetCredentials(objectId);
                if (!creds.Contains(Credential.ModifyContent))
                {
                    throw new Exception(Strings.MissingUpdateFileContentPermission);
                }

                connection.UpdateFile(objectId, input);
                newId = objectId;
            }
            else
            {
                var creds = connection.GetCredentials(path);
                if (!creds.Contains(Credential.AddChildNode))
                {
                    throw new Exception(Strings.MissingAddDocumentPermission);
                }

                newId = connection.CreateFile(path, fileName, input);
            }

            return true;
        }
        catch (Exception ex)
        {
            Code.Logging.WriteException(ex);
            ShowMessageBox(
                sender, ex.Message, Strings.ErrorSavingTheFile, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// A sender that implements IMessageBoxService shows the box itself. Otherwise the shared WPF
    /// helper is used with the sender as owner element, or null when the sender is not a
    /// FrameworkElement.
    /// </summary>
    internal static MessageBoxResult ShowMessageBox(IParentWindow sender, string message, string title, MessageBoxButton buttons, MessageBoxImage icon)
    {
        if (sender is IMessageBoxService mbService)
        {
            return mbService.Show(message, title, buttons, icon);
        }

        return Code.WPF.Message.ShowMessageBox(sender as FrameworkElement, message, title, buttons, icon);
    }

    /// <summary>
    /// Walks the segments from parentId and returns the id of the deepest folder reached. Empty
    /// segments are dropped. Example: with "a\b", where a exists and b is missing, and
    /// createIfMissing false, the id of a is returned.
    /// </summary>
    public static string ResolveFolderPath(this MelveVoConnection connection, string parentId, string path, bool createIfMissing)
    {
        var result = parentId;

        if (string.IsNullOrEmpty(path))
        {
            return result;
        }

        var subFolders = path.Split(
            ["/", @"\"],
            StringSplitOptions.RemoveEmptyEntries);

        foreach (var subFolder in subFolders)
        {
            var newFolderId = connection.TryGetSubFolderId(result, subFolder, createIfMissing);
            if (newFolderId == null)
            {
                return result;
            }

            result = newFolderId;
        }

        return result;
    }

    /// <summary>
    /// A segment that sanitizes to blank returns parentId, so the walk stays in place. A missing
    /// folder is created under its sanitized name when allowed. Otherwise the result is null.
    /// </summary>
    private static string TryGetSubFolderId(this MelveVoConnection connection, string parentId, string path, bool createIfMissing)
    {
        var folder = path;

        folder = folder.CreateValidFileSystemName();

        if (string.IsNullOrWhiteSpace(folder))
        {
            return parentId;
        }

        var subFolder = connection.GetChildEntries(parentId, FileSystemEntryType.Folder).Entries
                            .FirstOrDefault(f => f.Name.ToLower() == folder.ToLower());

        if (subFolder == null && createIfMissing)
        {
            var folderValue = new FolderInfo { Name = folder };
            return connection.CreateFolder(parentId, folderValue);
        }

        return subFolder?.Id;
    }
}
