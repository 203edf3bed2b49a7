using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CrestronHome;
using Xunit;

// The tests share Console.Out and the SOLNOTEC_DEVELOPMENT setting, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLNOTEC.Tests
{
    /// <summary>A controller stand-in on a free loopback port, serving home.json with the token "secret".</summary>
    public sealed class Home : IDisposable
    {
        public readonly CrestronHomeServer Server;
        public readonly int Port;
        public readonly string Host;

        public Home()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Host = $"127.0.0.1:{Port}";
            Server = new CrestronHomeServer($"http://{Host}/", "secret", Path.Combine(AppContext.BaseDirectory, "home.json"));
            Server.Start();
        }

        public int Position(int shade) => (int)Server.Device("shades", shade)["position"];

        public void Dispose() => Server.Stop();

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
