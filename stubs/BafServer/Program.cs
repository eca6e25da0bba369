// Stand-in for the BAF application server (not the real server): runs it alone. The port, the API
// versions and one session (id, token, user, optional second-factor code) come from
// BafServer.exe.config (appSettings) or, for the port, the first argument.
using System;
using System.Configuration;

namespace BafServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            var store = new Store();
            if (uint.TryParse(settings["MinApi"], out var min))
                store.MinApi = min;
            if (uint.TryParse(settings["MaxApi"], out var max))
                store.MaxApi = max;
            store.AddSession(settings["SessionId"], settings["Token"], settings["UserName"],
                string.IsNullOrEmpty(settings["SecondFactorCode"]) ? null : settings["SecondFactorCode"]);

            int port = int.Parse(args.Length > 0 ? args[0] : settings["Port"] ?? "8090");
            using (var server = new Server(store, port))
            {
                server.Start();
                Console.WriteLine("BAF server stand-in at " + server.BaseUri + " - Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
