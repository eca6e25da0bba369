/*
 * Queries the running Windows version through ntdll's RtlGetVersion and RtlVerifyVersionInfo. A
 * version check fills an OsVersionInfo with the minimum values and builds a condition mask with
 * VerSetConditionMask that marks each compared field as greater-or-equal. RtlVerifyVersionInfo
 * then compares all marked fields at once, and a zero status means the check passed. The Windows
 * 10 and 11 checks split a packed 16-bit version into major and minor with Hi8 and Lo8.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace MelnoTec.Common
{
    /// <summary>
    /// Helper class to get windows version (works for all supported windows version independent from compatibility settings)
    /// See: https://learn.microsoft.com/en-us/windows/win32/sysinfo/targeting-your-application-at-windows-8-1#version-helper-functions
    /// </summary>
    public static class OSVersionHelper
    {
        /// <summary>
        /// Mirrors the native OSVERSIONINFOEXW layout. The native side reads fields by offset, so
        /// their order and sizes must stay as they are, and Unicode marshaling makes CsdVersion a
        /// fixed run of 128 wide characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct OsVersionInfo
        {
            internal uint Size;
            internal uint MajorVersion;
            internal uint MinorVersion;
            internal uint BuildNumber;
            internal uint PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CsdVersion;
            internal ushort ServicePackMajor;
            internal ushort ServicePackMinor;
            internal ushort SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }

        /// <summary>
        /// Returns a new mask rather than changing its argument, so each call's result must be
        /// assigned back.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern ulong VerSetConditionMask(ulong conditionMask, uint typeMask, byte condition);


        [DllImport("ntdll.dll")]
        static extern int RtlGetVersion(ref OsVersionInfo lpVersionInformation);

        [DllImport("ntdll.dll")]
        static extern int RtlVerifyVersionInfo([In] ref OsVersionInfo VersionInfo, uint TypeMask, ulong ConditionMask);

        /// <summary>
        /// Checks if operation system is the given version or newer
        /// </summary>
        public static bool IsWindowsVersionOrGreater(uint majorVersion, uint minorVersion, ushort servicePackMajor = 0, uint buildNumber = 0)
        {
            // Size must be set before the native call so that the structure is read as the
            // extended form.
            var versionInfo = new OsVersionInfo()
            {
                Size = (uint)Marshal.SizeOf(typeof(OsVersionInfo)),
                MajorVersion = majorVersion,
                MinorVersion = minorVersion,
                ServicePackMajor = servicePackMajor,
                BuildNumber = buildNumber
            };

            // Every field named in typeMask gets a greater-or-equal condition in conditionMask,
            // and the two masks are built together.
            var conditionMask = 0UL;
            const byte VER_GREATER_EQUAL = 3;
            const uint VER_MAJORVERSION = 0x0000002;
            const uint VER_MINORVERSION = 0x0000001;
            const uint VER_SERVICEPACKMAJOR = 0x00000020;
            const uint VER_BUILDNUMBER = 0x0000004;

            conditionMask = VerSetConditionMask(conditionMask, VER_MAJORVERSION, VER_GREATER_EQUAL);
            conditionMask = VerSetConditionMask(conditionMask, VER_MINORVERSION, VER_GREATER_EQUAL);
            conditionMask = VerSetConditionMask(conditionMask, VER_SERVICEPACKMAJOR, VER_GREATER_EQUAL);

            uint typeMask = VER_MAJORVERSION | VER_MINORVERSION | VER_SERVICEPACKMAJOR;
            // The build number is compared only when it is positive, so the default 0 leaves it
            // out of the check.
            if (buildNumber > 0)
            {
                conditionMask = VerSetConditionMask(conditionMask, VER_BUILDNUMBER, VER_GREATER_EQUAL);
                typeMask |= VER_BUILDNUMBER;
            }

            var result = RtlVerifyVersionInfo(ref versionInfo, typeMask, conditionMask);
            // Zero is the NT success status; a failed comparison returns a nonzero status, which
            // yields false.
            return result == 0;
        }

        /// <summary>
        /// Checks if operation system is a windows server
        /// </summary>
        public static bool IsWindowsServer()
        {
            const ulong VER_NT_WORKSTATION = 0x0000001;
            const uint VER_PRODUCT_TYPE = 0x0000080;

            var versionInfo = new OsVersionInfo()
            {
                Size = (uint)Marshal.SizeOf(typeof(OsVersionInfo)),
                ProductType = (byte)VER_NT_WORKSTATION
            };

            // Checks whether the product type matches workstation. A nonzero status means it does
            // not match, and that is reported as a server.
            var conditionMask = VerSetConditionMask(0, VER_PRODUCT_TYPE, (byte)VER_NT_WORKSTATION);
            var result = RtlVerifyVersionInfo(ref versionInfo, VER_PRODUCT_TYPE, conditionMask);
            return result != 0;
        }

        /// <summary>
        /// Gets the build number of the windows version
        /// </summary>
        /// <exception cref="Win32Exception">Error in Win32 API call</exception>
        public static int GetWindowsBuildNumber()
        {
            var windowsOSVersionInfo = new OsVersionInfo()
            {
                Size = (uint)Marshal.SizeOf(typeof(OsVersionInfo))
            };
            // A nonzero status from RtlGetVersion becomes a Win32Exception instead of a zero build
            // number.
            if (RtlGetVersion(ref windowsOSVersionInfo) == 0)
                return (int)windowsOSVersionInfo.BuildNumber;
            else
                throw new Win32Exception("Error in API call RtlGetVersion");
        }

        /// <summary>
        /// Low byte of a packed version; for 0x0A00 it gives 0.
        /// </summary>
        static byte Lo8(ushort a)
        {
            return (byte)a;
        }

        /// <summary>
        /// High byte of a packed version; for 0x0A00 it gives 0x0A, which is 10.
        /// </summary>
        static byte Hi8(ushort a)
        {
            return (byte)(a >> 8);
        }

        /// <summary>
        /// Checks if windows version is newer or equal to windows 10
        /// </summary>
        public static bool IsWindows10OrGreater()
        {
            const ushort _WIN32_WINNT_WIN10 = 0x0A00;
            // Requires major version 10 or higher, minor 0 or higher and service pack 0 or higher,
            // with no build check.
            return IsWindowsVersionOrGreater(Hi8(_WIN32_WINNT_WIN10), Lo8(_WIN32_WINNT_WIN10), 0);
        }

        /// <summary>
        /// Checks if windows version is newer or equal to windows 11
        /// </summary>
        public static bool IsWindows11OrGreater()
		{
            const ushort _WIN32_WINNT_WIN10 = 0x0A00;
            // Differs from IsWindows10OrGreater only by the build floor of 22000, because the
            // major and minor pair is the same 10.0.
            return IsWindowsVersionOrGreater(Hi8(_WIN32_WINNT_WIN10), Lo8(_WIN32_WINNT_WIN10), 0, 22000);
        }
    }
}
