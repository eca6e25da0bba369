using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using Microsoft.Win32;
using TorroNix.Models;

namespace TorroNix
{
    /// <summary>
    /// Work done by the installed Office programs (through their COM automation, late bound): PDFs of
    /// Word, Excel and PowerPoint documents, and Word's document comparison.
    /// </summary>
    internal static class OfficeHelper
    {
        private static readonly string[] WordExtensions = { ".doc", ".docx", ".docm", ".dot", ".dotx", ".rtf", ".odt" };
        private static readonly string[] ExcelExtensions = { ".xls", ".xlsx", ".xlsm", ".xlsb", ".ods", ".csv" };
        private static readonly string[] PowerPointExtensions = { ".ppt", ".pptx", ".pptm", ".pps", ".ppsx", ".odp" };

        private static bool Installed(string progId) => Type.GetTypeFromProgID(progId) != null;

        private static string Program(string extension)
        {
            extension = (extension ?? string.Empty).ToLowerInvariant();
            if (!extension.StartsWith("."))
                extension = "." + extension;
            if (WordExtensions.Contains(extension))
                return "Word.Application";
            if (ExcelExtensions.Contains(extension))
                return "Excel.Application";
            if (PowerPointExtensions.Contains(extension))
                return "PowerPoint.Application";
            return null;
        }

        /// <summary>Word can compare documents here.</summary>
        public static bool IsCompareSupported => Installed("Word.Application");

        /// <summary>All the files are Word documents (the kind Word compares).</summary>
        public static bool IsExtensionValid(params string[] extensions) =>
            extensions?.Length > 0 && extensions.All(e => Program(e) == "Word.Application");

        /// <summary>An installed Office program makes PDFs of all the files' types (the source is who asks).</summary>
        public static bool CanConvertToPdf(PDFConversionSource source, params string[] extensions) =>
            extensions?.Length > 0 && extensions.All(e => Program(e) is string program && Installed(program));

        /// <summary>Makes a PDF of the document with its Office program; gives the PDF's path (a temporary file).</summary>
        public static string ConvertToPdf(IParentWindow pwin, string file)
        {
            string program = Program(Path.GetExtension(file)) ?? throw new NotSupportedException(tr._("No program converts '{0}' into a PDF.", Path.GetFileName(file)));
            string pdf = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(file) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".pdf");
            dynamic app = Activator.CreateInstance(Type.GetTypeFromProgID(program) ?? throw new NotSupportedException(program));
            try
            {
                switch (program)
                {
                    case "Word.Application":
                        app.Visible = false;
                        dynamic doc = app.Documents.Open(file, false, true);
                        try { doc.ExportAsFixedFormat(pdf, 17); } finally { doc.Close(false); }
                        break;
                    case "Excel.Application":
                        app.Visible = false;
                        app.DisplayAlerts = false;
                        dynamic book = app.Workbooks.Open(file, 0, true);
                        try { book.ExportAsFixedFormat(0, pdf); } finally { book.Close(false); }
                        break;
                    default:
                        dynamic presentation = app.Presentations.Open(file, -1, 0, 0);
                        try { presentation.SaveAs(pdf, 32); } finally { presentation.Close(); }
                        break;
                }
            }
            finally
            {
                try { app.Quit(); } catch (Exception ex) { Logging.WriteException(ex); }
                Marshal.FinalReleaseComObject(app);
            }
            Program_TempFiles(pdf);
            return pdf;
        }

        private static void Program_TempFiles(string file)
        {
            if (!TorroNix.Program.TempFiles.Contains(file))
                TorroNix.Program.TempFiles.Add(file);
        }

        /// <summary>
        /// Opens Word's comparison of the two documents (the first the original, the second the
        /// revision, which the compare job checks out where it may be edited); with isCheckout the
        /// original is a checked-out working copy as well and opens writable.
        /// </summary>
        public static void CompareDocs(IParentWindow pwin, string original, string revised, bool isCheckout)
        {
            dynamic word = Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application") ?? throw new NotSupportedException("Word.Application"));
            dynamic originalDoc = word.Documents.Open(original, false, !isCheckout);
            dynamic revisedDoc = word.Documents.Open(revised, false, false);
            word.CompareDocuments(originalDoc, revisedDoc);
            word.Visible = true;
            word.Activate();
        }
    }

    /// <summary>
    /// The client's Office add-in (COM add-in "BriveNor" of the Office programs): whether it is
    /// installed and which programs switched it off.
    /// </summary>
    internal static class OfficePlugin
    {
        private const string ProgId = "BriveNor";
        private static readonly string[] Programs = { "Word", "Excel", "PowerPoint", "Outlook" };

        private static string AddinKey(string program) => @"Software\Microsoft\Office\" + program + @"\Addins\" + ProgId;

        /// <summary>The add-in is registered; path and version of its file (zero version when unknown).</summary>
        public static bool FindPlugin(out string path, out CKVersion version)
        {
            path = null;
            version = new CKVersion();
            try
            {
                using (var clsid = Registry.ClassesRoot.OpenSubKey(ProgId + @"\CLSID"))
                {
                    var id = clsid?.GetValue(null) as string;
                    if (id != null)
                    {
                        using (var server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + id + @"\InprocServer32"))
                        {
                            var codeBase = server?.GetValue("CodeBase") as string;
                            if (codeBase != null)
                                path = new Uri(codeBase).LocalPath;
                        }
                    }
                }
                if (path != null && File.Exists(path))
                    version = new CKVersion(System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty);
                return path != null || Programs.Any(p => Registry.CurrentUser.OpenSubKey(AddinKey(p)) != null || Registry.LocalMachine.OpenSubKey(AddinKey(p)) != null);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return false;
            }
        }

        /// <summary>The programs that no longer load the add-in at start (LoadBehavior not 3).</summary>
        public static string[] GetDisabledPluginApps() => Programs.Where(p =>
        {
            using (var key = Registry.CurrentUser.OpenSubKey(AddinKey(p)))
                return key != null && key.GetValue("LoadBehavior") is int behavior && behavior != 3;
        }).ToArray();

        /// <summary>Lets the programs load the add-in at start again; false when one could not be changed.</summary>
        public static bool ReenablePlugin()
        {
            bool ok = true;
            foreach (var program in GetDisabledPluginApps())
            {
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(AddinKey(program), true))
                        key?.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    ok = false;
                }
            }
            return ok;
        }
    }
}
