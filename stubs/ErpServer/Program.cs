// Stand-in for the ERP server (not the real server): starts the stand-in with the settings of
// ErpServer.exe.config (or the port given as first argument) and runs until Enter is pressed.
using System;
using System.Configuration;

namespace ErpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            var store = new Store
            {
                ApiVersion = uint.Parse(settings["ApiVersion"] ?? "74"),
                ApiKeys = (settings["ApiKeys"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                SessionId = settings["SessionId"] ?? "erp-session",
                Token = settings["Token"] ?? "erp-token",
            };
            int port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(settings["Port"] ?? "8092");
            using (var server = new Server(store, port))
            {
                server.Start();
                Console.WriteLine("ERP server stand-in at " + server.BaseUri + " (session " + store.SessionId + ")");
                Console.ReadLine();
            }
        }
    }
}
