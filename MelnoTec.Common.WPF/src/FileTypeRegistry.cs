/*
 * Finds the programs registered to open a file's extension and caches the result per extension.
 * GetOpenWithHandlers takes the extension from a file name and answers from a static dictionary
 * when it can. Otherwise it calls GetAppListForExt, which first asks the shell association API for
 * the extension's key and reads its Programs subkeys. If that fails, it reads several
 * HKEY_CLASSES_ROOT locations directly. All names are lower-cased, so a set holds each program
 * once regardless of case.
 */
using MelnoTec.Common;
using DevExpress.Mvvm.Native;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;

internal sealed class FileTypeRegistry
{
    internal enum AssocFlags
    {
        ShellExecClass = 1
    }

    internal enum AssocKey
    {
        InitIgnoreUnknown = 0x400
    }

    /// <summary>
    /// Returns 0 (S_OK) on success and hands back an open registry key handle for the association.
    /// </summary>
    [DllImport("shlwapi.dll")]
    private static extern int AssocQueryKey(
        AssocKey key,
        AssocFlags flags,
        string pszAssoc,
        string pszExtra,
        out IntPtr pszOut
    );

    //".ext", ["Programs"]
    private static Dictionary<string, HashSet<string>> _cachedAppNames = new Dictionary<string, HashSet<string>>();

    /// <summary>
    /// Path.GetExtension keeps the dot, so cache keys look like ".pdf". Keys are compared
    /// case-sensitively, so ".PDF" and ".pdf" are cached separately. The returned set is the cached
    /// instance itself and is shared with every later caller for that extension.
    /// </summary>
    public static HashSet<string> GetOpenWithHandlers(string fileName)
    {
        string ext = Path.GetExtension(fileName);

        // A name without an extension gets a fresh empty set, which is not cached.
        if (string.IsNullOrEmpty(ext))
        {
            return new HashSet<string>();
        }

        if (_cachedAppNames.ContainsKey(ext))
        {
            return _cachedAppNames[ext];
        }

        HashSet<string> appList = GetAppListForExt(ext);

        _cachedAppNames[ext] = appList;

        return appList;
    }

    private static HashSet<string> GetAppListForExt(string ext)
    {
        HashSet<string> appList = new HashSet<string>();

        // First search for registered 'OpenWith' application(s) via the shell association API...
        try
        {
            // On success the method returns here even if no programs were found, and the fallback
            // is skipped. If the Programs subkey is missing or reading fails, the exception is
            // swallowed and the fallback below runs.
            if (AssocQueryKey(AssocKey.InitIgnoreUnknown, AssocFlags.ShellExecClass, ext, null, out IntPtr assocKey) == 0)
            {
                RegistryKey openWithListKey = RegistryKey.FromHandle(new SafeRegistryHandle(assocKey, true));
                RegistryKey openWithProgList = openWithListKey.OpenSubKey("Programs");

                foreach (string name in openWithProgList.GetSubKeyNames())
                {
                    appList.Add(name.ToLower());
                }

                return appList;
            }
        }
        catch
        {
        }

        // Fallback to previous method to search for registered 'OpenWith' applications(s) ...
        try
        {
            // .mp3, image.jpeg, .pdf ...
            RegistryKey classesRoot = Registry.ClassesRoot;
            // Without a key for the extension under HKEY_CLASSES_ROOT nothing more can be read, so
            // the empty set is returned.
            RegistryKey extRoot = classesRoot.OpenSubKey(string.Format(@"{0}", ext));
            if (extRoot == null)
            {
                return appList;
            }
            RegistryKey openWithProgList = extRoot.OpenSubKey("Programs");
            if (openWithProgList != null)
            {
                foreach (string name in openWithProgList.GetSubKeyNames())
                {
                    appList.Add(name.ToLower());
                }
            }

            // Unescaped extensions, i.e "AcroExch.Document.DC" ...
            string fileType = extRoot.GetValue(string.Empty, string.Empty).ToString();
            // The extension key's default value names a file type, such as "AcroExch.Document.DC",
            // and that type's OpenWithList subkeys are added too.
            if (!string.IsNullOrEmpty(fileType))
            {
                openWithProgList = classesRoot.OpenSubKey(fileType + @"\OpenWithList");
                if (openWithProgList != null)
                {
                    foreach (string name in openWithProgList.GetSubKeyNames())
                    {
                        appList.Add(name.ToLower());
                    }
                }
            }

            openWithProgList = classesRoot.OpenSubKey(@"SystemFileAssociations\" + ext + @"\OpenWithList");
            if (openWithProgList != null)
            {
                foreach (string name in openWithProgList.GetSubKeyNames())
                {
                    appList.Add(name.ToLower());
                }
            }

            // The 'default' is accessible via UserChoice, so add it to list
            string progId = extRoot.GetValue(@"UserChoice\Application", string.Empty).ToString();
            if (!string.IsNullOrEmpty(progId))
            {
                openWithProgList = classesRoot.OpenSubKey(@"SystemFileAssociations\" + progId + @"\OpenWithList");
                if (openWithProgList != null)
                {
                    foreach (string name in openWithProgList.GetSubKeyNames())
                    {
                        appList.Add(name.ToLower());
                    }
                }
            }
        }
        catch (Exception)
        {
            // Skip exceptions completely ...
        }

        // Any exception in the fallback ends the search, and the programs collected up to that
        // point are returned.
        return appList;
    }
}
