// Stand-in for the IM service the client talks to: a console program that loads the service's
// state from the users file (and data.xml beside it) and serves the HTTP side (HttpService) on
// --http and the SIPC side (SipcService) on --sipc, which the navigation config names as sipc-proxy.
// mono ZenmevioServer.exe --http 127.0.0.1:18080 --sipc 127.0.0.1:18081 --users stubs/ZenmevioServer/users.xml
// Typed commands, as a PG group's owner outside the client: approve <group id> <sid> (a waiting
// application) and remove <group id> <sid> (a member).
using System;
using System.Net;
using System.Threading;

namespace ZenmevioServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string http = "127.0.0.1:18080", sipc = "127.0.0.1:18081", users = "stubs/ZenmevioServer/users.xml";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--http")
                    http = args[i + 1];
                else if (args[i] == "--sipc")
                    sipc = args[i + 1];
                else if (args[i] == "--users")
                    users = args[i + 1];
            }
            ServerState state = ServerState.Load(users, EndPoint(http), EndPoint(sipc));
            new HttpService(state).Start();
            var service = new SipcService(state);
            service.Start();
            Console.WriteLine("ZenmevioServer: " + state.Users.Count + " users; http on " + state.HttpEndPoint + "; sipc on " + state.SipcEndPoint);
            for (string line; (line = Console.ReadLine()) != null; )
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 3 && words[0] == "approve")
                    Console.WriteLine(service.Approve(words[1], words[2]) ? "approved" : "no such application");
                else if (words.Length == 3 && words[0] == "remove")
                    Console.WriteLine(service.RemoveMember(words[1], words[2]) ? "removed" : "no such member");
                else if (words.Length > 0)
                    Console.WriteLine("commands: approve <group id> <sid>, remove <group id> <sid>");
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// "127.0.0.1:18080" as an endpoint.
        /// </summary>
        public static IPEndPoint EndPoint(string p_strHostPort)
        {
            int colon = p_strHostPort.LastIndexOf(':');
            return new IPEndPoint(IPAddress.Parse(p_strHostPort.Substring(0, colon)), int.Parse(p_strHostPort.Substring(colon + 1)));
        }
    }
}
