/*
 * Holds shared settings: a UTF-8 encoding, fixed delays, two name lists decoded through
 * StringResolver during type initialization, and the per-user data folder path. It also declares
 * two fixed-layout structs for native interop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

internal sealed class AppConfig
{
    public AppConfig()
    {

    }

    public static Encoding TextEncoding = new UTF8Encoding();
    public static readonly TimeSpan ShortDelay = TimeSpan.FromSeconds(20);
    public static readonly TimeSpan LongDelay = TimeSpan.FromSeconds(60);
    public static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);
	/// <summary>
	/// Both lists are filled during type initialization, so string decoding runs before these
	/// fields are first read.
	/// </summary>
	public static readonly List<string> PrimaryNames = new List<string>(new string[] {
		StringResolver.Lookup(1067619657), StringResolver.Lookup(1067619644), StringResolver.Lookup(1067619607), StringResolver.Lookup(1067619786), StringResolver.Lookup(1067619773), StringResolver.Lookup(1067619728)
	});
	public static readonly List<string> SecondaryNames = new List<string>(new string[] { StringResolver.Lookup(1067619403), StringResolver.Lookup(1067619390), StringResolver.Lookup(1067619345), StringResolver.Lookup(1067619524), StringResolver.Lookup(1067619519) });
	public static string GetDataFolder()
    {
        // The middle folder name under the roaming application data folder comes from the
        // assembly's company attribute, or from a decoded default when the attribute is absent.
        string companyName = string.Empty;
        object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
        if (attributes.Length == 0) {
            companyName = StringResolver.Lookup(1067619474);
        }
        else {
            companyName = ((AssemblyCompanyAttribute)attributes[0]).Company;
        }

        string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Convert.ToString(Path.DirectorySeparatorChar) + companyName + Convert.ToString(Path.DirectorySeparatorChar) + StringResolver.Lookup(1067620171);

        // Errors while creating the folder are swallowed, so the returned path may not exist.
        try {
            if (Directory.Exists(path) == false) {
                Directory.CreateDirectory(path);
            }
        }
        catch (Exception) {
        }

        return path;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct NativeFlagWord
    {
        [MarshalAs(UnmanagedType.I4)]
        public UInt32 Value;
    }

    /// <summary>
    /// Size fixes the marshalled size at 272 bytes, and Name is a fixed buffer of 260 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 272)]
    public struct NativeFileInfo
    {
        [MarshalAs(UnmanagedType.I4)]
        public UInt32 Attributes;

        [MarshalAs(UnmanagedType.I8)]
        public Int64 Length;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Name;
    }
}
