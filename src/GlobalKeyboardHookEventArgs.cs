/*
 * Carries one low-level keyboard event and its keyboard state to handlers; inheriting
 * HandledEventArgs gives them a Handled flag to mark the event handled. The constructor sets both
 * properties, which are read-only from outside.
 */
using System.ComponentModel;

namespace OpenSesameApp
{
    class GlobalKeyboardHookEventArgs : HandledEventArgs
    {
        public GlobalKeyboardHook.KeyboardState KeyboardState { get; private set; }
        public GlobalKeyboardHook.LowLevelKeyboardInputEvent KeyboardData { get; private set; }

        public GlobalKeyboardHookEventArgs(
            GlobalKeyboardHook.LowLevelKeyboardInputEvent keyboardData,
            GlobalKeyboardHook.KeyboardState keyboardState)
        {
            KeyboardData = keyboardData;
            KeyboardState = keyboardState;
        }
    }
}
