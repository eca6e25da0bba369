/*
 * Finds the ProgIDs registered to open files with a given extension and caches them per extension
 * for the life of the process. GetExtensionKeys takes the extension from the file name, returns
 * the cached set when there is one, and otherwise calls GetProgIds. GetProgIds first asks the
 * shell association API for the extension's key and reads the value names under its
 * OpenWithProgIds subkey. If that call returns nonzero or throws, it reads several OpenWithProgids
 * keys under HKEY_CLASSES_ROOT directly. All names are lowercased and merged into one set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

internal sealed class FileTypeRegistry
{
    /// <summary>
    /// Only Init_IgnoreUnknown is passed below; Init_ByExeName and Open_ByExeName share the value
    /// 0x2.
    /// </summary>
    [Flags]
    private enum AssocF
    {
        None = 0,
        Init_NoRemapCLSID = 0x1,
        Init_ByExeName = 0x2,
        Open_ByExeName = 0x2,
        Init_DefaultToStar = 0x4,
        Init_DefaultToFolder = 0x8,
        NoUserSettings = 0x10,
        NoTruncate = 0x20,
        Verify = 0x40,
        RemapRunDll = 0x80,
        NoFixUps = 0x100,
        IgnoreBaseClass = 0x200,
        Init_IgnoreUnknown = 0x400,
        Init_FixedProgid = 0x800,
        IsProtocol = 0x1000,
        InitForFile = 0x2000
    }
    private enum AssocStr
    {
        Command = 1,
        Executable,
        FriendlyDocName,
        FriendlyAppName,
        NoOpen,
        ShellNewValue,
        DDECommand,
        DDEIfExec,
        DDEApplication,
        DDETopic,
        InfoTip,
        QuickTip,
        TileInfo,
        ContentType,
        DefaultIcon,
        ShellExtension,
        DropTarget,
        DelegateExecute,
        SupportedUriProtocols,
        ProgID,
        AppID,
        AppPublisher,
        AppIconReference,
        Max
    }
    [DllImport("shlwapi.dll", EntryPoint = "AssocQueryKey")]
    private static extern int AssocQueryKey(AssocF flags, AssocStr str, string pszAssoc, string? pszExtra, out nint phkeyOut);

    private static Dictionary<string, HashSet<string>> _cache = new();
    public static HashSet<string> GetExtensionKeys(string fileName)
    {
        // The extension includes the dot, so "scan.PDF" gives ".PDF". The cache key keeps that
        // case, so ".PDF" and ".pdf" are looked up and cached separately.
        string ext = Path.GetExtension(fileName);

        // A name with no extension gets a new empty set, which is not cached.
        if (string.IsNullOrEmpty(ext))
            return [];

        if (_cache.ContainsKey(ext))
            return _cache[ext];

        var progIds = GetProgIds(ext);
        // Empty results are cached as well. Callers receive the cached set itself, so registry
        // changes made after the first lookup are not seen.
        _cache[ext] = progIds;
        return progIds;
    }

    private static HashSet<string> GetProgIds(string ext)
    {
        HashSet<string> progIds = new HashSet<string>();
        try
        {
            // A zero return means success and leaves a key handle in outi; the SafeRegistryHandle
            // created with ownsHandle true takes ownership of it.
            if (AssocQueryKey(AssocF.Init_IgnoreUnknown, AssocStr.Command, ext, null, out nint outi) == 0)
            {
                RegistryKey defaultProgkey = RegistryKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(outi, true));
                var subKey = defaultProgkey.OpenSubKey(@"OpenWithProgIds");
                foreach (string name in subKey.GetValueNames())
                {
                    progIds.Add(name.ToLower());
                }
                // A successful first lookup returns here and skips every fallback lookup below.
                return progIds;
            }         
        }
        catch { }

        try
        {
            RegistryKey userChoiceKey = Registry.ClassesRoot;
            RegistryKey? userChoice = userChoiceKey.OpenSubKey(ext);
            if (userChoice == null)
                return progIds;
            RegistryKey? progIdKey = userChoice.OpenSubKey(@"OpenWithProgids");
            if (progIdKey != null)
            {
                foreach (string name in progIdKey.GetValueNames())
                {
                    progIds.Add(name.ToLower());
                }
            }

            // Reads the extension key's default value, the ProgID that the extension maps to, and
            // treats a missing value as empty; that ProgID's own OpenWithProgids names are then
            // merged in.
            string default_val = userChoice.GetValue(string.Empty, string.Empty)!.ToString()!;
            if (!string.IsNullOrEmpty(default_val))
            {
                progIdKey = userChoiceKey.OpenSubKey(default_val + @"\OpenWithProgids");
                if (progIdKey != null)
                {
                    foreach (string name in progIdKey.GetValueNames())
                    {
                        progIds.Add(name.ToLower());
                    }
                }
            }
            // Also merges the ProgIDs listed under SystemFileAssociations for the extension and,
            // below, for the name stored in the extension key's Application value.
            progIdKey = userChoiceKey.OpenSubKey(@"SystemFileAssociations\" + ext + @"\OpenWithProgids");
            if (progIdKey != null)
            {
                foreach (string name in progIdKey.GetValueNames())
                {
                    progIds.Add(name.ToLower());
                }
            }
            default_val = userChoice.GetValue("Application", string.Empty)!.ToString()!;
            if (!string.IsNullOrEmpty(default_val))
            {
                progIdKey = userChoiceKey.OpenSubKey(@"SystemFileAssociations\" + default_val + @"\OpenWithProgids");
                if (progIdKey != null)
                {
                    foreach (string name in progIdKey.GetValueNames())
                    {
                        progIds.Add(name.ToLower());
                    }
                }
            }
        }
        catch (Exception)
        {
            // nasty Winapi calls can throw nasty exceptions
        }

        return progIds;
    }
}
