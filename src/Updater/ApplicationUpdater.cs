using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Serilog;

namespace OpenSesameApp.Updater
{
    /// <summary>
    /// Reads the version feed at Settings.UpdateFeedUrl (JSON of an AvailableVersion) and installs
    /// a newer version. Runs on the caller's thread and raises its events there.
    /// </summary>
    public class ApplicationUpdater
    {
        public const int ERROR_DOWNLOAD_FAILED = 1;
        public const int ERROR_INSTALLER_NOT_STARTED = 2;
        /// <summary>
        /// The user declined the installer's elevation prompt; the app shows no message for it.
        /// </summary>
        public const int ERROR_USER_DECLINED = 3;

        /// <summary>
        /// Win32 ERROR_CANCELLED, given when the elevation prompt is declined.
        /// </summary>
        private const int ERROR_CANCELLED = 1223;

        public event Action<AvailableVersion> OnNewVersionAvailableEvent;
        public event Action OnShutDownRequestEvent;
        public event Action<int> OnDownloadErrorEvent;

        /// <summary>
        /// True, after raising OnNewVersionAvailableEvent, when the feed offers a version newer
        /// than the running one. A blank feed address, an unreachable feed or a bad feed give
        /// false.
        /// </summary>
        public bool checkForUpdates()
        {
            string feedUrl = Properties.Settings.Default.UpdateFeedUrl;
            if (string.IsNullOrEmpty(feedUrl))
            {
                return false;
            }

            AvailableVersion available;
            try
            {
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    available = JsonConvert.DeserializeObject<AvailableVersion>(client.DownloadString(feedUrl));
                }
                Version running = typeof(ApplicationUpdater).Assembly.GetName().Version;
                if (Version.Parse(available.version) <= running)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Update check failed");
                return false;
            }

            OnNewVersionAvailableEvent?.Invoke(available);
            return true;
        }

        /// <summary>
        /// Downloads the installer to the temp folder and starts it elevated, then asks for
        /// shutdown; a failure raises OnDownloadErrorEvent with one of the ERROR_ codes instead.
        /// </summary>
        public void downloadVersionAndInstall(AvailableVersion version)
        {
            string installerPath;
            try
            {
                installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(version.installerUrl).LocalPath));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(version.installerUrl, installerPath);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Update download failed");
                OnDownloadErrorEvent?.Invoke(ERROR_DOWNLOAD_FAILED);
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true, Verb = "runas" })?.Dispose();
            }
            catch (Win32Exception e)
            {
                Log.Error(e, "Update installer did not start");
                OnDownloadErrorEvent?.Invoke(e.NativeErrorCode == ERROR_CANCELLED ? ERROR_USER_DECLINED : ERROR_INSTALLER_NOT_STARTED);
                return;
            }

            OnShutDownRequestEvent?.Invoke();
        }
    }
}
