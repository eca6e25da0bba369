using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace TorroNix
{
    /// <summary>
    /// The clipboard, read and written again a few times while another program holds it (the clipboard
    /// is then busy for a moment); a clipboard that stays busy reads as empty.
    /// </summary>
    internal static class SafeClipboard
    {
        private const int Attempts = 5;

        private static T Retry<T>(Func<T> action, T fallback)
        {
            for (int i = 0; i < Attempts; i++)
            {
                try
                {
                    return action();
                }
                catch (COMException) when (i < Attempts - 1)
                {
                    Thread.Sleep(50);
                }
                catch (Exception ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);
                    return fallback;
                }
            }
            return fallback;
        }

        public static IDataObject GetDataObject() => Retry(Clipboard.GetDataObject, null);

        public static bool ContainsData(string format) => Retry(() => Clipboard.ContainsData(format), false);

        public static string GetText() => Retry(() => Clipboard.ContainsText() ? Clipboard.GetText() : null, null);

        public static void SetText(string text) => Retry(() => { Clipboard.SetText(text ?? string.Empty); return true; }, false);

        public static void SetDataObject(object data) => Retry(() => { Clipboard.SetDataObject(data, true); return true; }, false);
    }
}
