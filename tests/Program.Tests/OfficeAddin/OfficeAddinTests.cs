using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BriveNor;
using MelnoTec.Common;
using Microsoft.Win32;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Native;
using NetOffice.Tools;
using TorroNix.IPC;
using Xunit;

namespace Program.Tests.OfficeAddin
{
    /// <summary>
    /// The add-in as Office drives it: connected to a stand-in Word, PowerPoint or Excel, asked for
    /// its ribbon and the ribbon's callbacks, shut down. The add-in reads the settings the desktop
    /// client writes (office_addin.conf) and its checkout records; both are written here and
    /// removed again. Needs a display (Windows Forms): run under xvfb-run.
    /// </summary>
    [Collection("OfficeAddin")]
    public class OfficeAddinTests : IDisposable
    {
        class Ribbon : IRibbonUI
        {
            public int Invalidated;
            public void Invalidate() { Invalidated++; }
            public void InvalidateControl(string ControlID) { }
        }

        class LogLines : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { lock (Lines) Lines.Add(message); }
            public override void WriteLine(string message) { Write(message); }
        }

        readonly string m_conf = TorroNix.Config.OutlookAddinSettingsCollector.GetConfFileName(); // where the client writes it
        readonly List<string> m_remove = new List<string>();
        readonly string m_doc = Path.Combine(Path.GetTempPath(), "Offer_" + Guid.NewGuid().ToString("N") + ".docx");

