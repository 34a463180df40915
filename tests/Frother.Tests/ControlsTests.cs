/*
 * Exercises the program's owner-drawn list box, its text measuring and its window procedure hook
 * on Windows Forms. The list test lays out rows of set heights and follows the row tops, the
 * scroll offset and the selection through inserts, clicks, selection changes and removals. The
 * hook test posts mouse messages through the window system driver and counts how many reach the
 * hook and how many reach the control. The extern alias picks the program's own SelectionMode,
 * which it declares in the System.Windows.Forms namespace.
 */
extern alias frother;

using System;
using System.Drawing;
using System.Windows.Forms;
using dive;
using Xunit;

namespace Frother.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// The row has a fixed height, draws nothing and counts its clicks; OnClick returns false,
        /// and the layout test still sees the list's own Click raised.
        /// </summary>
        private class FixedRow : ListBoxExRow
        {
            public int Clicks;

            public FixedRow(int height)
            {
                // The list adds these heights up, so rows of 30, 50 and 40 give a RowsHeight of
                // 120.
                _height = height;
            }

            public override bool OnClick()
            {
                Clicks++;
                return false;
            }

            public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected)
            {
            }
        }

        [Fact]
        public void RowsOfSeveralHeightsAreLaidOutSelectedAndClicked()
        {
            Ui.Run(() =>
            {
                using (Form form = new Form())
                {
                    ListBoxEx list = new ListBoxEx { Size = new Size(200, 100) };
                    form.Controls.Add(list);
                    FixedRow a = new FixedRow(30), b = new FixedRow(50), c = new FixedRow(40);
                    list.Items.Add(a);
                    list.Items.Add(c);
                    // Inserting b at 1 gives the order a, b, c, so the tops are 0, 30 and 30 + 50
                    // = 80.
                    list.Items.Insert(1, b);
                    Assert.Same(list, a.Parent);
                    Assert.Equal(list.ClientSize.Width - 4, b.Width);
                    Assert.Equal(120, list.RowsHeight);
                    Assert.Equal(new[] { 0, 30, 80 }, new[] { a.Top, b.Top, c.Top });

                    int clicks = 0;
                    list.Click += delegate { clicks++; };
                    // Point 35 falls inside b, which spans 30 to 80, so index 1 is selected, b
                    // gets the click and the list raises Click.
                    list.ClickRow(list.IndexFromPoint(35));
                    Assert.Equal(1, list.SelectedIndex);
                    Assert.Equal(1, b.Clicks);
                    Assert.Equal(1, clicks);

                    list.SelectedIndex = 2;
                    // c spans 80 to 120 in a list 100 high, so selecting it scrolls by 120 - 100 =
                    // 20, and point 15 then maps to 35, which is inside b.
                    Assert.Equal(20, list.ScrollTop);
                    Assert.Equal(1, list.IndexFromPoint(15));

                    list.Items.Remove(b);
                    // With b gone the rows total 30 + 40 = 70 and c moves up to 30; everything now
                    // fits in 100, so the scroll returns to 0.
                    Assert.Equal(70, list.RowsHeight);
                    Assert.Equal(30, c.Top);
                    Assert.Equal(0, list.ScrollTop);
                    list.Items.RemoveAt(1);
                    Assert.Equal(-1, list.SelectedIndex);

                    // Under MultiSimple the click marks the row itself as Selected, and
                    // ClearSelected unmarks it.
                    list.SelectionMode = frother::System.Windows.Forms.SelectionMode.MultiSimple;
                    list.ClickRow(0);
                    Assert.True(a.Selected);
                    list.ClearSelected();
                    Assert.False(a.Selected);
                    list.Items.Clear();
                    Assert.Equal(0, list.RowsHeight);
                }
            });
        }

        [Fact]
        public void MoreRowTakesItsOwnClick()
        {
            Ui.Run(() =>
            {
                ListBoxEx list = new ListBoxEx { Size = new Size(200, 100) };
                ListBoxExRowMore more = new ListBoxExRowMore("More");
                list.Items.Add(more);
                int rowClicks = 0, listClicks = 0;
                list.Click += delegate { listClicks++; };
                // With no handler on the row, its click reaches the list's Click; once the row has
                // a handler, the list's count stays at 1.
                list.ClickRow(0);
                Assert.Equal(1, listClicks);
                more.Click += delegate { rowClicks++; };
                list.ClickRow(0);
                Assert.Equal(1, rowClicks);
                Assert.Equal(1, listClicks);
            });
        }

        [Fact]
        public void WrappedTextGrowsWithTheTextAndShrinksWithTheWidth()
        {
            Font font = new Font("Tahoma", 9);
            string text = "a few words that wrap onto more than one line when the width is narrow";
            SizeF shortText = GraphicExtentions.MeasureString("a few", font, new Rectangle(0, 0, 100, 1));
            // At width 100 the long text must wrap to more height than the short text, and more
            // than the same text at width 2000, while staying within the width.
            SizeF narrow = GraphicExtentions.MeasureString(text, font, new Rectangle(0, 0, 100, 1));
            SizeF wide = GraphicExtentions.MeasureString(text, font, new Rectangle(0, 0, 2000, 1));
            Assert.True(narrow.Height > shortText.Height);
            Assert.True(narrow.Height > wide.Height);
            Assert.True(narrow.Width <= 100);
            // At 2000 the text fits on one line, so its height must equal a one-line string
            // measured with no width, compared to zero decimal places.
            Assert.Equal(wide.Height, "one line".MeasureString(font).Height, 0);
        }

        private class Box : Control
        {
            public int Downs;

            /// <summary>
            /// Counts the left-button downs that get past any hook to the control's own window
            /// procedure.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == (int)WinMsgs.WM_LBUTTONDOWN)
                    Downs++;
                base.WndProc(ref m);
            }
        }

        [Fact]
        public void HookedMessageReachesItsCallbackAndHandledStopsIt()
        {
            Ui.Run(() =>
            {
                using (Form form = new Form())
                {
                    Box box = new Box();
                    form.Controls.Add(box);
                    // Showing the form creates the window handles that the posted messages are
                    // sent to.
                    form.Show();
                    bool handle = false;
                    int calls = 0;
                    WndProcHooker.HookWndProc(box, delegate(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled)
                    {
                        calls++;
                        handled = handle;
                        return 0;
                    }, (uint)WinMsgs.WM_LBUTTONDOWN);

                    PostMessage(box, WinMsgs.WM_LBUTTONDOWN);
                    Ui.Until(() => box.Downs == 1);
                    Assert.Equal(1, calls);

                    // With handled set, the hook keeps the message from Box; DoEvents then drains
                    // the queue, so a message that got through would reach Box before Downs is
                    // checked.
                    handle = true;
                    PostMessage(box, WinMsgs.WM_LBUTTONDOWN);
                    Ui.Until(() => calls == 2);
                    Application.DoEvents();
                    Assert.Equal(1, box.Downs);
                }
            });
        }

        /// <summary>
        /// Posts a message to a window's queue through Mono's window system driver, from which the
        /// message loop takes it.
        /// </summary>
        private static void PostMessage(Control control, WinMsgs msg)
        {
            // XplatUI and Msg are internal to Mono's System.Windows.Forms, so the method is found
            // by reflection and the message number is converted to the Msg enum with
            // Enum.ToObject; wParam and lParam are both zero.
            Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type msgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
            xplat.GetMethod("PostMessage", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public,
                null, new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null)
                .Invoke(null, new object[] { control.Handle, Enum.ToObject(msgType, (uint)msg), IntPtr.Zero, IntPtr.Zero });
        }
    }
}
