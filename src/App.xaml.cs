/*
 * Starts the WPF application: it points the working directory at the executable's folder, lets
 * only one copy of each flavor run through a named mutex, sets up Serilog logging with a hook for
 * unhandled exceptions, and adjusts the saved user settings. OnStartup does these steps in a fixed
 * order. The instance check comes first, so a second copy exits before it writes logs or saves
 * settings. The mutex is held in static state and released through the Exit handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using OpenSesameApp.Utils;
using Serilog.Events;
using Serilog;
using Serilog.Core;

namespace OpenSesameApp
{
    public partial class App : Application
    {
#pragma warning disable CS0169
        /// <summary>
        /// The name joins a fixed identifier with FlavorManager.UniqueId, so each flavor has its
        /// own mutex name.
        /// </summary>
        private static string OpenSesameAppGUID = @"d75156ab-5777-48b1-9104-4674f1fff764" + FlavorManager.UniqueId;
        /// <summary>
        /// Held in a static field so the mutex stays owned until CloseMutexHandler closes it on
        /// exit.
        /// </summary>
        private static Mutex _mutex = null;
#pragma warning restore CS0169

        private App()
        {
            // Bound number boxes in Settings update their setting on every key; kept in step with
            // the converted value, "2." would show as "2" and a decimal could not be typed.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // set correct working directory.
            var fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
            // Relative paths used later then resolve against the executable's folder rather than
            // the folder the process was launched from.
            Directory.SetCurrentDirectory(fi.DirectoryName);

            // allow only a single instance to open at any given time
            _mutex = new Mutex(true, OpenSesameAppGUID, out bool createdNew);
            // When createdNew is false, another process already owns this name, so this copy shows
            // a notice and shuts down.
            if (!createdNew)
            {
                MessageBox.Show(FlavorManager.MainWindowTitle + " already running. Please re-open it from the taskbar.", "Attention");
                Current.Shutdown();
                return;
            }
            else
            {
                // Only the instance that owns the mutex registers the handler that closes it.
                Exit += new System.Windows.ExitEventHandler(CloseMutexHandler);
            }

            setupLogging();
            upgradeSettingsFromPreviousVersion();
            resetBetweenDevelopmentAndProduction();
        }

        protected virtual void CloseMutexHandler(object sender, EventArgs e)
        {
            _mutex?.Close();
        }

        private void setupLogging()
        {
            // configure serilog logging
            string logPath = FrameworkUtils.FullLogPath() + @"\" + FlavorManager.MainWindowTitle + @" - " + ".log";
            // Each log file is capped at 1L * 1024 * 1024 * 1024 = 1,073,741,824 bytes. The file
            // is shared so other processes can write to it, rolls daily and keeps 5 files.
            Log.Logger = new LoggerConfiguration()
              .MinimumLevel.Debug()
              .WriteTo.Console()
              .WriteTo.File(path: logPath,
                  fileSizeLimitBytes: 1L * 1024 * 1024 * 1024,
                  shared: true,
                  rollingInterval: RollingInterval.Day,
                  retainedFileCountLimit: 5)
              .CreateLogger();

            Log.Information("Starting application");

            // The hook is attached after Log.Logger is assigned, so the handler writes through the
            // configured logger.
            AppDomain.CurrentDomain.UnhandledException += logUnhandledExceptions;
        }

        [HandleProcessCorruptedStateExceptions]
        private async void logUnhandledExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so anything that is not an Exception is logged
            // with {@...} destructuring.
            if (e.ExceptionObject is Exception)
            {
                Log.Error((Exception)e.ExceptionObject, "Unhandled exception detected");
            }
            else
            {
                Log.Error("Unhandled object was thrown - {@thrownObject}", e.ExceptionObject);
            }
        }

        private void upgradeSettingsFromPreviousVersion()
        {
            // Upgrade copies values from the previous version's settings. Clearing the flag and
            // saving keeps the copy from running again on later starts.
            if (OpenSesameApp.Properties.Settings.Default.UpgradeRequired)
            {
                OpenSesameApp.Properties.Settings.Default.Upgrade();
                OpenSesameApp.Properties.Settings.Default.UpgradeRequired = false;
                OpenSesameApp.Properties.Settings.Default.Save();
            }
        }

        private void resetBetweenDevelopmentAndProduction()
        {
            // if the blank old development install, set for the first blank time
            if (string.IsNullOrEmpty(OpenSesameApp.Properties.Settings.Default.IsDevOrProd))
            {
                OpenSesameApp.Properties.Settings.Default.IsDevOrProd = "PROD";
                OpenSesameApp.Properties.Settings.Default.Save();
                return;
            }

            if (OpenSesameApp.Properties.Settings.Default.IsDevOrProd == "DEV")
            {
                // A "DEV" marker resets every setting to its default before it is marked "PROD".
                // Any other marker leaves the settings unchanged.
                OpenSesameApp.Properties.Settings.Default.Reset();
                OpenSesameApp.Properties.Settings.Default.IsDevOrProd = "PROD";
                OpenSesameApp.Properties.Settings.Default.Save();
            }
        }
    }
}
