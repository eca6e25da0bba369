// Example host for part 010 (the Office add-in): does what Office does with a COM add-in - creates
// it, connects it to a (stand-in) Word, PowerPoint or Excel with a document open, asks for the
// ribbon, hands it the ribbon, fires ribbon callbacks, closes the document and shuts down.
// Run: mono OfficeAddinExample.exe [Word|PowerPoint|Excel] [document]
using System;
using System.IO;
using BriveNor;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Native;
using NetOffice.Tools;

namespace OfficeAddinExample
{
    class Ribbon : IRibbonUI
    {
        public void Invalidate() { Console.WriteLine("ribbon: invalidated"); }
        public void InvalidateControl(string ControlID) { Console.WriteLine("ribbon: invalidated " + ControlID); }
    }

    class Program
    {
        static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "Word";
            string document = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(Path.GetTempPath(), "Example.docx");
            if (!File.Exists(document))
                File.WriteAllText(document, "example");

            // Office starts and opens a document.
            object app;
            Action close;
            string ribbonId;
            switch (host)
            {
                case "PowerPoint":
                    var pp = new NetOffice.PowerPointApi.Application();
                    var pres = pp.Presentations.Open(document);
                    app = pp; close = pres.Close; ribbonId = "Microsoft.PowerPoint.Presentation";
                    break;
                case "Excel":
                    var xl = new NetOffice.ExcelApi.Application();
                    var wb = xl.Workbooks.Open(document);
                    app = xl; close = () => wb.Close(false); ribbonId = "Microsoft.Excel.Workbook";
                    break;
                default:
                    var word = new NetOffice.WordApi.Application();
                    var doc = word.Documents.Open(document);
                    app = word; close = () => doc.Close(); ribbonId = "Microsoft.Word.Document";
                    break;
            }

            // The add-in's log (also written to its log folder) goes to the console too.
            MelnoTec.Common.Logging.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());

            // Office creates the add-in and connects it.
            var addin = new Addin();
            Array custom = new object[0];
            addin.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addin.OnStartupComplete(ref custom);

            // Office asks for the ribbon and hands the add-in its ribbon object.
            Console.WriteLine(addin.GetCustomUI(ribbonId));
            addin.Ribbon_Load(new Ribbon());

            // Office asks the callbacks named in the ribbon, and the user opens the backstage page.
            foreach (var id in new[] { "melveVoStore", "btnSave", "btnSaveAs", "actionMenu", "actionSubMenu_0", "actionButton_0_0" })
            {
                var control = new IRibbonControl(id);
                Console.WriteLine("{0}: label '{1}', enabled {2}, visible {3}", id, addin.GetLabel(control), addin.GetEnabled(control), addin.GetVisible(control));
            }
            addin.Backstage_Show(null);

            // The user closes the document: a checked-out document is reported to MelveVo at shutdown.
            close();
            addin.OnBeginShutdown(ref custom);
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            return 0;
        }
    }
}
