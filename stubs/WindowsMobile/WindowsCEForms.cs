// Stand-in for Microsoft.WindowsCE.Forms of the .NET Compact Framework: the soft keyboard
// (InputPanel), and Message/MessageWindow as Frother sends WM_CUT, WM_COPY and WM_PASTE to a
// text box. Here there is no soft keyboard; the edit messages act on the control behind the handle.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// The soft keyboard. This machine has none: it shows nothing and covers no area.
    /// </summary>
    public class InputPanel : System.ComponentModel.Component
    {
        private bool _enabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (EnabledChanged != null)
                    EnabledChanged(this, EventArgs.Empty);
            }
        }

        public Rectangle Bounds
        {
            get { return Rectangle.Empty; }
        }
    }

    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
        public IntPtr Result;

        public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            Message m = new Message();
            m.HWnd = hWnd;
            m.Msg = msg;
            m.WParam = wparam;
            m.LParam = lparam;
            return m;
        }
    }

    public class MessageWindow
    {
        private const int WM_CUT = 0x300;
        private const int WM_COPY = 0x301;
        private const int WM_PASTE = 0x302;

        /// <summary>
        /// Carries out cut, copy or paste on the text box behind the handle; other messages are
        /// not handled.
        /// </summary>
        public static void SendMessage(ref Message m)
        {
            TextBoxBase box = Control.FromHandle(m.HWnd) as TextBoxBase;
            if (box == null)
                return;
            switch (m.Msg)
            {
                case WM_CUT:
                    box.Cut();
                    break;
                case WM_COPY:
                    box.Copy();
                    break;
                case WM_PASTE:
                    box.Paste();
                    break;
            }
        }
    }
}
