using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Serilog;

namespace OpenSesameApp.KeyListeners
{
    /// <summary>
    /// Registers system-wide hotkeys (RegisterHotKey) on a window and calls the handler with the
    /// pressed gesture when the window receives WM_HOTKEY.
    /// </summary>
    public class HotKeyHelper : IDisposable
    {
        private const int WM_HOTKEY = 0x0312;

        private readonly IntPtr windowHandle;
        private readonly HwndSource source;
        private readonly HwndSourceHook hook;
        private readonly Action<SesameKeyGesture> onHotKeyPressed;
        private readonly Dictionary<int, SesameKeyGesture> registeredHotKeys = new Dictionary<int, SesameKeyGesture>();
        private int nextId = 1;

        /// <summary>
        /// The window must already have its handle (call from OnSourceInitialized or later).
        /// </summary>
        public HotKeyHelper(Window window, Action<SesameKeyGesture> onHotKeyPressed)
        {
            this.onHotKeyPressed = onHotKeyPressed;
            this.windowHandle = new WindowInteropHelper(window).Handle;
            this.source = HwndSource.FromHwnd(this.windowHandle);
            this.hook = this.HwndHook;
            this.source.AddHook(this.hook);
        }

        public void ListenForHotKey(SesameKeyGesture keyGesture)
        {
            HotKeyModifiers modifiers = 0;
            if ((keyGesture.Modifiers & ModifierKeys.Alt) != 0) modifiers |= HotKeyModifiers.Alt;
            if ((keyGesture.Modifiers & ModifierKeys.Control) != 0) modifiers |= HotKeyModifiers.Control;
            if ((keyGesture.Modifiers & ModifierKeys.Shift) != 0) modifiers |= HotKeyModifiers.Shift;
            if ((keyGesture.Modifiers & ModifierKeys.Windows) != 0) modifiers |= HotKeyModifiers.WindowsKey;

            int id = this.nextId++;
            int virtualKey = KeyInterop.VirtualKeyFromKey(keyGesture.Key);
            // Windows refuses a combination that is already registered (also by this window);
            // the first registration then stays.
            if (!RegisterHotKey(this.windowHandle, id, (uint)modifiers, (uint)virtualKey))
            {
                Log.Warning("Could not register hotkey {0} (error {1})", keyGesture, Marshal.GetLastWin32Error());
                return;
            }
            this.registeredHotKeys[id] = keyGesture;
        }

        public void clearHotKeys()
        {
            foreach (int id in this.registeredHotKeys.Keys)
            {
                UnregisterHotKey(this.windowHandle, id);
            }
            this.registeredHotKeys.Clear();
        }

        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY)
            {
                SesameKeyGesture keyGesture;
                if (this.registeredHotKeys.TryGetValue(wParam.ToInt32(), out keyGesture))
                {
                    handled = true;
                    this.onHotKeyPressed(keyGesture);
                }
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            this.clearHotKeys();
            this.source.RemoveHook(this.hook);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
