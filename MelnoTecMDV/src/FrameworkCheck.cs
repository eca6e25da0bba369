using System;
using MelnoTec.Common;
using Microsoft.Win32;

namespace TorroNix
{
    /// <summary>Whether the program may run here: full trust, and the .NET Framework release installed.</summary>
    internal static class FrameworkCheck
    {
        /// <summary>The program runs with full trust (no legacy CAS policy restricting it).</summary>
        public static bool RunningFullTrust => AppDomain.CurrentDomain.IsFullyTrusted;

        /// <summary>
        /// The installed .NET Framework 4.x is at least the version (the "Release" value Windows keeps in
        /// HKLM\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full); versions before 4.5 count as present.
        /// </summary>
        public static bool HasFrameworkVersion(FrameworkVersion version)
        {
            int needed = MinimumRelease(version);
            if (needed == 0)
                return true;
            try
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                    return key?.GetValue("Release") is int release && release >= needed;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return false;
            }
        }

        private static int MinimumRelease(FrameworkVersion version)
        {
            switch (version)
            {
                case FrameworkVersion.Net45: return 378389;
                case FrameworkVersion.Net451: return 378675;
                case FrameworkVersion.Net452: return 379893;
                case FrameworkVersion.Net46: return 393295;
                case FrameworkVersion.Net461: return 394254;
                case FrameworkVersion.Net462: return 394802;
                case FrameworkVersion.Net47: return 460798;
                case FrameworkVersion.Net471: return 461308;
                case FrameworkVersion.Net472: return 461808;
                case FrameworkVersion.Net48: return 528040;
                case FrameworkVersion.Net481: return 533320;
                default: return 0;
            }
        }
    }
}
