using System;
using System.Collections.Generic;

namespace System.Windows.Forms
{
    internal enum WinMsgs : uint
    {
        WM_GESTURE = 0x0119,
        WM_LBUTTONDOWN = 0x0201,
        WM_RBUTTONDOWN = 0x0204,
    }

    /// <summary>
    /// Runs a callback for one window message of a control before the control sees it; a callback
    /// that sets handled keeps the message from the control.
    /// </summary>
    internal static class WndProcHooker
    {
        public delegate int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled);

        private static Dictionary<Control, HookedWindow> _windows = new Dictionary<Control, HookedWindow>();

        public static void HookWndProc(Control control, WndProcCallback callback, uint msg)
        {
            HookedWindow window;
            if (!_windows.TryGetValue(control, out window))
            {
                window = new HookedWindow(control);
                _windows.Add(control, window);
            }
            window.Callbacks[msg] = callback;
        }

        private class HookedWindow : NativeWindow
        {
            public Dictionary<uint, WndProcCallback> Callbacks = new Dictionary<uint, WndProcCallback>();

            public HookedWindow(Control control)
            {
                if (control.IsHandleCreated)
                    AssignHandle(control.Handle);
                control.HandleCreated += delegate { AssignHandle(control.Handle); };
                control.HandleDestroyed += delegate { ReleaseHandle(); };
                control.Disposed += delegate { _windows.Remove(control); };
            }

            protected override void WndProc(ref Message m)
            {
                WndProcCallback callback;
                if (Callbacks.TryGetValue((uint)m.Msg, out callback))
                {
                    bool handled = false;
                    int result = callback(m.HWnd, (uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64(), ref handled);
                    if (handled)
                    {
                        m.Result = (IntPtr)result;
                        return;
                    }
                }
                base.WndProc(ref m);
            }
        }
    }
}
