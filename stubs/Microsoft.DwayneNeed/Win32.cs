// Stand-in for Microsoft.DwayneNeed (Microsoft.DwayneNeed.Win32): user32's SetWindowPos and its flags, as 017 calls
// them to put a window behind the splash screen. The call goes to user32 itself, which exists on Windows only.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.DwayneNeed.Win32
{
    public static class NativeMethods
    {
        /// <summary>Changes a window's size, position and Z order (user32 SetWindowPos).</summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, User32.SWP flags);
    }
}

namespace Microsoft.DwayneNeed.Win32.User32
{
    /// <summary>The flags of SetWindowPos that 017 uses (user32's values).</summary>
    [Flags]
    public enum SWP : uint
    {
        NOSIZE = 0x0001,
        NOMOVE = 0x0002,
        NOCOPYBITS = 0x0100,
    }
}
