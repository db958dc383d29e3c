// Stands in for EventDispatchingNativeWindow of the Managed Windows API (namespace
// ManagedWinapi.Windows), which no package registry serves. Written from GlobalHotkey's calls:
// one shared hidden native window that hands each of its messages to the EventHandler handlers.
using System.Windows.Forms;

namespace ManagedWinapi.Windows
{
    /// <summary>
    /// Handles a window message; setting handled keeps it from the default handling.
    /// </summary>
    public delegate void WndProcEventHandler(ref Message m, ref bool handled);

    public class EventDispatchingNativeWindow : NativeWindow
    {
        private static readonly object MyStaticLock = new object();
        private static EventDispatchingNativeWindow _instance;

        private EventDispatchingNativeWindow()
        {
            CreateHandle(new CreateParams());
        }

        public static EventDispatchingNativeWindow Instance
        {
            get
            {
                lock (MyStaticLock)
                {
                    return _instance ?? (_instance = new EventDispatchingNativeWindow());
                }
            }
        }

        public event WndProcEventHandler EventHandler;

        protected override void WndProc(ref Message m)
        {
            var handled = false;
            if (EventHandler != null)
            {
                EventHandler(ref m, ref handled);
            }
            if (!handled)
            {
                base.WndProc(ref m);
            }
        }
    }
}
