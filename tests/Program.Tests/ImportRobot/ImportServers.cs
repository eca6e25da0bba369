using System;
using System.Reflection;
using MelnoTec.Common;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// The servers the ERP and BAF jobs reach: the DMS server stand-in on a free port of 127.0.0.1,
    /// which hands the ERP calls (sme/...) on to the ERP server stand-in and the BAF calls (app/...)
    /// to the BAF server stand-in, and gives the importer's login the session id and token those two
    /// know it by, as plug-in settings.
    /// </summary>
    internal sealed class ImportServers : IDisposable
    {
        public readonly ErpServer.Store Erp = new ErpServer.Store();
        public readonly BafServer.Store Baf = new BafServer.Store();
        public readonly DmsServer.Server Dms;

        public ImportServers()
        {
            var store = new DmsServer.Store();
            store.AddUser("importer", "importer-pw");
            store.PluginConfiguration.Add(new DmsServer.PluginSetting { PlugIn = "C4A", Key = "session_id", Value = Erp.SessionId });
            store.PluginConfiguration.Add(new DmsServer.PluginSetting { PlugIn = "C4A", Key = "bearer_token", Value = Erp.Token });
            Baf.AddSession(Erp.SessionId, Erp.Token, "importer");
            Dms = new DmsServer.Server(store);
            Dms.HandOn["sme"] = new ErpServer.Server(Erp).Serve;
            Dms.HandOn["app"] = new BafServer.Server(Baf).Serve;
            Dms.Start();
            // As /CONSOLE runs the jobs: in the background, so that the DMS login asks nothing on the console.
            RunInBackground.SetValue(null, true);
        }

        static readonly FieldInfo RunInBackground = typeof(ProviderRegistry).Assembly.GetType("Program").GetField("m_RunInBackground", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>A job's DMS section: the server's address and the importer's login.</summary>
        public TestConfig DmsSection => new TestConfig { ["uri"] = Dms.BaseUri.ToString(), ["username"] = "importer", ["password"] = "importer-pw" };

        public void Dispose()
        {
            Singleton<DmsSessionManager, DmsSessionManager>.Instance.Logout();
            RunInBackground.SetValue(null, false);
            Dms.Dispose();
        }
    }
}