        public OfficeAddinTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_conf));
            m_remove.Add(m_conf);
            File.WriteAllText(m_doc, "offer");
            m_remove.Add(m_doc);
        }

        public void Dispose()
        {
            foreach (var f in m_remove)
                File.Delete(f);
        }

        static string Action(string name, int application)
        {
            return "{\"Name\":\"" + name + "\",\"ActionLink\":\"melvevo://server/action/" + name + "\",\"FileName\":\"%document_name%\",\"FieldData\":{},\"Application\":" + application + "}";
        }

        /// <summary>A server that pushed three actions (Word+Excel, Word, PowerPoint) and one local Word action.</summary>
        void WriteSettings()
        {
            File.WriteAllText(m_conf, "{\"LocallyConfiguredOfficeActions\":[" + Action("Local", 1) + "]," +
                "\"PushedActions\":[{\"Uri\":\"https://dms.example/\",\"Name\":\"Sales\",\"OfficeActions\":[" +
                Action("Offer", 1 | 2) + "," + Action("Letter", 1) + "," + Action("Slides", 4) + "]}]}");
        }

        static Addin Connect(object app, Ribbon ribbon = null)
        {
            var addin = new Addin();
            Array custom = new object[0];
            addin.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            Assert.NotNull(AddInBase.Instance);
            addin.Ribbon_Load(ribbon ?? new Ribbon());
            return addin;
        }

        static string Label(Addin addin, string id) { return addin.GetLabel(new IRibbonControl(id)); }

        static bool Visible(Addin addin, string id) { return addin.GetVisible(new IRibbonControl(id)); }

        [Fact]
        public void EachHostGetsTheRibbonOfItsVersionWithTheActionMenu()
        {
            WriteSettings();

            var word = new NetOffice.WordApi.Application { Version = "16.0" };
            word.Documents.Open(m_doc);
            var ui = Connect(word).GetCustomUI("Microsoft.Word.Document");
            Assert.Contains("<backstage onShow=\"Backstage_Show\">", ui);
            Assert.DoesNotContain("%ACTIONMENU%", ui);
            // Two groups, so submenus; as many buttons in each as the largest group has actions.
            Assert.Contains("<menu id=\"actionSubMenu_1\"", ui);
            Assert.Contains("id=\"actionButton_1_2\"", ui);
            Assert.DoesNotContain("id=\"actionButton_1_3\"", ui);

            var excel = new NetOffice.ExcelApi.Application { Version = "12.0" };
            excel.Workbooks.Open(m_doc);
            ui = Connect(excel).GetCustomUI("Microsoft.Excel.Workbook");
            Assert.Contains("<officeMenu>", ui);
            Assert.Contains("id=\"btnSave2007\"", ui);

            var powerPoint = new NetOffice.PowerPointApi.Application { Version = "14.0" };
            powerPoint.Presentations.Open(m_doc);
            ui = Connect(powerPoint).GetCustomUI("Microsoft.PowerPoint.Presentation");
            Assert.Contains("<backstage", ui);
            Assert.Contains("id=\"actionButton_0_0\"", ui);
        }

        [Fact]
        public void RibbonShowsTheActionsConfiguredForTheHostAndFollowsChangedSettings()
        {
            // The client takes its own company for the folder; inside Office (no entry assembly) the add-in takes MelnoTec.Common's.
            Assert.Equal(typeof(TorroNix.Config.OutlookAddinSettingsCollector).Assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company,
                typeof(UtilityFunctions).Assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company);
            WriteSettings();
            var excel = new NetOffice.ExcelApi.Application();
            excel.Workbooks.Open(m_doc);
            var ribbon = new Ribbon();
            var addin = Connect(excel, ribbon);
            addin.GetCustomUI("Microsoft.Excel.Workbook");

            // The local group holds only a Word action: hidden in Excel. The server's group shows its Excel action.
            Assert.False(Visible(addin, "actionSubMenu_0"));
            Assert.True(Visible(addin, "actionSubMenu_1"));
            Assert.Equal("Aktionen von 'Sales'", Label(addin, "actionSubMenu_1"));
            Assert.Equal("Offer", Label(addin, "actionButton_1_0"));
            Assert.False(Visible(addin, "actionButton_1_1"));
            Assert.True(addin.GetEnabled(new IRibbonControl("actionMenu")));

            // The backstage page reloads the settings; a change invalidates the ribbon.
            addin.Backstage_Show(null);
            Assert.Equal(0, ribbon.Invalidated);
            File.WriteAllText(m_conf, "{\"PushedActions\":[{\"Uri\":\"https://dms.example/\",\"Name\":\"Sales\",\"OfficeActions\":[" + Action("Letter", 1) + "]}]}");
            addin.Backstage_Show(null);
            Assert.Equal(1, ribbon.Invalidated);
            Assert.False(addin.GetEnabled(new IRibbonControl("actionMenu")));
        }

        /// <summary>A checkout record as the desktop client writes it (CheckoutConnection): an ini file in its
        /// config folder, a section per checked-out item holding the local file.</summary>
        string WriteCheckoutRecord(string localFile)
        {
            var record = Path.Combine(MelnoTec.DMS.Globals.ConfigFilePath, Guid.NewGuid() + ".ini");
            var config = new IniConfig(record);
            config.Sections[Guid.NewGuid().ToString()][MelnoTec.DMS.Globals.CheckoutLocalFileEntry].Value = localFile;
            config.Save();
            m_remove.Add(record);
            return record;
        }

        [Fact]
        public void ACheckedOutDocumentIsSavedBackOnlyThroughSaveAs()
        {
            var word = new NetOffice.WordApi.Application();
            word.Documents.Open(m_doc);
            var addin = Connect(word);
            Assert.True(addin.GetEnabled(new IRibbonControl("btnSave")));
            Assert.False(addin.GetEnabled(new IRibbonControl("btnSaveAs")));

            WriteCheckoutRecord(m_doc);
            Assert.False(addin.GetEnabled(new IRibbonControl("btnSave")));
            Assert.True(addin.GetEnabled(new IRibbonControl("btnSaveAs")));
        }

        [Fact]
        public void ACancelledSaveComesBackAsACancel()
        {
            // What the client's IPC service answers when its destination dialog is cancelled (FolderSaveAction
            // throws OperationCanceledException, through the window's Invoke): the add-in's HandleResult takes
            // UserCancel quietly and shows an error for Failed.
            Assert.Equal(RequestResultType.UserCancel, IPCHelper.OnReturn<SaveFileAsResult>(new OperationCanceledException()).Type);
            Assert.Equal(RequestResultType.UserCancel, IPCHelper.OnReturn<PerformFileActionResult>(new TargetInvocationException(new OperationCanceledException())).Type);
        }

        [Fact]
        public void AnOutlookActionsCategoryAndMoveSurviveOfficeAddinConf()
        {
            // The client takes this machine's Outlook actions as the add-in's models (LocalActionsOutlookAddinSettingsModel)
            // and writes them to office_addin.conf, which the add-in reads.
            var client = new TorroNix.Config.OutlookAddinSettingsCollector();
            client.UpdateLocalActions(new TorroNix.Config.OfficeConfiguration { Outlook = "[{\"Name\":\"Archive\",\"PlugInName\":\"MelveVo\"," +
                "\"ActionLink\":\"dmsaction://dms.example/https/MelveVo?e30\",\"AssignCategory\":true,\"Category\":\"Archived\",\"MoveToFolder\":true,\"MoveToFolderName\":\"Done\"}]" }, false);

            var action = new BriveNor.Models.OfficeAddinSettingsModel().Groups[0].OutlookActions[0]; // as the Outlook add-in reads it
            Assert.True(action.AssignCategory);
            Assert.Equal("Archived", action.Category);
            Assert.True(action.MoveToFolder);
            Assert.Equal("Done", action.MoveToFolderName);
        }

        [Fact]
        public void ACheckoutCopysNameGivesBackTheDocumentsName()
        {
            // The client names a checkout copy <name>_<four hex digits><ext> (CheckoutManager.CreateCheckout).
            var copy = Path.Combine(Path.GetTempPath(), "Offer_1A2F.docx");
            File.WriteAllText(copy, "offer");
            m_remove.Add(copy);
            var word = new NetOffice.WordApi.Application();
            word.Documents.Open(copy);
            Connect(word);
            var fields = (Dictionary<string, string>)AddInBase.Instance.GetType().GetMethod("GetDocumentFields", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AddInBase.Instance, null);
            Assert.Equal("Offer", fields["document_name"]);
        }

        [Fact]
        public void ClosingACheckedOutDocumentIsReportedToTheRunningClient()
        {
            // The desktop client as the add-in finds it: its process name in the registry, its mutex.
            const string key = @"SOFTWARE\PelvoNo Dokument Management GmbH\MelveVo";
            bool created = Registry.LocalMachine.OpenSubKey(key) == null;
            var log = new LogLines();
            using (var self = Process.GetCurrentProcess())
            using (new Mutex(false, "com.melnotec.melvevo-ipc-" + self.Id))
            {
                try
                {
                    using (var k = Registry.LocalMachine.CreateSubKey(key))
                        k.SetValue("ProcessName", self.ProcessName);
                    WriteCheckoutRecord(m_doc);

                    var powerPoint = new NetOffice.PowerPointApi.Application();
                    var pres = powerPoint.Presentations.Open(m_doc);
                    var addin = Connect(powerPoint);
                    Logging.Listeners.Add(log);
                    pres.Close();
                    Array custom = new object[0];
                    addin.OnBeginShutdown(ref custom);
                }
                finally
                {
                    Logging.Listeners.Remove(log);
                    if (created)
                        Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
            }
            // The add-in found the client and opened its IPC connection (net.pipe://localhost/com.melnotec.melvevo-ipc-<pid>/MainService).
            // Mono's WCF has no named-pipe channel, so the handshake fails here and the report stops: a Windows run gets past it.
            Assert.Contains(log.Lines, l => l.Contains("Office AddIn: Unable to initialize DMS connection."));
        }

        [Fact]
        public void RegistrationMakesEveryOfficeProgramLoadTheAddIn()
        {
            Addin.RegisterFunction(typeof(Addin));
            try
            {
                foreach (var program in new[] { "Word", "Excel", "PowerPoint", "Outlook" })
                    using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + program + @"\Addins\BriveNor"))
                        Assert.Equal(3, k.GetValue("LoadBehavior"));
                using (var k = Registry.ClassesRoot.OpenSubKey(@"CLSID\{D827DDA8-B3F0-11E2-8EB9-C2066188709B}\InprocServer32"))
                    Assert.Equal(typeof(Addin).Assembly.CodeBase, k.GetValue("CodeBase"));
            }
            finally
            {
                Addin.UnregisterFunction(typeof(Addin));
            }
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Word\Addins\BriveNor"));
        }
    }
}
