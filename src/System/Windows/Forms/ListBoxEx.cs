using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using dive;

namespace System.Windows.Forms
{
    /// <summary>
    /// Owner-drawn scrolling list of rows of any height. ScrollTop is the pixel offset of the view
    /// into all rows; dragging scrolls, and a short tap selects the row, calls its OnClick and
    /// raises Click.
    /// </summary>
    internal class ListBoxEx : Control
    {
        /// <summary>
        /// A release within this many pixels of the press counts as a tap rather than a drag.
        /// </summary>
        private const int ClickRadius = 16;
        private const int ScrollBarWidth = 4;

        private int _scrollTop;
        private int _selectedIndex = -1;
        private bool _screenUpdating = true;
        private bool _pressing;
        private bool _dragging;
        private Point _startDrag;
        private int _startScrollTop;
        private int _lastY;
        private int _velocity;
        private Timer _inertia;

        public ListBoxEx()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, false);
            Items = new ListBoxExItems(this);
            Border = new ListBoxExBorder();
            SelectionMode = SelectionMode.One;
            SelectedBackColor = Color.FromArgb(49, 199, 214);
            LineColor = Color.Gray;
            ScrollBarColor = Color.DarkGray;
            _inertia = new Timer();
            _inertia.Interval = 30;
            _inertia.Tick += new EventHandler(Inertia_Tick);
        }

        public ListBoxExItems Items { get; private set; }

        public ListBoxExBorder Border { get; private set; }

        public SelectionMode SelectionMode { get; set; }

        public Color SelectedBackColor { get; set; }

        public Color LineColor { get; set; }

        public Color ScrollBarColor { get; set; }

        public bool InertiaScroll { get; set; }

        public Image BackGroundImage { get; set; }

        /// <summary>
        /// 0 to 8: upper left, upper centre, upper right, left, centre, right, lower left, lower
        /// centre, lower right.
        /// </summary>
        public int BackGroundAlignment { get; set; }

        private int _rowsHeight;

        /// <summary>
        /// The height of all rows.
        /// </summary>
        public int RowsHeight
        {
            get
            {
                LayoutRows();
                return _rowsHeight;
            }
        }

        /// <summary>
        /// While false the list does not repaint; setting it true lays out and repaints.
        /// </summary>
        public bool ScreenUpdating
        {
            get { return _screenUpdating; }
            set
            {
                _screenUpdating = value;
                if (value)
                {
                    LayoutRows();
                    Invalidate();
                }
            }
        }

        public int ScrollTop
        {
            get { return _scrollTop; }
            set
            {
                int top = Math.Max(0, Math.Min(value, RowsHeight - ClientSize.Height));
                if (top != _scrollTop)
                {
                    _scrollTop = top;
                    Invalidate();
                }
            }
        }

        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count)
                    value = -1;
                if (_selectedIndex == value)
                    return;
                _selectedIndex = value;
                if (value != -1)
                    ScrollIntoView(Items[value]);
                Invalidate();
                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        public void ClearSelected()
        {
            foreach (ListBoxExRow row in Items)
                row.Selected = false;
            SelectedIndex = -1;
            Invalidate();
        }

        /// <summary>
        /// The index of the row at a point of the control, or -1.
        /// </summary>
        public int IndexFromPoint(int y)
        {
            int top = y + _scrollTop;
            for (int i = 0; i < Items.Count; i++)
            {
                if (top >= Items[i].Top && top < Items[i].Top + Items[i].Height)
                    return i;
            }
            return -1;
        }

        private void ScrollIntoView(ListBoxExRow row)
        {
            if (row.Top < _scrollTop)
                ScrollTop = row.Top;
            else if (row.Top + row.Height > _scrollTop + ClientSize.Height)
                ScrollTop = row.Top + row.Height - ClientSize.Height;
        }

        internal int RowWidth
        {
            get { return Math.Max(ClientSize.Width - ScrollBarWidth, 1); }
        }

        /// <summary>
        /// Sets each row's Top from the heights above it.
        /// </summary>
        internal void LayoutRows()
        {
            int top = 0;
            foreach (ListBoxExRow row in Items)
            {
                row.Top = top;
                top += row.Height;
            }
            _rowsHeight = top;
            if (_scrollTop > Math.Max(0, top - ClientSize.Height))
                _scrollTop = Math.Max(0, top - ClientSize.Height);
        }

        internal void ItemsChanged()
        {
            if (_selectedIndex >= Items.Count)
                _selectedIndex = -1;
            LayoutRows();
            if (_screenUpdating)
                Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            foreach (ListBoxExRow row in Items)
                row.Width = RowWidth;
            LayoutRows();
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!_screenUpdating)
                return;
            LayoutRows();
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            if (BackGroundImage != null)
            {
                int col = BackGroundAlignment % 3;
                int line = BackGroundAlignment / 3;
                g.DrawImage(BackGroundImage,
                    (ClientSize.Width - BackGroundImage.Width) * col / 2,
                    (ClientSize.Height - BackGroundImage.Height) * line / 2,
                    BackGroundImage.Width, BackGroundImage.Height);
            }
            for (int i = 0; i < Items.Count; i++)
            {
                ListBoxExRow row = Items[i];
                int y = row.Top - _scrollTop;
                if (y + row.Height <= 0)
                    continue;
                if (y >= ClientSize.Height)
                    break;
                bool selected = SelectionMode == SelectionMode.One ? i == _selectedIndex : row.Selected;
                if (selected && row.DrawingSelectedBackground)
                {
                    using (SolidBrush brush = new SolidBrush(SelectedBackColor))
                        g.FillRectangle(brush, 0, y, row.Width, row.Height);
                }
                row.Draw(g, 0, y, _dragging, selected);
            }
            using (Pen pen = new Pen(LineColor))
            {
                if (Border.Top)
                    g.DrawLine(pen, 0, 0, ClientSize.Width, 0);
                if (Border.Bottom)
                    g.DrawLine(pen, 0, ClientSize.Height - 1, ClientSize.Width, ClientSize.Height - 1);
            }
            if (RowsHeight > ClientSize.Height)
            {
                int barHeight = Math.Max(ClientSize.Height * ClientSize.Height / RowsHeight, 16);
                int barTop = (ClientSize.Height - barHeight) * _scrollTop / (RowsHeight - ClientSize.Height);
                using (SolidBrush brush = new SolidBrush(ScrollBarColor))
                    g.FillRectangle(brush, ClientSize.Width - ScrollBarWidth, barTop, ScrollBarWidth, barHeight);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            _inertia.Enabled = false;
            if (e.Button == MouseButtons.Right)
            {
                // The context menu acts on the row under the pointer.
                int index = IndexFromPoint(e.Y);
                if (index != -1 && SelectionMode == SelectionMode.One)
                    SelectedIndex = index;
                return;
            }
            _pressing = true;
            _dragging = false;
            _startDrag = e.Location;
            _startScrollTop = _scrollTop;
            _lastY = e.Y;
            _velocity = 0;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_pressing)
                return;
            if (!_dragging && Math.Abs(e.Y - _startDrag.Y) > ClickRadius)
                _dragging = true;
            if (_dragging)
            {
                _velocity = _lastY - e.Y;
                _lastY = e.Y;
                ScrollTop = _startScrollTop + _startDrag.Y - e.Y;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!_pressing)
                return;
            _pressing = false;
            if (_dragging)
            {
                _dragging = false;
                if (InertiaScroll && _velocity != 0)
                    _inertia.Enabled = true;
                Invalidate();
                return;
            }
            ClickRow(IndexFromPoint(e.Y));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollTop -= e.Delta / 2;
        }

        private void Inertia_Tick(object sender, EventArgs e)
        {
            int before = _scrollTop;
            ScrollTop += _velocity;
            _velocity = _velocity * 9 / 10;
            if (_velocity == 0 || before == _scrollTop)
                _inertia.Enabled = false;
        }

        /// <summary>
        /// Selects the row (or toggles it in a multiple selection), calls its OnClick and then
        /// raises Click.
        /// </summary>
        internal void ClickRow(int index)
        {
            if (index == -1)
                return;
            ListBoxExRow row = Items[index];
            if (SelectionMode == SelectionMode.MultiSimple || SelectionMode == SelectionMode.MultiExtended)
            {
                row.Selected = !row.Selected;
                Invalidate();
            }
            else if (SelectionMode == SelectionMode.One)
            {
                SelectedIndex = index;
            }
            if (!row.OnClick())
                OnClick(EventArgs.Empty);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Up:
                    if (_selectedIndex > 0)
                        SelectedIndex = _selectedIndex - 1;
                    e.Handled = true;
                    break;
                case Keys.Down:
                    if (_selectedIndex < Items.Count - 1)
                        SelectedIndex = _selectedIndex + 1;
                    e.Handled = true;
                    break;
                case Keys.Enter:
                    ClickRow(_selectedIndex);
                    e.Handled = true;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inertia.Dispose();
            base.Dispose(disposing);
        }
    }

    internal class ListBoxExBorder
    {
        public bool Top { get; set; }

        public bool Bottom { get; set; }
    }

    /// <summary>
    /// The rows of a ListBoxEx. Adding a row gives it the list as Parent and the list's width.
    /// </summary>
    internal class ListBoxExItems : IEnumerable<ListBoxExRow>
    {
        private readonly ListBoxEx _owner;
        private readonly List<ListBoxExRow> _rows = new List<ListBoxExRow>();

        public ListBoxExItems(ListBoxEx owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        public ListBoxExRow this[int index]
        {
            get { return _rows[index]; }
        }

        public void Add(ListBoxExRow row)
        {
            Insert(_rows.Count, row);
        }

        public void Insert(int index, ListBoxExRow row)
        {
            row.Parent = _owner;
            row.Width = _owner.RowWidth;
            _rows.Insert(index, row);
            _owner.ItemsChanged();
        }

        public void Remove(ListBoxExRow row)
        {
            _rows.Remove(row);
            _owner.ItemsChanged();
        }

        public void RemoveAt(int index)
        {
            _rows.RemoveAt(index);
            _owner.ItemsChanged();
        }

        public void Clear()
        {
            _rows.Clear();
            _owner.ItemsChanged();
        }

        public IEnumerator<ListBoxExRow> GetEnumerator()
        {
            return _rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _rows.GetEnumerator();
        }
    }
}
