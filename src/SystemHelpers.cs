using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace OpenSesameApp
{
    /// <summary>
    /// Screen DPI, time, and the z-order and Alt+Tab handling of the app's windows.
    /// </summary>
    public static class SystemHelpers
    {
        private const double StandardDpi = 96;

        private static double dpiX;
        private static double dpiY;
        private static bool dpiRead;

        internal const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_APPWINDOW = 0x00040000;
        private static readonly IntPtr HWND_TOP = new IntPtr(0);
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Reads the screen DPI (through System.Drawing) and keeps it for the scale helpers.
        /// </summary>
        public static void getActualDPI()
        {
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = graphics.DpiX;
                dpiY = graphics.DpiY;
            }
            dpiRead = true;
        }

        /// <summary>
        /// Pixels per WPF unit horizontally (DPI / 96).
        /// </summary>
        public static double getDpiXScale()
        {
            if (!dpiRead)
            {
                getActualDPI();
            }
            return dpiX / StandardDpi;
        }

        public static double getDpiYScale()
        {
            if (!dpiRead)
            {
                getActualDPI();
            }
            return dpiY / StandardDpi;
        }

        /// <summary>
        /// Screen pixels to WPF units.
        /// </summary>
        public static int fixDpiX(int x)
        {
            return (int)(x / getDpiXScale());
        }

        public static int fixDpiY(int y)
        {
            return (int)(y / getDpiYScale());
        }

        public static long currentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Raises the window above the other windows of its band (top-most or not), without
        /// activating it; a minimised window is restored.
        /// </summary>
        public static void bringWindowToTop(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
            if (!window.Topmost)
            {
                SetWindowPos(hwnd, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Raises a window that has no taskbar button (overlays, the action bar) without
        /// activating it.
        /// </summary>
        public static void bringNoTaskbarWindowToTop(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetWindowPos(hwnd, window.Topmost ? HWND_TOPMOST : HWND_TOP, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }

        /// <summary>
        /// Gives the window the tool-window style, which keeps it out of Alt+Tab.
        /// </summary>
        public static void removeFromAltTab(Window window)
        {
            // Callers do this before Show, so the handle is made here.
            IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();
            int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            exStyle = (exStyle | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW;
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle);
        }

        /// <summary>
        /// A window without a taskbar button can drop behind other windows when it loses
        /// activation although it is top-most; it is raised again each time.
        /// </summary>
        public static void fixTopMostForNoTaskbarWindows(Window window)
        {
            window.Deactivated += (sender, e) =>
            {
                if (window.Topmost)
                {
                    bringNoTaskbarWindowToTop(window);
                }
            };
        }
    }
}
