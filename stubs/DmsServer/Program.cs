// Stand-in for the DMS server (not the real server): runs it alone. The port, the users and who
// may do what on the root folder come from DmsServer.exe.config (appSettings) or, for the port, the
// first argument.
using System;
using System.Configuration;
using System.Linq;

namespace DmsServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            var store = new Store();
            store.ServerName = settings["ServerName"] ?? store.ServerName;
            // Users: "name:password" pairs separated by ';' - the first is an administrator.
            var users = (settings["Users"] ?? "admin:admin").Split(';').Where(u => u.Contains(':'))
                .Select((u, i) => store.AddUser(u.Split(':')[0], u.Split(':')[1], admin: i == 0)).ToList();
            foreach (var name in (settings["SecondFactorUsers"] ?? "").Split(';').Where(n => n.Length > 0))
                store.FindUser(name).SecondFactorRequired = true;
            // Everybody may work in the whole archive, as far as RootRights names.
            var everybody = store.AddGroup("Users", users.ToArray());
            var rights = (settings["RootRights"] ?? "ReadFolder,ModifyFolder,Read,Write,Create,Delete,Version")
                .Split(',').Select(r => (Credential)Enum.Parse(typeof(Credential), r.Trim())).Aggregate((Credential)0, (a, b) => a | b);
            store.Grant(Store.RootFolderId, everybody.Id, rights);

            int port = int.Parse(args.Length > 0 ? args[0] : settings["Port"] ?? "8091");
            using (var server = new Server(store, port))
            {
                server.Start();
                Console.WriteLine("DMS server stand-in at " + server.BaseUri + " - Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
