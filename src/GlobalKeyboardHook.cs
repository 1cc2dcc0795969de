using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace OpenSesameApp
{
    /// <summary>
    /// System-wide low-level keyboard hook (WH_KEYBOARD_LL). Every key event is raised through
    /// KeyboardPressed; a subscriber that sets Handled swallows the key.
    /// The hook runs on the thread that created it, which must pump messages (the UI thread).
    /// </summary>
    internal class GlobalKeyboardHook : IDisposable
    {
        public enum KeyboardState
        {
            KeyDown = 0x0100,
            KeyUp = 0x0101,
            SysKeyDown = 0x0104,
            SysKeyUp = 0x0105
        }

        // KBDLLHOOKSTRUCT
        [StructLayout(LayoutKind.Sequential)]
        public struct LowLevelKeyboardInputEvent
        {
            public int VirtualCode;
            public int HardwareScanCode;
            public int Flags;
            public int TimeStamp;
            public IntPtr AdditionalInformation;
        }

        public event EventHandler<GlobalKeyboardHookEventArgs> KeyboardPressed;

        private const int WH_KEYBOARD_LL = 13;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        // Held in a field so the GC does not collect the delegate while Windows still calls it.
        private readonly HookProc hookProc;
        private IntPtr hookHandle = IntPtr.Zero;

        public GlobalKeyboardHook()
        {
            this.hookProc = this.LowLevelKeyboardProc;
            this.hookHandle = SetWindowsHookEx(WH_KEYBOARD_LL, this.hookProc, GetModuleHandle("user32"), 0);
            if (this.hookHandle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to install the keyboard hook");
            }
        }

        private IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                int message = wParam.ToInt32();
                if (Enum.IsDefined(typeof(KeyboardState), message))
                {
                    LowLevelKeyboardInputEvent data = (LowLevelKeyboardInputEvent)Marshal.PtrToStructure(lParam, typeof(LowLevelKeyboardInputEvent));
                    GlobalKeyboardHookEventArgs args = new GlobalKeyboardHookEventArgs(data, (KeyboardState)message);
                    this.KeyboardPressed?.Invoke(this, args);
                    if (args.Handled)
                    {
                        // A non-zero return keeps the key from the rest of the system.
                        return (IntPtr)1;
                    }
                }
            }
            return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }

        public void Dispose()
        {
            if (this.hookHandle != IntPtr.Zero)
            {
                UnhookWindowsHookEx(this.hookHandle);
                this.hookHandle = IntPtr.Zero;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hHook);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);
    }
}
