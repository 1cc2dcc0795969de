using System;
using System.Runtime.InteropServices;

namespace OpenSesameApp.Utils
{
    /// <summary>
    /// Moves the system cursor and sends mouse button and wheel input. Coordinates are screen
    /// pixels; every call first places the cursor at (x, y).
    /// </summary>
    public static class MouseController
    {
        private const uint INPUT_MOUSE = 0;
        private const uint MOUSEEVENTF_LEFTDOWN = 0x0002;
        private const uint MOUSEEVENTF_LEFTUP = 0x0004;
        private const uint MOUSEEVENTF_RIGHTDOWN = 0x0008;
        private const uint MOUSEEVENTF_RIGHTUP = 0x0010;
        private const uint MOUSEEVENTF_WHEEL = 0x0800;

        /// <summary>
        /// Wheel delta sent per call at full speed. ScrollAction calls Wheel once per camera frame,
        /// so at about 30 frames a second full speed is about ten notches (120 each) a second.
        /// </summary>
        private const int MaxWheelDeltaPerCall = 40;

        [StructLayout(LayoutKind.Sequential)]
        private struct MOUSEINPUT
        {
            public int dx;
            public int dy;
            public uint mouseData;
            public uint dwFlags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        // Only the mouse member of the union is declared: it is the largest one, so the size of
        // INPUT matches Windows' on both x86 and x64.
        [StructLayout(LayoutKind.Explicit)]
        private struct InputUnion
        {
            [FieldOffset(0)]
            public MOUSEINPUT mi;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct INPUT
        {
            public uint type;
            public InputUnion u;
        }

        public static void MoveTo(int x, int y)
        {
            SetCursorPos(x, y);
        }

        public static void LeftClick(int x, int y)
        {
            SetCursorPos(x, y);
            sendMouseInput(0, MOUSEEVENTF_LEFTDOWN, MOUSEEVENTF_LEFTUP);
        }

        public static void LeftDown(int x, int y)
        {
            SetCursorPos(x, y);
            sendMouseInput(0, MOUSEEVENTF_LEFTDOWN);
        }

        public static void LeftUp(int x, int y)
        {
            SetCursorPos(x, y);
            sendMouseInput(0, MOUSEEVENTF_LEFTUP);
        }

        public static void RightClick(int x, int y)
        {
            SetCursorPos(x, y);
            sendMouseInput(0, MOUSEEVENTF_RIGHTDOWN, MOUSEEVENTF_RIGHTUP);
        }

        public static void RightDown(int x, int y)
        {
            SetCursorPos(x, y);
            sendMouseInput(0, MOUSEEVENTF_RIGHTDOWN);
        }

        public static void RightUp(int x, int y)
        {
            SetCursorPos(x, y);
            sendMouseInput(0, MOUSEEVENTF_RIGHTUP);
        }

        /// <summary>
        /// speed is -1..1; positive scrolls up (wheel away from the user).
        /// </summary>
        public static void Wheel(int x, int y, double speed)
        {
            int delta = (int)Math.Round(speed * MaxWheelDeltaPerCall);
            if (delta == 0)
                return;
            SetCursorPos(x, y);
            sendMouseInput(unchecked((uint)delta), MOUSEEVENTF_WHEEL);
        }

        private static void sendMouseInput(uint mouseData, params uint[] flags)
        {
            INPUT[] inputs = new INPUT[flags.Length];
            for (int i = 0; i < flags.Length; i++)
            {
                inputs[i].type = INPUT_MOUSE;
                inputs[i].u.mi.mouseData = mouseData;
                inputs[i].u.mi.dwFlags = flags[i];
            }
            SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(INPUT)));
        }

        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
    }
}
