using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading;
using Xunit;
using Zenmevio.Client.IMCore;
using Zenmevio.Client.Mobile.Utility;
using ZenmevioServer;

namespace Zenmevio.Tests
{
    static class TestEnv
    {
        /// <summary>The program reads its application config at start; code that logs needs it.</summary>
        public static void EnsureAppConfig()
        {
            if (ToolsUtility._AppConfig == null)
                new ApplicationConfiguration().ReadConfig();
        }

        /// <summary>Polls until a condition holds; the code under test writes files on the thread pool.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Waits for the first event seen that matches the condition.</summary>
        public static T Await<T>(List<T> p_objSeen, Func<T, bool> p_objMatch, int p_intMilliseconds = 10000) where T : class
        {
            T found = null;
            Until(() => { lock (p_objSeen) return (found = p_objSeen.FirstOrDefault(p_objMatch)) != null; }, p_intMilliseconds);
            Assert.NotNull(found);
            return found;
        }

        /// <summary>Logs in and waits until the login runs.</summary>
        public static void LogIn(RegistrationManager p_objRegistration)
        {
            p_objRegistration.Login();
            // A connect waits until the previous one's 20 s timeout monitor has ended.
            Assert.True(Until(() => p_objRegistration.RegistrationStage == RegistrationStage.Running, 60000));
        }
    }

    /// <summary>
    /// The stand-in server in this process on free 127.0.0.1 ports, reached as the process's HTTP
    /// proxy, as a client process runs with http_proxy naming it.
    /// </summary>
    sealed class StandInServer : IDisposable
    {
        public ServerState State;
        public HttpService Http;
        public SipcService Sipc;
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        static StandInServer()
        {
            // The client's finalizer waits for its pulse loop, which unloading the test domain has
            // already stopped; the client is shut down before that instead.
            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                NetClient client = ManagerInstance.IMCoreNetClient;
                client.GetRegistrationManager().ShutDown();
                GC.SuppressFinalize(client);
            };
        }

        public StandInServer()
        {
            TestEnv.EnsureAppConfig();
            ToolsUtility._AppConfig.NET = false;
            // The client keeps its send, receive, pulse and connect-timeout loops on pool threads.
            ThreadPool.SetMinThreads(32, 32);
            State = LoadState(new IPEndPoint(IPAddress.Loopback, 0), new IPEndPoint(IPAddress.Loopback, 0));
            Http = new HttpService(State);
            Sipc = new SipcService(State);
            Http.Start();
            Sipc.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://" + State.HttpEndPoint);
        }

        /// <summary>
        /// Starts the SIPC side again on its port, over the given state (a new one knows no
        /// credential the HTTP side issued) or over the state it had.
        /// </summary>
        public void RestartSipc(ServerState p_objState = null)
        {
            Sipc.Stop();
            Sipc = new SipcService(p_objState ?? State);
            Sipc.Start();
        }

        /// <summary>Stops the whole server and starts it on the same ports with the users file's state.</summary>
        public void Restart()
        {
            Http.Stop();
            State = LoadState(State.HttpEndPoint, State.SipcEndPoint);
            Http = new HttpService(State);
            Http.Start();
            RestartSipc();
        }

        public static ServerState LoadState(IPEndPoint p_objHttp, IPEndPoint p_objSipc)
        {
            return ServerState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.xml"), p_objHttp, p_objSipc);
        }

        public void Dispose()
        {
            Sipc.Stop();
            Http.Stop();
            WebRequest.DefaultWebProxy = _proxy;
        }
    }

    /// <summary>
    /// A second user in its own process (the chat example or the test driver), given the number
    /// and the server; its output lines are kept and its input takes commands.
    /// </summary>
    sealed class UserProcess : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();

        public UserProcess(StandInServer p_objServer, string p_strProgram, string p_strNumber, params string[] p_strArgs)
        {
            var info = new ProcessStartInfo("mono", p_strProgram + " " + p_strNumber + " " + p_objServer.State.HttpEndPoint + " " + string.Join(" ", p_strArgs))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            _process = Process.Start(info);
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
        }

        /// <summary>Waits for an output line that starts with the text.</summary>
        public bool WaitFor(string p_strStart, int p_intMilliseconds = 20000)
        {
            return TestEnv.Until(() => { lock (_lines) return _lines.Exists(l => l.StartsWith(p_strStart)); }, p_intMilliseconds);
        }

        public void Send(string p_strLine)
        {
            _process.StandardInput.WriteLine(p_strLine);
            _process.StandardInput.Flush();
        }

        public void Dispose()
        {
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
