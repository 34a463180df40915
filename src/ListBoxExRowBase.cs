using System;
using System.Drawing;
using System.Windows.Forms;

namespace dive
{
    /// <summary>
    /// The base of every row of a ListBoxEx. The list sets Parent and Width when the row is added,
    /// and Top when it lays the rows out; a row measures its own Height.
    /// </summary>
    internal abstract class ListBoxExRow
    {
        protected ListBoxEx _parent;
        protected int _width;
        protected int _height;

        public ListBoxEx Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public virtual int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public virtual int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// The row's top within all rows of the list.
        /// </summary>
        public int Top
        {
            get;
            set;
        }

        public bool Selected
        {
            get;
            set;
        }

        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the list fills the selected row's background before the row draws itself.
        /// </summary>
        public virtual bool DrawingSelectedBackground
        {
            get { return true; }
        }

        /// <summary>
        /// Called when the row is clicked; true means the click is handled and the list raises no
        /// Click of its own.
        /// </summary>
        public virtual bool OnClick()
        {
            return false;
        }

        /// <summary>
        /// A text colour that reads on the given background: black on light, white on dark.
        /// </summary>
        protected Color CalcTextColor(Color background)
        {
            return background.GetBrightness() > 0.5f ? Color.Black : Color.White;
        }

        public abstract void Draw(Graphics g, int x, int y, bool tinydraw, bool selected);
    }

    /// <summary>
    /// The "more" row at the end of a timeline: a centred label, a progress bar while a request
    /// reads, and a Click of its own.
    /// </summary>
    internal class ListBoxExRowMore : ListBoxExRow
    {
        private const int vpadding = 16;
        private static Font fontText = new Font("Tahoma", 9, FontStyle.Bold);

        private string _text;

        public event EventHandler Click;

        public ListBoxExRowMore(string text)
        {
            _text = text;
            Cursor = "";
            _height = (int)"T".MeasureString(fontText).Height + vpadding * 2;
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (_parent != null)
                    _parent.Invalidate();
            }
        }

        /// <summary>
        /// Where the next page starts (a status id or a cursor), kept for the row's owner.
        /// </summary>
        public string Cursor
        {
            get;
            set;
        }

        public long ProgressMax
        {
            get;
            set;
        }

        public long ProgressValue
        {
            get;
            set;
        }

        public override bool OnClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected)
        {
            if (ProgressMax > 0 && ProgressValue > 0)
            {
                int w = (int)(_width * Math.Min(ProgressValue, ProgressMax) / ProgressMax);
                using (SolidBrush brush = new SolidBrush(_parent.SelectedBackColor))
                    g.FillRectangle(brush, x, y + _height - 4, w, 3);
            }
            SizeF size = _text.MeasureString(fontText);
            using (SolidBrush brush = new SolidBrush(_parent.ForeColor))
                g.DrawString(_text, fontText, brush, x + (_width - size.Width) / 2, y + vpadding);
            using (Pen pen = new Pen(_parent.LineColor))
                g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
        }
    }

    /// <summary>
    /// A bookmark in the bookmark view: its type over its name, drawn like ListBoxExRowText.
    /// </summary>
    internal class ListBoxExRowBookmark : ListBoxExRowText
    {
        public ListBoxExRowBookmark(Bookmark item)
            : base(item.Type, item.Value, true)
        {
            Item = item;
        }

        public Bookmark Item
        {
            get;
            private set;
        }
    }
}
