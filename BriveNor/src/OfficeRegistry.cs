using System;
using MelnoTec.Common;
using Microsoft.Win32;

namespace BriveNor
{
    /// <summary>
    /// The per-user registration of a COM add-in with the Office programs: one key per program under
    /// Software\Microsoft\Office\&lt;program&gt;\Addins\&lt;ProgId&gt;, which makes the program load it
    /// at start (LoadBehavior 3).
    /// </summary>
    internal static class OfficeRegistry
    {
        internal const string Excel = @"Software\Microsoft\Office\Excel\Addins\";
        internal const string Word = @"Software\Microsoft\Office\Word\Addins\";
        internal const string PowerPoint = @"Software\Microsoft\Office\PowerPoint\Addins\";
        internal const string Outlook = @"Software\Microsoft\Office\Outlook\Addins\";

        /// <summary>Loaded at start of the program and connected.</summary>
        const int LoadAtStartup = 3;

        /// <param name="hostApplication">"Excel", "Word", "PowerPoint" or "Outlook".</param>
        internal static void CreateAddinKey(string hostApplication, string progId, string friendlyName, string description)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + hostApplication + @"\Addins\" + progId))
            {
                key.SetValue("LoadBehavior", LoadAtStartup, RegistryValueKind.DWord);
                key.SetValue("FriendlyName", friendlyName);
                key.SetValue("Description", description);
            }
        }

        /// <summary>Removes an add-in key (a path such as OfficeRegistry.Word + progId); a missing one is no error.</summary>
        internal static void DeleteAddinKey(string path)
        {
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
        }

        /// <summary>An error of the add-in in one program, written to the add-in's log.</summary>
        internal static void LogErrorMessage(string hostApplication, string progId, string message, Exception exception)
        {
            Logging.WriteError("{0} ({1}): {2}{3}", progId, hostApplication, message, exception?.Unwrap());
        }
    }
}
