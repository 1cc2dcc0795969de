using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace OpenSesameApp.Tests
{
    /// <summary>
    /// Runs Watchdog.exe (copied beside the app) on a free port against a tiny target script that
    /// writes its pid to a file at every start. The test sends what WatchdogWatcher sends.
    /// </summary>
    public class WatchdogTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "watchdog-test-" + Guid.NewGuid().ToString("N"));
        private readonly int port;
        private readonly Process target;
        private Process watchdog;

        public WatchdogTests()
        {
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            Directory.CreateDirectory(folder);
            File.WriteAllText(script, $"#!/bin/sh\necho $$ >> '{folder}/starts'\nexec sleep 60\n");
            Process.Start("chmod", $"+x \"{script}\"").WaitForExit();
            target = Process.Start(new ProcessStartInfo(script) { UseShellExecute = false });
            Assert.True(waitUntil(() => starts().Length == 1));
        }

        private string script => Path.Combine(folder, "target.sh");

        [Fact]
        public void RestartsTargetWhenHeartbeatsStop()
        {
            startWatchdog(200);
            for (int i = 0; i < 10; i++)
            {
                send("HEARTBEAT " + target.Id);
                Thread.Sleep(100);
            }
            Assert.Single(starts());

            Assert.True(waitUntil(() => starts().Length == 2));
            Assert.True(target.WaitForExit(5000));
        }

        [Fact]
        public void RestartsTargetThatExits()
        {
            // Heartbeats would time out only after 30 s.
            startWatchdog(10000);
            target.Kill();
            Assert.True(waitUntil(() => starts().Length == 2, 5000));
        }

        [Fact]
        public void ExitsWhenMonitoringStops()
        {
            startWatchdog(200);
            send("HEARTBEAT " + target.Id);
            send("STOP");
            Assert.True(watchdog.WaitForExit(5000));
            Assert.False(target.HasExited);
            Assert.Single(starts());
        }

        private void startWatchdog(int heartbeatMs)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Watchdog.exe");
            watchdog = Process.Start(new ProcessStartInfo(exe, $"{port} {target.Id} {heartbeatMs} \"{script}\"") { UseShellExecute = false });
            // Heartbeats sent before the watchdog listens are lost.
            Assert.True(waitUntil(() => portTaken()));
        }

        private bool portTaken()
        {
            try
            {
                new UdpClient(new IPEndPoint(IPAddress.Loopback, port)).Close();
                return false;
            }
            catch (SocketException)
            {
                return true;
            }
        }

        private void send(string message)
        {
            byte[] datagram = Encoding.ASCII.GetBytes(message);
            using (UdpClient udp = new UdpClient())
            {
                udp.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        private string[] starts()
        {
            string file = Path.Combine(folder, "starts");
            return File.Exists(file) ? File.ReadAllLines(file).Where(line => line.Length > 0).ToArray() : new string[0];
        }

        private static bool waitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            if (watchdog != null && !watchdog.HasExited)
            {
                send("STOP");
                if (!watchdog.WaitForExit(5000))
                {
                    watchdog.Kill();
                }
            }
            foreach (string pid in starts())
            {
                try
                {
                    Process.GetProcessById(int.Parse(pid)).Kill();
                }
                catch (Exception)
                {
                    // Already ended.
                }
            }
            Directory.Delete(folder, true);
        }
    }
}
