/*
 * Routes keyboard input to registered actions through two paths. Gestures that carry modifiers are
 * registered with HotKeyHelper against the listening window, and HandleHotKey dispatches them from
 * hotKeyActions. Gestures without modifiers go through the GlobalKeyboardHook, where
 * HandleSingleKey converts the virtual code to a WPF Key and looks it up in singleKeyHandlers.
 * Registering the same gesture or key again replaces the earlier handler. Dispose releases the
 * helper, the hook and the unhandled-exception subscription only once, and unregisterAll empties
 * both maps.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace OpenSesameApp.KeyListeners
{
    /// <summary>
    /// Manages all the hotkeys and the actions bound to them.
    /// 
    /// Also, handles other key listeners not defined as hotkeys.
    /// </summary>
    class KeyListenerManager : IDisposable
    {

        public delegate void singleKeyEventHandler(GlobalKeyboardHook.KeyboardState keyState);

        private HotKeyHelper hotKeysHelper;
        private GlobalKeyboardHook globalKeyboardHook;
        private bool disposed = false;

        private Dictionary<SesameKeyGesture, Action> hotKeyActions = new Dictionary<SesameKeyGesture, Action>();
        private Dictionary<Key, singleKeyEventHandler> singleKeyHandlers = new Dictionary<Key, singleKeyEventHandler>();

        public KeyListenerManager(Window listeningWindow)
        {

            this.hotKeysHelper = new HotKeyHelper(listeningWindow, this.HandleHotKey);
            this.globalKeyboardHook = new GlobalKeyboardHook();
            this.globalKeyboardHook.KeyboardPressed += this.HandleSingleKey;

            // Clean up in case of a crash
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
        }

        public void listenForHotKey(SesameKeyGesture keyGesture, Action handler)
        {
            if (keyGesture.Modifiers == ModifierKeys.None)
            {
                // Plain keys are wrapped so the action fires once, on release. The wrapper still
                // receives the key-down event, so HandleSingleKey marks both the press and the
                // release as handled.
                this.singleKeyHandlers[keyGesture.Key] = (keyState) => { if(keyState == GlobalKeyboardHook.KeyboardState.KeyUp) handler(); };
            }
            else
            {
                // The dictionary lookup depends on SesameKeyGesture's Equals and GetHashCode. An
                // equal gesture built later therefore finds this same action.
                this.hotKeyActions[keyGesture] = handler;
                this.hotKeysHelper.ListenForHotKey(keyGesture);
            }

        }

        public void listenForKeyEvents(SesameKeyGesture keyGesture, singleKeyEventHandler handler)
        {

            if (keyGesture.Modifiers != ModifierKeys.None)
            {
                // Raw up and down states are only delivered for single keys. HandleSingleKey
                // ignores modifiers, so a handler registered for A would also fire while Ctrl is
                // held.
                throw new Exception("Cannot listen on key combination events");
            }

            this.singleKeyHandlers[keyGesture.Key] = handler;
        }


        private void HandleHotKey(SesameKeyGesture keyGesture)
        {
            // Assumes every gesture the helper reports has an entry here. An unknown gesture makes
            // the indexer throw KeyNotFoundException.
            this.hotKeyActions[keyGesture]();
        }

        private void HandleSingleKey(object sender, GlobalKeyboardHookEventArgs e)
        {
            Key key = KeyInterop.KeyFromVirtualKey(e.KeyboardData.VirtualCode);
            // Keys with no handler return early and are never marked handled.
            if (!this.singleKeyHandlers.ContainsKey(key)) return;
            this.singleKeyHandlers[key](e.KeyboardState);
            e.Handled = true;
        }

        // Clears out all the hotkeys. Necessary if the window is destroyed and a new one is to be created
        public void unregisterAll()
        {
            this.hotKeysHelper.clearHotKeys();
            this.hotKeyActions.Clear();
            this.singleKeyHandlers.Clear();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeated calls from Dispose, the finalizer or the crash handler
        /// into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            this.hotKeysHelper.Dispose();
            AppDomain.CurrentDomain.UnhandledException -= this.CurrentDomain_UnhandledException;

            if (this.globalKeyboardHook != null)
                this.globalKeyboardHook.Dispose();

            this.disposed = true;
        }
        ~KeyListenerManager()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// On an unhandled exception the hotkeys and the hook are released before the process goes
        /// down.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            this.Dispose();
        }
    }
}
