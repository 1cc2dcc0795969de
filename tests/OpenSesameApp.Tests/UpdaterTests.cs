using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using OpenSesameApp.Updater;
using Xunit;

namespace OpenSesameApp.Tests
{
    /// <summary>
    /// The version feed is served by the test on 127.0.0.1 at /feed.json; other paths are 404.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string address = $"http://127.0.0.1:{freePort()}/";
        private readonly Version running = typeof(ApplicationUpdater).Assembly.GetName().Version;
        private string feed;

        public UpdaterTests()
        {
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    if (context.Request.Url.AbsolutePath == "/feed.json")
                    {
                        byte[] body = Encoding.UTF8.GetBytes(feed);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
            Properties.Settings.Default.UpdateFeedUrl = address + "feed.json";
        }

        [Fact]
        public void NewerVersionIsOffered()
        {
            Version newer = new Version(running.Major, running.Minor, running.Build + 1, 0);
            feed = $"{{\"version\": \"{newer}\", \"displayName\": \"{newer.ToString(3)}\", \"news\": \"Fixes\", \"installerUrl\": \"{address}setup.exe\"}}";

            ApplicationUpdater updater = new ApplicationUpdater();
            AvailableVersion offered = null;
            updater.OnNewVersionAvailableEvent += (version) => offered = version;

            Assert.True(updater.checkForUpdates());
            Assert.Equal(newer.ToString(3), offered?.displayName);
            Assert.Equal("Fixes", offered.news);
        }

        [Fact]
        public void SameVersionIsNotOffered()
        {
            feed = $"{{\"version\": \"{running}\", \"displayName\": \"same\", \"news\": \"\", \"installerUrl\": \"{address}setup.exe\"}}";

            ApplicationUpdater updater = new ApplicationUpdater();
            bool offered = false;
            updater.OnNewVersionAvailableEvent += (version) => offered = true;

            Assert.False(updater.checkForUpdates());
            Assert.False(offered);
        }

        [Fact]
        public void UnreachableFeedIsNoUpdate()
        {
            Properties.Settings.Default.UpdateFeedUrl = $"http://127.0.0.1:{freePort()}/feed.json";

            Assert.False(new ApplicationUpdater().checkForUpdates());
        }

        [Fact]
        public void FailedDownloadRaisesDownloadError()
        {
            ApplicationUpdater updater = new ApplicationUpdater();
            int? error = null;
            bool shutDownRequested = false;
            updater.OnDownloadErrorEvent += (code) => error = code;
            updater.OnShutDownRequestEvent += () => shutDownRequested = true;

            updater.downloadVersionAndInstall(new AvailableVersion { version = "99.0.0.0", installerUrl = address + "missing-setup.exe" });

            Assert.Equal(ApplicationUpdater.ERROR_DOWNLOAD_FAILED, error);
            Assert.False(shutDownRequested);
        }

        private static int freePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
