/*
 * Declares Win32 entry points for reading a module's resources, fetching shell file icons through
 * image lists, destroying icons and finding the thread's active window. Every import skips the
 * runtime's unmanaged-code security stack walk, and the kernel32 ones set SetLastError so
 * Marshal.GetLastWin32Error reports their failures.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal static class NativeMethods
{
    /// <summary>
    /// Returns IntPtr.Zero on failure. The module must stay loaded while pointers from LockResource
    /// are used, then be released with FreeLibrary.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LoadLibraryEx", CharSet = CharSet.Unicode, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

    /// <summary>
    /// Calls the callback once per resource name of the type; the delegate must stay referenced
    /// until the call returns.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "EnumResourceNames", CharSet = CharSet.Unicode, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern bool EnumResourceNames(IntPtr hModule, IntPtr lpszType, EnumResourceNameProc lpEnumFunc, IntPtr lParam);

    [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern bool FreeLibrary(IntPtr hLibModule);

    [DllImport("kernel32.dll", EntryPoint = "FindResource", CharSet = CharSet.Unicode, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern IntPtr FindResource(IntPtr hModule, IntPtr lpName, IntPtr lpType);

    [DllImport("kernel32.dll", EntryPoint = "LoadResource", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern IntPtr LoadResource(IntPtr hModule, IntPtr hRes);

    /// <summary>
    /// Gives a pointer into the loaded module; SizeofResource gives its byte length, so copy the
    /// data before FreeLibrary.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LockResource", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern IntPtr LockResource(IntPtr hRes);

    [DllImport("kernel32.dll", EntryPoint = "SizeofResource", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint SizeofResource(IntPtr hModule, IntPtr hRes);

    /// <summary>
    /// psfi is filled in place, and cbFileInfo takes Marshal.SizeOf of ShFileInfo; a returned
    /// IconHandle must be released with DestroyIcon.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, ref ShFileInfo psfi, uint cbFileInfo, uint uFlags);

    [DllImport("shell32.dll", EntryPoint = "SHGetImageList")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SHGetImageList(int iImageList, ref Guid riid, ref IntPtr ppv);

    /// <summary>
    /// The returned icon handle belongs to the caller and is released with DestroyIcon.
    /// </summary>
    [DllImport("comctl32.dll", EntryPoint = "ImageList_GetIcon")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

    [DllImport("user32.dll", EntryPoint = "DestroyIcon", CharSet = CharSet.Auto)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern bool DestroyIcon(IntPtr hIcon);

    /// <summary>
    /// CharSet.Auto matches SHGetFileInfo's, so the struct and the call use the same character
    /// width.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct ShFileInfo
    {
        public IntPtr IconHandle;
        public int IconIndex;
        public uint Attributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string TypeName;
    }

    /// <summary>
    /// Return true to continue the enumeration or false to stop it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Unicode)]
    [SuppressUnmanagedCodeSecurity]
    internal delegate bool EnumResourceNameProc(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam);

    /// <summary>
    /// The active top-level window of this thread (the owner of a dialog that has no WPF owner).
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern IntPtr GetActiveWindow();
}
