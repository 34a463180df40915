/*
 * Draws a scrollable list of fixed-height text rows, one for each item's ToString, and lets the
 * user scroll it by dragging, with keys or with a docked scroll bar. _scrollTop is the pixel
 * offset of the view from the first row; drags, arrow keys, SelectedIndex and the scroll bar all
 * change it, and OnPaint splits it into a first row and a part-row offset. Hooked button-down
 * messages start a drag, and a mouse-up within ClickRadius of that point counts as a tap that
 * selects the row and raises Click. ListBoxItems calls UpdateScrollBar after each change, so the
 * bar's range follows the item count.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace System.Windows.Forms
{
    internal class ListBoxTouch : Control
    {
        /// <summary>
        /// Left inset in pixels of each row's text.
        /// </summary>
        private static int PaddingH = 6;

        /// <summary>
        /// Paint target; it stays null when the Bitmap can't be made, and OnPaint then draws
        /// straight to the screen.
        /// </summary>
        private Bitmap _offscreen;

        private VScrollBar _scrollbar;

        /// <summary>
        /// Total pixel height of all rows, refreshed on each drag move to clamp _scrollTop.
        /// </summary>
        private int _rowsHeight;
        private int _scrollTop;

        /// <summary>
        /// _scrollTop at button-down; a drag adds the pointer's travel to it.
        /// </summary>
        private int _scrollTopLast;

        private int _selectedIndex = -1;

        /// <summary>
        /// True only after a mouse-up counted as a tap; OnClick passes on to Click only then, so
        /// Return raises Click only if the last mouse-up was a tap.
        /// </summary>
        private bool _click;
        /// <summary>
        /// True from button-down to mouse-up; while it is set, SelectedIndex doesn't scroll.
        /// </summary>
        private bool _dragging;
        private bool _onXcrawl;
        private Point _startDrag = new Point();
        private const int MinScrollBarHeight = 30;
        private const int FirstScrollWidth = 50;
        /// <summary>
        /// Largest straight-line distance in pixels between button-down and mouse-up that still
        /// counts as a tap.
        /// </summary>
        private const int ClickRadius = 16;

        private ListBoxItems _items;

        public ListBoxItems Items
        {
            get { return this._items; }
            private set { this._items = value; }
        }

        private int _rowHeight;

        public int RowHeight
        {
            get { return this._rowHeight; }
            set { this._rowHeight = value; }
        }

        private Boolean _autoResizeHeight;

        public Boolean AutoResizeHeight
        {
            get { return this._autoResizeHeight; }
            set { this._autoResizeHeight = value; }
        }

        private Color _selectedTextColor;

        public Color SelectedTextColor
        {
            get { return this._selectedTextColor; }
            set { this._selectedTextColor = value; }
        }

        private Color _selectedBackColor;

        public Color SelectedBackColor
        {
            get { return this._selectedBackColor; }
            set { this._selectedBackColor = value; }
        }

        public ListBoxTouch()
        {
            Items = new ListBoxItems();
            Items.Parent = this;
            SelectedTextColor = Color.White;
            SelectedBackColor = Color.FromArgb(49, 199, 214);
            RowHeight = 48;
            _selectedIndex = -1;


            // mouse events
            WndProcHooker.HookWndProc(this, new WndProcHooker.WndProcCallback(WM_LButton_Down), (uint)WinMsgs.WM_LBUTTONDOWN);
            // Right-button presses start a drag the same way as left ones.
            WndProcHooker.HookWndProc(this, new WndProcHooker.WndProcCallback(WM_LButton_Down), (uint)WinMsgs.WM_RBUTTONDOWN);

            // touch events
            WndProcHooker.HookWndProc(this, new WndProcHooker.WndProcCallback(WM_Gesture), (uint)WinMsgs.WM_GESTURE);

            // scrollbar
            _scrollbar = new VScrollBar();
            Controls.Add(_scrollbar);
            _scrollbar.Dock = DockStyle.Right;
            _scrollbar.LargeChange = 0;
            _scrollbar.Minimum = 0;
            _scrollbar.Maximum = 0;
            _scrollbar.ValueChanged += new EventHandler(ScrollBar_ValueChanged);
            _scrollbar.Visible = true;

            if (_offscreen == null)
            {
                try
                {
                    // Bitmap creation can throw, e.g. for a zero size; the failure is dropped and
                    // OnResize tries again.
                    _offscreen = new Bitmap(this.Width, this.Height);
                }
                catch
                {
                }
            }
        }

        public event EventHandler SelectedIndexChanged;

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            if (this.SelectedIndexChanged != null)
            {
                this.SelectedIndexChanged(this, e);
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                if (_selectedIndex != -1 && _dragging == false)
                {
                    int items = Height / RowHeight;
                    int firstItem = GetSelectedIndex(_scrollTop);
                    int lastItem = firstItem + items - 1;

                    // Row firstItem is only partly visible when _scrollTop isn't on a row
                    // boundary: with Height 240 and 48-pixel rows, _scrollTop 100 cuts 4 pixels
                    // off row 2, so rows 3 to 6 are the fully visible ones.
                    if (_scrollTop % RowHeight != 0)
                        firstItem++;

                    if (_selectedIndex < firstItem || lastItem < _selectedIndex)
                    {
                        int index = _selectedIndex;

                        // Keeps the last page full: selecting 8 of 10 items with 5 rows shown
                        // gives index 5 and _scrollTop 240.
                        if (index > Items.Count - items)
                            index = Items.Count - items;

                        _scrollTop = index * RowHeight;
                    }
                }
                // This setter is the only path that raises SelectedIndexChanged, even for an
                // unchanged value; the arrow keys write _selectedIndex directly and raise nothing.
                if (this.SelectedIndexChanged != null)
                {
                    this.OnSelectedIndexChanged(new EventArgs());
                }
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            int selected = 0;

            if (e.KeyValue == 131)
            {
                _onXcrawl = true;
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.Home:
                        SelectedIndex = 0;
                        Invalidate();
                        break;

                    case Keys.End:
                        SelectedIndex = Items.Count - 1;
                        Invalidate();
                        break;

                    case Keys.Down:
                        selected = _selectedIndex;

                        // With nothing selected, Down starts at the first fully visible row:
                        // _scrollTop 100 and RowHeight 48 give 2, plus 1 for the cut row, so 3.
                        if (selected == -1)
                        {
                            selected = _scrollTop / RowHeight;

                            if (_scrollTop % RowHeight != 0)
                                selected++;
                        }
                        else
                        {
                            selected++;
                        }

                        // On an empty list this gives -1, which means no selection.
                        if (selected >= Items.Count)
                            selected = Items.Count - 1;

                        _selectedIndex = selected;

                        // Scrolls just enough to bring the row's bottom to the view's bottom: row
                        // 7 ends at 384, so with Height 240 _scrollTop becomes 144.
                        if (RowHeight * (selected + 1) > (_scrollTop + Height))
                        {
                            _scrollTop = RowHeight * (selected + 1) - Height;
                        }

                        Invalidate();
                        break;

                    case Keys.Up:
                        // An empty list has no row to go up to.
                        if (Items.Count == 0)
                            break;
                        selected = _selectedIndex;

                        if (selected == -1)
                        {
                            // With nothing selected, Up starts at the last fully visible row: (100
                            // + 240) / 48 - 1 = 6, which ends at 336, inside a view that ends at
                            // 340.
                            selected = (_scrollTop + Height) / RowHeight - 1;

                            if (selected >= Items.Count)
                                selected = Items.Count - 1;
                        }
                        else
                        {
                            selected--;
                        }

                        if (selected < 0)
                            selected = 0;

                        _selectedIndex = selected;

                        // Scrolls so the row's top sits at the view's top.
                        if ((RowHeight * selected) < _scrollTop)
                            _scrollTop = RowHeight * selected;

                        Invalidate();
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyValue == 131)
            {
                _onXcrawl = false;
                return;
            }
            switch (e.KeyCode)
            {
                case Keys.Return:
                    if (_selectedIndex != -1)
                        OnClick(new EventArgs());
                    break;

                case Keys.Space:
                    if (_selectedIndex != -1)
                    {
                        // The menu opens at the right edge, level with the middle of the selected
                        // row, counted in whole rows from the first row shown: selection 4 with
                        // _scrollTop 100 gives (4 - 2) * 48 + 24 = 120.
                        if (ContextMenu != null)
                            ContextMenu.Show(this, new Point(Width, (_selectedIndex - _scrollTop / RowHeight) * RowHeight + RowHeight / 2));
                    }
                    break;
            }
        }

        private int WM_Gesture(IntPtr hwnd, uint msg, uint wParam, int lParam, ref Boolean handled)
        {
            // Each gesture message is marked handled and answered with -1; nothing else is done
            // with it.
            handled = true;
            return -1;
        }

        private int WM_LButton_Down(IntPtr hwnd, uint msg, uint wParam, int lParam, ref Boolean handled)
        {
            _click = false;

            // The low word of lParam is x and the high word is y (>> binds before &): 0x00C80064
            // gives x 100 and y 200.
            int x = lParam & 0x0000FFFF;
            int y = lParam >> 16 & 0x0000FFFF;

            this.Focus();

            _dragging = true;
            _scrollTopLast = _scrollTop;

            _startDrag.X = x;
            _startDrag.Y = y;

            this.Invalidate();
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!_dragging)
                return;

            Double dis = (Math.Sqrt(((_startDrag.X - e.X) * (_startDrag.X - e.X)) + ((_startDrag.Y - e.Y) * (_startDrag.Y - e.Y))));

            // Moving the pointer up scrolls the content up: starting at 100 and moving 30 pixels
            // up gives _scrollTop 130.
            _scrollTop = _scrollTopLast + (_startDrag.Y - e.Y);

            _rowsHeight = this.RowHeight * Items.Count;

            // The upper clamp comes first, so when the rows are shorter than the view and the
            // limit is negative, the clamp to 0 wins.
            if (_scrollTop > _rowsHeight - Height)
                _scrollTop = _rowsHeight - Height;

            if (_scrollTop < 0)
                _scrollTop = 0;

            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _dragging = false;

            double dis = (Math.Sqrt(((_startDrag.X - e.X) * (_startDrag.X - e.X)) + ((_startDrag.Y - e.Y) * (_startDrag.Y - e.Y))));

            // A 10 by 12 pixel move measures about 15.6 and still counts as a tap.
            if (dis <= ClickRadius)
            {
                this._click = true;
                // _scrollTop 100 and a tap at y 30 pick row 130 / 48 = 2; a point below the last
                // row selects -1. _dragging is already false here, so the setter may scroll the
                // row into view.
                this.SelectedIndex = GetSelectedIndex(_scrollTop + e.Y);
                OnClick(new EventArgs());
            }

            this.Invalidate();
        }

        protected override void OnClick(EventArgs e)
        {
            if (this._click)
                base.OnClick(e);
        }

        private int GetSelectedIndex(int clickTop)
        {
            int selindex = -1;

            if (Items.Count > 0)
            {
                int index = clickTop / RowHeight;

                if (index < Items.Count)
                    selindex = index;
            }

            return selindex;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g;

            if (_offscreen == null)
                g = e.Graphics;
            else
                g = Graphics.FromImage(_offscreen);

            Color color = this.ForeColor;
            int fontHeight = (int)g.MeasureString("T", this.Font).Height;
            int x = 0;
            int y = 0;
            int firstRowTop = 0;

            int top = this._scrollTop;
            int from = 0;

            if (RowHeight > 0)
                from = top / RowHeight;

            // Assigning a different value raises ValueChanged, which leaves _scrollTop as it is,
            // because the value is already _scrollTop's row. The offset below keeps the part row.
            this._scrollbar.Value = from;

            // The part of the first row hidden above the view: _scrollTop 100 and RowHeight 48
            // give from 2 and firstRowTop -4.
            firstRowTop = -(_scrollTop - from * RowHeight);

            // clear
            using (SolidBrush brush = new SolidBrush(Color.White))
                g.FillRectangle(brush, 0, 0, Width, Height);


            for (int i = from; i < Items.Count; i++)
            {
                int offset = i - from;

                if (i == _selectedIndex)
                {
                    // The selection background is inset 2 pixels on each side of the row.
                    using (SolidBrush brush = new SolidBrush(SelectedBackColor))
                        g.FillRectangle(brush, x + 2, firstRowTop + offset * RowHeight + 2, this.Width - 4, this.RowHeight - 4);
                }

                if (!this.Enabled)
                    color = Color.LightGray;
                else
                {
                    if (_selectedIndex == i)
                        color = Color.White;
                    else
                        color = this.ForeColor;
                }

                // The text is centred vertically in its row, using the measured height of "T".
                using (SolidBrush brush = new SolidBrush(color))
                    g.DrawString(Items[i].ToString(), this.Font, brush, x + PaddingH, firstRowTop + offset * this.RowHeight + (this.RowHeight - fontHeight) / 2);

                // Stops after offset Height / RowHeight + 2: for Height 240 and 48-pixel rows,
                // offsets 0 to 7 are drawn, enough to cover a view that starts mid-row.
                if (((this.Height / this.RowHeight) + 1) < offset)
                    break;
            }

            // The border pen scales with DPI: about 1.5 pixels at 96 dpi.
            using (Pen pen = new Pen(Color.Black, g.DpiX * 0.016f))
                g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);

            if (_offscreen != null)
            {
                e.Graphics.DrawImage(this._offscreen, 0, 0);
                // The offscreen bitmap's Graphics is made for this paint alone.
                g.Dispose();
            }
        }

        /// <summary>
        /// Left empty, because OnPaint fills the whole area with white itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnResize(EventArgs e)
        {
            int pages = 1;

            // Rounds Height up to whole rows: 250 with 48-pixel rows becomes 6 * 48 = 288. Setting
            // Height raises another resize, in which the remainder is 0.
            if (AutoResizeHeight && RowHeight != 0 && Height % RowHeight > 0)
            {
                pages = (Height / RowHeight) + 1;
                Height = pages * RowHeight;
            }


            // Keeps the view from running past the last row, then from going above the first.
            if (_scrollTop + Height > Items.Count * RowHeight)
                _scrollTop = Items.Count * RowHeight - Height;

            if (_scrollTop < 0)
                _scrollTop = 0;

            Graphics g = this.CreateGraphics();
            // The scroll bar is a quarter inch wide: 24 pixels at 96 dpi.
            this._scrollbar.Width = (int)(g.DpiX * 0.25F);
            g.Dispose();

            UpdateScrollBar();

            // The bitmap is rebuilt at the new size; if that fails it stays null.
            if (this._offscreen != null)
            {
                this._offscreen.Dispose();
                this._offscreen = null;
            }

            if (this._offscreen == null)
            {
                try
                {
                    this._offscreen = new Bitmap(this.Width, this.Height);
                }
                catch
                {
                }
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Handles a change of the scroll bar value. Scrolls the list.
        /// </summary>
        public void ScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // The scroll bar counts rows, and _scrollTop counts pixels. A value that is already
            // _scrollTop's row, as OnPaint sets it, keeps the pixel offset within the row.
            if (this.RowHeight == 0 || _scrollbar.Value != this._scrollTop / this.RowHeight)
                this._scrollTop = _scrollbar.Value * this.RowHeight;
            Invalidate();
        }

        public void UpdateScrollBar()
        {
            int scrollVisibleArea = 0;

            // With RowHeight 0 nothing changes and nothing is repainted. Otherwise the bar shows
            // only when there are more items than fully visible rows; with Maximum at Count - 1
            // and LargeChange at the visible rows, the highest value a user can reach is Count -
            // visible, e.g. 5 for 10 items and 5 rows.
            if (RowHeight != 0)
            {
                scrollVisibleArea = Height / RowHeight;

                if (scrollVisibleArea < Items.Count)
                {
                    _scrollbar.Minimum = 0;
                    _scrollbar.Maximum = Items.Count - 1;
                    _scrollbar.LargeChange = scrollVisibleArea;
                    _scrollbar.Visible = true;
                }
                else
                {
                    _scrollbar.Visible = false;
                }

                Invalidate();
            }
        }
    }
}
