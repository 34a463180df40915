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
    /// that sets handled keeps the message from the control. The messages are taken from the
    /// message loop by a message filter.
    /// </summary>
    internal static class WndProcHooker
    {
        public delegate int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled);

        private static Dictionary<Control, Dictionary<uint, WndProcCallback>> _hooks = new Dictionary<Control, Dictionary<uint, WndProcCallback>>();
        private static Filter _filter;

        public static void HookWndProc(Control control, WndProcCallback callback, uint msg)
        {
            if (_filter == null)
            {
                _filter = new Filter();
                Application.AddMessageFilter(_filter);
            }
            Dictionary<uint, WndProcCallback> callbacks;
            if (!_hooks.TryGetValue(control, out callbacks))
            {
                callbacks = new Dictionary<uint, WndProcCallback>();
                _hooks.Add(control, callbacks);
                control.Disposed += delegate { _hooks.Remove(control); };
            }
            callbacks[msg] = callback;
        }

        private class Filter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                Control control = Control.FromHandle(m.HWnd);
                Dictionary<uint, WndProcCallback> callbacks;
                WndProcCallback callback;
                if (control == null || !_hooks.TryGetValue(control, out callbacks) || !callbacks.TryGetValue((uint)m.Msg, out callback))
                    return false;
                bool handled = false;
                m.Result = (IntPtr)callback(m.HWnd, (uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64(), ref handled);
                return handled;
            }
        }
    }
}
