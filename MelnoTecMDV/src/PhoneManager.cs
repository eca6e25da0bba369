using TorroNix.Config;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
    /// <summary>
    /// The telephone (TAPI) as the client and the plug-ins use it: the lines Windows offers, the
    /// dialling prefixes of the phone settings and outgoing calls through the TAPI dialler
    /// (tapiRequestMakeCall). Watching incoming calls is not part of it.
    /// </summary>
    internal class PhoneManager : IPhoneManager, IDisposable
    {
        private static PhoneManager s_instance;
        private readonly bool m_showNotifications;

        private PhoneManager(bool showNotifications)
        {
            m_showNotifications = showNotifications;
        }

        /// <summary>The instance of this process (made on first use when none was created).</summary>
        public static PhoneManager Instance => s_instance ??= new PhoneManager(false);

        /// <summary>Makes the instance; showNotifications: this process shows the call notifications (the notification center).</summary>
        public static void CreateInstance(bool showNotifications)
        {
            s_instance?.Dispose();
            s_instance = new PhoneManager(showNotifications);
        }

        public static void DisposeInstance()
        {
            s_instance?.Dispose();
            s_instance = null;
        }

        private static PhoneConfigGroup Config => Singleton<ConfigManager, ConfigManager>.Instance.Phone;

        /// <summary>The phone is switched on in the settings and a line is chosen.</summary>
        public bool IsEnabled => Config.Enabled.Value && !string.IsNullOrEmpty(Config.Line.Value);

        /// <summary>Call notifications are wanted (and this process shows them when it was made for that).</summary>
        public bool ShowNotifications => IsEnabled && Config.ShowNotifications.Value;

        public bool ShowsNotifications => m_showNotifications && ShowNotifications;

        public string ExtLinePrefix => Config.ExtPrefix.Value;

        public string CountryPrefix => Config.IntPhonePrefix.Value;

        public string CountryCode => Config.CountryCode.Value;

        public string AreaPrefix => "0";

        public string AreaCode => Config.AreaCode.Value;

        public string IntPhonePrefix => Config.IntPhonePrefix.Value;

        /// <summary>Dials the number through the TAPI dialler (with the outside line prefix).</summary>
        public IPhoneCall MakeCall(string number)
        {
            var call = new PhoneCall(ExtLinePrefix + number);
            int result = tapiRequestMakeCall(call.CalledId, UtilityFunctions.ApplicationProduct ?? "MelveVo", null, null);
            call.SetState(result == 0 ? CallState.Dialing : CallState.Disconnected);
            if (result != 0)
                Logging.WriteError($"tapiRequestMakeCall failed: {result}");
            else if (ShowsNotifications)
                PhoneNotifications.Instance.Dialing(call, number);
            return call;
        }

        /// <summary>The names of the telephone lines TAPI offers (empty when TAPI has none or fails).</summary>
        public string[] GetLineNames()
        {
            var names = new List<string>();
            IntPtr app = IntPtr.Zero;
            try
            {
                var parameters = new LINEINITIALIZEEXPARAMS { dwTotalSize = Marshal.SizeOf(typeof(LINEINITIALIZEEXPARAMS)), dwOptions = LINEINITIALIZEEXOPTION_USEEVENT };
                int apiVersion = TapiVersion;
                if (lineInitializeEx(out app, IntPtr.Zero, IntPtr.Zero, UtilityFunctions.ApplicationProduct ?? "MelveVo", out int devices, ref apiVersion, ref parameters) != 0)
                    return names.ToArray();
                for (int i = 0; i < devices; i++)
                {
                    if (lineNegotiateAPIVersion(app, i, 0x00010004, TapiVersion, out int version, out _) != 0)
                        continue;
                    var name = DeviceName(app, i, version);
                    if (!string.IsNullOrEmpty(name))
                        names.Add(name);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            finally
            {
                if (app != IntPtr.Zero)
                    lineShutdown(app);
            }
            return names.ToArray();
        }

        /// <summary>A line's name from its LINEDEVCAPS (the size TAPI asks for is allocated on the second try).</summary>
        private static string DeviceName(IntPtr app, int device, int version)
        {
            int size = 1024;
            for (int attempt = 0; attempt < 2; attempt++)
            {
                IntPtr caps = Marshal.AllocHGlobal(size);
                try
                {
                    for (int i = 0; i < size; i++)
                        Marshal.WriteByte(caps, i, 0);
                    Marshal.WriteInt32(caps, 0, size);
                    if (lineGetDevCaps(app, device, version, 0, caps) != 0)
                        return null;
                    int needed = Marshal.ReadInt32(caps, 4);
                    if (needed > size)
                    {
                        size = needed;
                        continue;
                    }
                    // LINEDEVCAPS: dwLineNameSize at 28, dwLineNameOffset at 32 (Unicode text)
                    int nameSize = Marshal.ReadInt32(caps, 28), nameOffset = Marshal.ReadInt32(caps, 32);
                    if (nameSize <= 0)
                        return null;
                    var bytes = new byte[nameSize];
                    Marshal.Copy(new IntPtr(caps.ToInt64() + nameOffset), bytes, 0, nameSize);
                    return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
                }
                finally
                {
                    Marshal.FreeHGlobal(caps);
                }
            }
            return null;
        }

        public void Dispose()
        {
        }

        /// <summary>A call made through the dialler: its number and the state known here.</summary>
        private sealed class PhoneCall : IPhoneCall
        {
            public PhoneCall(string number)
            {
                CalledId = number;
            }

            public event EventHandler Changed;

            public CallState State { get; private set; } = CallState.Unknown;

            public CallOrgins Orgins => CallOrgins.Outbound | CallOrgins.External;

            public string CallerId => null;

            public string CalledId { get; }

            internal void SetState(CallState state)
            {
                State = state;
                Changed?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>The dialler owns the call; it ends there.</summary>
            public void HangUp() => SetState(CallState.Disconnected);

            public void Dispose()
            {
            }
        }

        private const int TapiVersion = 0x00020000;
        private const int LINEINITIALIZEEXOPTION_USEEVENT = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct LINEINITIALIZEEXPARAMS
        {
            public int dwTotalSize, dwNeededSize, dwUsedSize, dwOptions;
            public IntPtr hEvent;
            public int dwCompletionKey;
        }

        [DllImport("tapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "lineInitializeExW")]
        private static extern int lineInitializeEx(out IntPtr lphLineApp, IntPtr hInstance, IntPtr lpfnCallback, string lpszFriendlyAppName, out int lpdwNumDevs, ref int lpdwAPIVersion, ref LINEINITIALIZEEXPARAMS lpLineInitializeExParams);

        [DllImport("tapi32.dll")]
        private static extern int lineNegotiateAPIVersion(IntPtr hLineApp, int dwDeviceID, int dwAPILowVersion, int dwAPIHighVersion, out int lpdwAPIVersion, out long lpExtensionID);

        [DllImport("tapi32.dll", EntryPoint = "lineGetDevCapsW")]
        private static extern int lineGetDevCaps(IntPtr hLineApp, int dwDeviceID, int dwAPIVersion, int dwExtVersion, IntPtr lpLineDevCaps);

        [DllImport("tapi32.dll")]
        private static extern int lineShutdown(IntPtr hLineApp);

        [DllImport("tapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "tapiRequestMakeCallW")]
        private static extern int tapiRequestMakeCall(string lpszDestAddress, string lpszAppName, string lpszCalledParty, string lpszComment);
    }
}
