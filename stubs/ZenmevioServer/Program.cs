// Stand-in for the IM service the client talks to: a console program that loads the service's
// state from the users file (and data.xml beside it) and serves the HTTP side (HttpService) on
// --http and the SIPC side (SipcService) on --sipc, which the navigation config names as sipc-proxy.
// mono ZenmevioServer.exe --http 127.0.0.1:18080 --sipc 127.0.0.1:18081 --users stubs/ZenmevioServer/users.xml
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
            new SipcService(state).Start();
            Console.WriteLine("ZenmevioServer: " + state.Users.Count + " users; http on " + state.HttpEndPoint + "; sipc on " + state.SipcEndPoint);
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
