using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OpenSesameApp
{
    /// <summary>
    /// Keep always on: starts the watchdog program (Watchdog.exe beside the app) unless one runs,
    /// and sends it a heartbeat every heartbeatMs over UDP on 127.0.0.1:WatchdogPort. The
    /// watchdog restarts the app when the heartbeats stop or the app exits, and ends on "STOP".
    /// </summary>
    public class WatchdogWatcher
    {
        private const int WatchdogPort = 47813;

        private static readonly IPEndPoint watchdogEndPoint = new IPEndPoint(IPAddress.Loopback, WatchdogPort);

        private readonly int processId = Process.GetCurrentProcess().Id;

        private Timer heartbeatTimer;

        public WatchdogWatcher(int heartbeatMs)
        {
            if (!isWatchdogRunning())
            {
                startWatchdog(heartbeatMs);
            }
            heartbeatTimer = new Timer((state) => send("HEARTBEAT " + processId), null, 0, heartbeatMs);
        }

        /// <summary>
        /// Without heartbeats the watchdog kills and restarts the app after a few intervals.
        /// </summary>
        public void stopHeartbeat()
        {
            heartbeatTimer?.Dispose();
            heartbeatTimer = null;
        }

        public void stopMonitoring()
        {
            stopHeartbeat();
            send("STOP");
        }

        /// <summary>
        /// Ends any watchdog listening on the port, also one left from an earlier run.
        /// </summary>
        public static void KillWatchDog()
        {
            send("STOP");
        }

        /// <summary>
        /// The watchdog holds the port while it runs, so the port cannot be bound then.
        /// </summary>
        private static bool isWatchdogRunning()
        {
            try
            {
                using (new UdpClient(watchdogEndPoint))
                {
                    return false;
                }
            }
            catch (SocketException)
            {
                return true;
            }
        }

        private void startWatchdog(int heartbeatMs)
        {
            string appPath = Process.GetCurrentProcess().MainModule.FileName;
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Watchdog.exe"))
            {
                Arguments = $"{WatchdogPort} {processId} {heartbeatMs} \"{appPath}\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            Process.Start(startInfo)?.Dispose();
        }

        private static void send(string message)
        {
            byte[] datagram = Encoding.ASCII.GetBytes(message);
            using (UdpClient udp = new UdpClient())
            {
                udp.Send(datagram, datagram.Length, watchdogEndPoint);
            }
        }
    }
}
