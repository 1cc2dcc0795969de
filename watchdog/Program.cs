using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace OpenSesameApp.Watchdog
{
    /// <summary>
    /// Keeps the app running. Usage: Watchdog.exe port pid heartbeatMs "exePath".
    /// Listens on 127.0.0.1:port (UDP) for "HEARTBEAT pid" and "STOP". The app is killed and
    /// started again when its heartbeats stop for MissedHeartbeats intervals or when it exits
    /// without a STOP; STOP ends the watchdog.
    /// </summary>
    internal static class Program
    {
        private const int MissedHeartbeats = 3;

        /// <summary>
        /// A restarted app gets more time for its first heartbeat, since it has to start up first.
        /// </summary>
        private const int StartupHeartbeats = 6;

        private static int Main(string[] args)
        {
            int port = int.Parse(args[0]);
            int pid = int.Parse(args[1]);
            int heartbeatMs = int.Parse(args[2]);
            string exePath = args[3];

            using (UdpClient udp = new UdpClient(AddressFamily.InterNetwork))
            {
                // No address reuse: binding the port elsewhere must fail while the watchdog runs,
                // which is how the app tells that one runs.
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                udp.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(heartbeatMs * MissedHeartbeats);
                int pollMicroseconds = Math.Min(1000, heartbeatMs / 2) * 1000;
                while (true)
                {
                    if (udp.Client.Poll(pollMicroseconds, SelectMode.SelectRead))
                    {
                        IPEndPoint sender = null;
                        string[] message = Encoding.ASCII.GetString(udp.Receive(ref sender)).Split(' ');
                        if (message[0] == "STOP")
                        {
                            return 0;
                        }
                        if (message[0] == "HEARTBEAT")
                        {
                            pid = int.Parse(message[1]);
                            deadline = DateTime.UtcNow.AddMilliseconds(heartbeatMs * MissedHeartbeats);
                        }
                    }
                    if (DateTime.UtcNow > deadline || (pid != 0 && !isRunning(pid)))
                    {
                        pid = restart(pid, exePath);
                        deadline = DateTime.UtcNow.AddMilliseconds(heartbeatMs * StartupHeartbeats);
                    }
                }
            }
        }

        private static bool isRunning(int pid)
        {
            try
            {
                using (Process process = Process.GetProcessById(pid))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                // No process has this id any more.
                return false;
            }
        }

        /// <summary>
        /// Kills the app when it still runs (e.g. hung, or showing the unhandled exception message)
        /// so that the new instance is not refused as a second one. Returns the new instance's id,
        /// or 0 when the start failed (tried again at the next deadline).
        /// </summary>
        private static int restart(int pid, string exePath)
        {
            try
            {
                using (Process old = Process.GetProcessById(pid))
                {
                    old.Kill();
                    old.WaitForExit(5000);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is Win32Exception)
            {
                // Already gone.
            }

            Console.WriteLine($"{DateTime.Now}: restarting {exePath}");
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(exePath)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(exePath)
                };
                using (Process started = Process.Start(startInfo))
                {
                    return started.Id;
                }
            }
            catch (Win32Exception e)
            {
                Console.WriteLine($"{DateTime.Now}: could not start {exePath}: {e.Message}");
                return 0;
            }
        }
    }
}
