// Starts the DATEV stand-in for 015 MelnoTec.DATEVconnect on 127.0.0.1 until Enter is pressed.
//   mono DatevServer.exe [--port N] [--clients clients.json]
// 015 is pointed at it with the appSettings (or DatevApis properties) that the start prints.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace DatevServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new DatevServerOptions();
            string clientsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "clients.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    options.Port = Int32.Parse(args[i + 1]);
                else if (args[i] == "--clients")
                    clientsFile = args[i + 1];
            }
            options.Clients = JsonSerializer.Deserialize<System.Collections.Generic.List<Client>>(File.ReadAllText(clientsFile));

            using (var server = new DatevServer(options))
            {
                server.Start();
                Console.WriteLine("DATEV stand-in listening on " + server.BaseAddress + " with " + options.Clients.Count + " client(s).");
                Console.WriteLine("  DatevAuthorityProductive = " + server.BaseAddress + "/openid");
                Console.WriteLine("  DatevAuthoritySandbox    = " + server.BaseAddress + "/openidsandbox");
                Console.WriteLine("  DatevBaseUriProductive   = " + server.BaseAddress + "/platform/");
                Console.WriteLine("  DatevBaseUriSandbox      = " + server.BaseAddress + "/platform-sandbox/");
                if (Console.IsInputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadLine();
            }
            return 0;
        }
    }
}
