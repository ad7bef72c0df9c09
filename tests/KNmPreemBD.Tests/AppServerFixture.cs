using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace KNmPreemBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (stubs/AppServer) with mono on a free port of 127.0.0.1,
    /// and keeps the lines it prints, one per call.
    /// </summary>
    public sealed class AppServerFixture : IDisposable
    {
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public readonly string Address;
        readonly int port;
        Process process;

        public AppServerFixture()
        {
            port = FreePort();
            Address = "127.0.0.1:" + port;
            Start();
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port. The port is read from
        /// LocalEndpoint before the listener stops. Tests also use it as an address where nothing
        /// listens.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        void Start()
        {
            string exe = typeof(AppServerFixture).Assembly.GetCustomAttribute<AssemblyMetadataAttribute>().Value;
            ManualResetEventSlim listening = new ManualResetEventSlim();
            // Standard input is redirected so that Dispose can close it. Standard output is
            // redirected so that its lines reach the handler below.
            process = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { RedirectStandardInput = true, RedirectStandardOutput = true } };
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    Lines.Enqueue(e.Data);
                    if (e.Data.StartsWith("listening"))
                    {
                        listening.Set();
                    }
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            // Start returns only after the listening line, or throws after 30 seconds.
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
            {
                throw new InvalidOperationException("the stand-in server did not start on port " + port);
            }
        }

        /// <summary>Kills the server and starts a new one on the same port: the sessions drop.</summary>
        public void Restart()
        {
            process.Kill();
            process.WaitForExit();
            Start();
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(10000))
            {
                process.Kill();
            }
        }
    }
}
