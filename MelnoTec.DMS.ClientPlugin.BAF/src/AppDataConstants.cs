/*
 * Holds shared constants for the plugin: a UTF-8 encoding, four timeout spans, two fixed name
 * lists, two structs with explicit native layouts, and a helper that builds a per-user application
 * data folder and creates it if needed. The name lists are filled through StringResolver when the
 * class's static fields are first initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

internal sealed class AppDataConstants
{
    public static Encoding Utf8 = new UTF8Encoding();
    /// <summary>
    /// The four preset timeouts are, in ascending order, 10 s (Brief), 20 s (Short), 30 s (Medium)
    /// and 60 s (Long).
    /// </summary>
    public static readonly TimeSpan ShortTimeout = TimeSpan.FromSeconds(20d);
    public static readonly TimeSpan LongTimeout = TimeSpan.FromSeconds(60d);
    public static readonly TimeSpan BriefTimeout = TimeSpan.FromSeconds(10d);
    public static readonly TimeSpan MediumTimeout = TimeSpan.FromSeconds(30d);

    /// <summary>
    /// Six entries, each resolved from a numeric key by StringResolver; SecondaryNameList below
    /// holds five.
    /// </summary>
    public static readonly List<string> PrimaryNameList = new List<string>()
    {
        StringResolver.GetString(-1710201092),
        StringResolver.GetString(-1710201143),
        StringResolver.GetString(-1710201182),
        StringResolver.GetString(-1710201217),
        StringResolver.GetString(-1710201272),
        StringResolver.GetString(-1710201307)
    };

    public static readonly List<string> SecondaryNameList = new List<string>()
    {
        StringResolver.GetString(-1710200834),
        StringResolver.GetString(-1710200885),
        StringResolver.GetString(-1710200924),
        StringResolver.GetString(-1710200975),
        StringResolver.GetString(-1710201014)
    };

    public static string GetAppDataFolder()
    {
        // The path is ApplicationData, then the assembly's company name (or a resolved fallback
        // when no AssemblyCompanyAttribute is present), then a fixed resolved subfolder, giving
        // for example <roaming>\<company>\<subfolder>.
        string company = string.Empty;
        object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
        if (attributes.Length == 0)
            company = StringResolver.GetString(-1710201049);
        else
            company = ((AssemblyCompanyAttribute)attributes[0]).Company;

        string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        folder = folder + Path.DirectorySeparatorChar.ToString() + company;
        folder = folder + Path.DirectorySeparatorChar.ToString() + StringResolver.GetString(-1710210180);
        // Creation errors are swallowed, so the path is returned even when the folder could not be
        // created, and callers must cope with a missing directory.
        try
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }
        catch (Exception)
        {
        }
        return folder;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct NativeUInt32Holder
    {
        [MarshalAs(UnmanagedType.I4)]
        public uint Value;
    }

    [StructLayout(LayoutKind.Sequential, Size = 272)]
    public struct NativeFileBuffer
    {
        [MarshalAs(UnmanagedType.I4)]
        public uint Flags;
        [MarshalAs(UnmanagedType.I8)]
        public long Size;
        /// <summary>
        /// Marshalled inline as a fixed buffer of 260 characters rather than as a pointer to a
        /// string.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string FileName;
    }
}
