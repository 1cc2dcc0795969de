using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace OpenSesameApp.Utils
{
    /// <summary>
    /// Tells a window when a video capture device (camera) is plugged in or removed.
    /// </summary>
    public static class USBUtils
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        // KSCATEGORY_CAPTURE: the interface class cameras register (on every Windows version).
        private static readonly Guid KSCATEGORY_CAPTURE = new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        private static IntPtr notificationHandle = IntPtr.Zero;
        private static HwndSource source;
        private static HwndSourceHook hook;
        private static Action onDeviceChanged;

        /// <summary>
        /// The window must already have its handle (call from OnSourceInitialized or later).
        /// </summary>
        public static void RegisterUsbDeviceNotification(Window window, Action onChanged)
        {
            IntPtr windowHandle = new WindowInteropHelper(window).Handle;

            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            filter.dbcc_classguid = KSCATEGORY_CAPTURE;

            onDeviceChanged = onChanged;
            source = HwndSource.FromHwnd(windowHandle);
            hook = HwndHook;
            source.AddHook(hook);
            notificationHandle = RegisterDeviceNotification(windowHandle, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        public static void UnregisterUsbDeviceNotification()
        {
            if (notificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(notificationHandle);
                notificationHandle = IntPtr.Zero;
            }
            if (source != null)
            {
                source.RemoveHook(hook);
                source = null;
            }
            onDeviceChanged = null;
        }

        private static IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                int eventType = wParam.ToInt32();
                Action action = onDeviceChanged;
                if ((eventType == DBT_DEVICEARRIVAL || eventType == DBT_DEVICEREMOVECOMPLETE) && action != null)
                {
                    // WM_DEVICECHANGE is a sent message: run the action after it returns, so the
                    // action may use COM (the camera list does).
                    source.Dispatcher.BeginInvoke(action);
                }
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
