using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace OpenSesameApp.Utils
{
    public static class FrameworkUtils
    {
        /// <summary>
        /// The per-user log folder (under the local application data), created when missing.
        /// </summary>
        public static string FullLogPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                       Assembly.GetExecutingAssembly().GetName().Name,
                                       "Logs");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Size of the primary screen in pixels.
        /// </summary>
        public static Size getScreenSize()
        {
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            return new Size(bounds.Width, bounds.Height);
        }

        /// <summary>
        /// Runs the action at once on the UI thread, otherwise waits for the UI thread to run it.
        /// </summary>
        public static void runOnMainThread(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public static void runOnMainThread(Delegate method, params object[] args)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                method.DynamicInvoke(args);
            }
            else
            {
                dispatcher.Invoke(method, args);
            }
        }

        public static void shutDownApplication()
        {
            runOnMainThread(() => Application.Current.Shutdown());
        }
    }
}
