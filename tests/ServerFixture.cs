using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using MelreRo.FenneVex.Domain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelreRo.FenneVex.Tests
{
    /// <summary>
    /// A fresh stand-in order server with the sample orders, and a fresh journal, for one test class.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Day and DayEnd bound the one day the tests sync and query.
        /// </summary>
        public const string Day = "2026-12-01 00:00:00";
        public const string DayEnd = "2026-12-01 23:59:59";

        private readonly Process server;

        public ServerFixture()
        {
            // Binding to port 0 lets the OS pick a free port, which is read and then released for
            // the server to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // OrderServer.exe and orders.json are looked up in the test output folder, set here as
            // the working directory.
            server = Process.Start(new ProcessStartInfo("mono", string.Format("OrderServer.exe {0} orders.json", port)) { WorkingDirectory = folder, UseShellExecute = false });
            GlobalCacheService.Instance.ProgramConfig.ServerUrl = string.Format("http://localhost:{0}/", port);
            // A new GUID file name means the journal starts empty for each fixture.
            GlobalCacheService.Instance.ProgramConfig.DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // The loop tries up to 100 times, 100 ms apart, for about 10 seconds in all; if the
            // server never answers, the constructor still returns and the tests fail later.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("localhost", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
        }
    }
}
