/*
 * Turns a file path or extension into a readable file type label from the Windows registry,
 * caching each result per lowercased extension. GetExtensionTypeName extracts the extension and
 * hands it to GetNameForExtension. That method tries the cache, then LoadFileTypeName, then a
 * translated generic label. LoadFileTypeName can take a friendly name from a module's string
 * resource through LoadIndirectString. Errors are logged and turned into empty or null results
 * instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace MelnoTec.Common
{
    /// <summary>enthält die Namen der Dateitypen
    /// </summary>
    public class FileTypeNames
    {
        /// <summary>
        /// Maps a lowercased extension with its dot to a label; created lazily and never cleared,
        /// so fallback labels are cached too and repeat requests skip the registry.
        /// </summary>
        private static Dictionary<string, string> types;

        /// <summary>Liest aus dem Typ den Dateityp aus
        /// </summary>
        /// <param name="file">Dateidirektive einschl. Dateinamen und -erweiterung<example>Bsp: "D://test.pdf"</example></param>
        /// <returns>gibt den Dateitypnamen zurück<example>Bsp: "PDF"</example></returns>
        public static string GetExtensionTypeName(string file)
        {
            try
            {
                // A null path gives a null extension, whose ToLower call throws; the catch logs it
                // and an empty string is returned.
                return GetNameForExtension(Path.GetExtension(file));
            }
            catch (Exception e)
            {
                Logging.WriteError("Fehler beim AusImageName - Type: " + file, e);
            }
            return string.Empty;
        }


        public static string GetNameForExtension(String extension)
        {
            if (types == null)
            {
                types = new Dictionary<string, string>();
            }

            // Lowercasing makes ".PDF" and ".pdf" share one cache entry and one registry lookup.
            extension = extension.ToLower();
            if(types.ContainsKey(extension))
            {
                return types[extension];
            }

            String fileType = LoadFileTypeName(extension);
            if(string.IsNullOrEmpty(fileType))
            {
                // Anything longer than a lone dot keeps its letters in the fallback, e.g. ".xyz"
                // formats the label with "xyz"; "" or "." get the plain generic label.
                if(extension.Length > 1)
                {
                    fileType = Translator._(@"Document/File with extension ""{0}""", extension.Substring(1));
                }
                else
                {
                    fileType = Translator._("Document/File");
                }
            }
            types.Add(extension, fileType);
            return fileType;
        }

        private static string LoadFileTypeName(String Type)
        {
            try
            {
                // The extension key's default value names a class key in the same hive, whose
                // default value is the base description.
                RegistryKey Extension = Registry.ClassesRoot.OpenSubKey(Type);
                if (Extension == null)
                {
                    return string.Empty;
                }
                if (Extension.GetValue(string.Empty) == null)
                {
                    return string.Empty;
                }
                string FileClass = Extension.GetValue(string.Empty).ToString();
                if (string.IsNullOrEmpty(FileClass))
                {
                    return string.Empty;
                }
                RegistryKey FileClassKey = Registry.ClassesRoot.OpenSubKey(FileClass);
                if (FileClassKey == null)
                {
                    return string.Empty;
                }

                // get name for filetype
                if (FileClassKey.GetValue(string.Empty) == null)
                {
                    return string.Empty;
                }
                string fileType = FileClassKey.GetValue(string.Empty).ToString();

                // try named prop first
                object mimeLabel = null;
                mimeLabel = FileClassKey.GetValue("FriendlyTypeName");
                if (mimeLabel != null)
                {
                    // A friendly name only replaces the class description when it resolves to a
                    // non-empty string.
                    string label = LoadIndirectString(mimeLabel.ToString(), FileClassKey.GetValueKind("FriendlyTypeName"));
                    if (!string.IsNullOrEmpty(label))
                    {
                        fileType = label;
                    }
                }
                return fileType;
            }
            catch (Exception e)
            {
                Logging.WriteError("Error loading file type name: " + Type, e);
            }
            return string.Empty;
        }

        private static String LoadIndirectString(string source, RegistryValueKind kind)
        {
            if ((kind != RegistryValueKind.String) && (kind != RegistryValueKind.ExpandString))
            {
                return null;
            }
            if (kind == RegistryValueKind.ExpandString)
            {
                // Variables such as %SystemRoot% in the module path must be expanded before the
                // library can be loaded.
                source = Environment.ExpandEnvironmentVariables(source);
            }
            if (!source.StartsWith("@"))
            {
                return null;
            }

            source = source.Substring(1);
            if (source.IndexOf(",") == -1)
            {
                return null;
            }

            // Expects "@module,-id": skipping two characters drops the comma and minus, so
            // "@res.dll,-1234" yields module "res.dll" and id 1234.
            string id = source.Substring(source.IndexOf(",") + 2);
            source = source.Substring(0, source.IndexOf(","));

            int resourceid = 0;
            if (!int.TryParse(id, out resourceid))
            {
                return null;
            }

            try
            {
                // Flag 2 loads the module as a data file, so its resources can be read without
                // running its code.
                IntPtr library = LoadLibraryEx(source, IntPtr.Zero, 0x00000002);
                if(library == IntPtr.Zero)
                {
                    return null;
                }
                // If LoadString fails the buffer stays empty, and the caller keeps the class
                // description.
                StringBuilder sb = new StringBuilder(256);
                LoadString(library, resourceid, sb, 255);
                FreeLibrary(library);
                return sb.ToString();
            }
            catch (Exception e)
            {
                Logging.WriteError("Error loading indirect string: " + source, e);
            }
            return null;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("User32.dll")]
        private static extern int LoadString(IntPtr hModule, int nResourceId, StringBuilder lpBuffer, int nBufferMax);

        public enum ActionType : int
        {
            NullFile = 0x00,

            Command = 0x01,

            Data = 0x02,

            FileName = 0x03
        }
    }
}
