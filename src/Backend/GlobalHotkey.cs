/*
 * Registers a system-wide key combination with Windows and raises HotkeyPressed each time it is
 * pressed. Each instance takes a unique id from a shared counter, registers the hotkey against the
 * handle of one shared message window, and subscribes to that window's message events. Its handler
 * reacts only to WM_HOTKEY messages that carry its own id. Dispose, or failing that the finalizer,
 * unregisters the hotkey and unsubscribes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ManagedWinapi.Windows;

namespace Lantavel.EpicSnapr.Backend
{
    public class GlobalHotkey : IDisposable
    {
        //Modifiers:
        private const int ModAlt = 0x0001; //ALT

        private const int ModControl = 0x0002; //CTRL

        private const int ModShift = 0x0004; //SHIFT

        private const int ModWin = 0x0008; //WINDOWS

        private const int WmHotkey = 0x0312;
        private static readonly object MyStaticLock = new object();
        /// <summary>
        /// Ids are handed out by pre-increment, so the first instance gets 0xA001, the next 0xA002,
        /// and so on.
        /// </summary>
        private static int _hotkeyCounter = 0xA000;
        private readonly int _hotkeyIndex;

        private readonly IntPtr _hWnd;
        //http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/userinput/keyboardinput/virtualkeycodes.asp

        #region "dll imports"

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(
            IntPtr hWnd,
            int id,
            int fsModifiers,
            int vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        #endregion

        public GlobalHotkey(Keys keys, bool ctrl, bool alt, bool shift, bool winKey)
        {
            KeyCode = keys;
            Ctrl = ctrl;
            Alt = alt;
            Shift = shift;
            WindowsKey = winKey;
            EventDispatchingNativeWindow.Instance.EventHandler += NwEventHandler;

            lock (MyStaticLock)
            {
                // The lock keeps two constructors running at the same time from taking the same
                // id.
                _hotkeyIndex = ++_hotkeyCounter;
            }
            _hWnd = EventDispatchingNativeWindow.Instance.Handle;
            // The result of RegisterHotKey is not checked. If Windows refuses the combination, the
            // object is still built but HotkeyPressed never fires.
            Enable();
        }

        public Keys KeyCode { get; private set; }

        public bool Ctrl { get; private set; }

        public bool Alt { get; private set; }

        public bool Shift { get; private set; }

        public bool WindowsKey { get; private set; }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~GlobalHotkey()
        {
            Disable();
            EventDispatchingNativeWindow.Instance.EventHandler -= NwEventHandler;
        }

        /// <summary>
        /// Unregisters the hotkey and leaves the shared window at once. The window's handler list
        /// keeps every instance alive, so without this the finalizer never runs and the hotkey
        /// stays registered.
        /// </summary>
        public void Dispose()
        {
            Disable();
            EventDispatchingNativeWindow.Instance.EventHandler -= NwEventHandler;
            GC.SuppressFinalize(this);
        }

        private void Enable()
        {
            // Each modifier is a separate bit, so adding them works like a bitwise OR. For
            // example, Ctrl with Shift gives 0x0002 + 0x0004 = 0x0006.
            var modifiers = 0;

            if (Shift)
            {
                modifiers += ModShift;
            }
            if (Ctrl)
            {
                modifiers += ModControl;
            }
            if (Alt)
            {
                modifiers += ModAlt;
            }
            if (WindowsKey)
            {
                modifiers += ModWin;
            }

            RegisterHotKey(_hWnd, _hotkeyIndex, modifiers, (int)KeyCode);
        }

        private void Disable()
        {
            UnregisterHotKey(_hWnd, _hotkeyIndex);
        }

        public event EventHandler HotkeyPressed;

        /// <summary>
        /// All instances share one message window. An instance that recognises its own id sets
        /// handled, and the other handlers then return early.
        /// </summary>
        private void NwEventHandler(ref Message m, ref bool handled)
        {
            if (handled)
            {
                return;
            }
            // WParam of a WM_HOTKEY message holds the id passed to RegisterHotKey, which ties the
            // message to this instance.
            if (m.Msg != WmHotkey || m.WParam.ToInt32() != _hotkeyIndex)
            {
                return;
            }
            if (HotkeyPressed != null)
            {
                HotkeyPressed(this, EventArgs.Empty);
            }
            handled = true;
        }
    }
}
