/*
 * Three owner-drawn row types for a custom list box: a two-line heading-and-body text row, a row
 * for a Twitter list, and a row for a user with icon and latest status. Each row measures its
 * content in a private NewHeight, stores the result in base.Height, and reruns it whenever Width
 * is set, so height follows the list's width. Draw then paints at the given x and y using sizes
 * cached by that measurement. The two-row text row is not measured in its constructor, so its
 * Width must be set before it is drawn. The list and user rows take colors, icon size and fonts
 * from Conf.CurrentTheme and labels from Language.GetString.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace dive
{
    /// <summary>
    /// Row showing a bold heading above a wrapped body, with an optional separator along its bottom
    /// edge.
    /// </summary>
    internal class ListBoxExRowTextTwoRows : ListBoxExRow
    {
        //Margin
        private const int padding = 3; //A space between the header and the body
        private const int hpadding = 8; //Width
        private const int vpadding = 10; //Height

        /// <summary>
        /// Static, so every row of this type shares these two font objects.
        /// </summary>
        private static Font fontHead = new Font("Tahoma", 9, FontStyle.Bold);
        private static Font fontBody = new Font("Tahoma", 9, FontStyle.Regular);
        private SizeF sizeHead, sizeBody;

        private string _head;
        private string _body;
        private string _link;
        private bool _borderBottom;

        public ListBoxExRowTextTwoRows(string head, string body)
            : this(head, body, "", false)
        {
        }

        public ListBoxExRowTextTwoRows(string head, string body, bool borderBottom)
            : this(head, body, "", borderBottom)
        {
        }

        public ListBoxExRowTextTwoRows(string head, string body, string link)
            : this(head, body, link, false)
        {
        }

        public ListBoxExRowTextTwoRows(string head, string body, string link, bool borderBottom)
        {
            _head = head;
            _body = body;
            _link = link;
            _borderBottom = borderBottom;
        }

        /// <summary>
        /// Get or Set the link of the row
        /// </summary>
        public string Link
        {
            get { return _link; }
            set { _link = value; }
        }

        public bool BorderBottom
        {
            set { _borderBottom = value; }
        }


        public override int Width
        {
            set
            {
                base.Width = value;
                NewHeight();
            }
        }

        /// <summary>
        /// Measures heading and body wrapped to the row width minus 8 pixels on each side, then
        /// adds the margins. Example: Width 240 gives a 224-pixel text width; a 14-pixel heading
        /// and a 30-pixel body give 14 + 30 + 10*2 + 3 = 67.
        /// </summary>
        private void NewHeight()
        {
            sizeHead = GraphicExtentions.MeasureString(_head, fontHead, new Rectangle(0, 0, base.Width - hpadding * 2, 20));
            sizeBody = GraphicExtentions.MeasureString(_body, fontBody, new Rectangle(0, 0, base.Width - hpadding * 2, 20));
            // The body box is forced to the full text width so Draw lays it out at the same width
            // it was measured at.
            sizeBody.Width = base.Width - hpadding * 2;
            base.Height = (int)sizeHead.Height + (int)sizeBody.Height + vpadding * 2 + padding;
        }

        public override void Draw(System.Drawing.Graphics g, int x, int y, bool tinydraw, bool selected)
        {
            // The heading sits 10 pixels down and 8 across; the body follows 3 pixels below the
            // heading's measured height.
            GraphicExtentions.DrawText(g, _head, fontHead, Parent.ForeColor, new System.Drawing.Rectangle(x + hpadding, y + vpadding, (int)sizeHead.Width, (int)sizeHead.Height));
            GraphicExtentions.DrawText(g, _body, fontBody, Parent.ForeColor, new System.Drawing.Rectangle(x + hpadding, y + vpadding + padding + (int)sizeHead.Height, (int)sizeBody.Width, (int)sizeBody.Height));

            if (_borderBottom)
            {
                // The line starts at 0 rather than x and runs along the row's last pixel row.
                using (Pen pen = new Pen(Parent.LineColor))
                    g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
            }
        }
    }

    /// <summary>
    /// A secondary class is displayed in the list.
    /// </summary>
    internal class ListBoxExRowList : ListBoxExRow
    {
        private const int _paddingWidth = 10;
        private const int _paddingHeight = 3;

        /// <summary>
        /// 9-point bold for the full-name line; 8-point bold for the counts and description lines.
        /// </summary>
        private Font _fontInfo1 = new Font("Tahoma", 9.0f, FontStyle.Bold);
        private Font _fontInfo2 = new Font("Tahoma", 8.0f, FontStyle.Bold);

        /// <summary>
        /// Held by value since TwitterList is a struct; this row's height does not depend on it.
        /// </summary>
        private TwitterList _item;
        private SizeF _drawInfoSize1;
        private SizeF _drawInfoSize2;
        /// <summary>
        /// For the effect
        /// </summary>
        private bool _lastGet;

        public ListBoxExRowList(TwitterList list)
        {
            _item = list;
            NewHeight();
        }

        public TwitterList Item
        {
            get { return _item; }
            set { _item = value; }
        }

        public override int Width
        {
            set
            {
                base.Width = value;
                NewHeight();
            }
        }

        public override int Height
        {
            get { return base.Height; }
        }

        public bool LastGet
        {
            get { return _lastGet; }
            set { _lastGet = value; }
        }


        /// <summary>
        /// Height depends only on the line heights of the two fonts, measured on a sample word, and
        /// on the theme icon size, not on Width or the list's text. With padding 3 it is 12 + h1 +
        /// 2*h2. Example: h1 14 and h2 13 give 52, which an icon size of 48 raises to the floor of
        /// 3*2 + 48 = 54.
        /// </summary>
        private void NewHeight()
        {
            int p = _paddingHeight;

            _drawInfoSize1 = GraphicExtentions.MeasureString("test", _fontInfo1);
            _drawInfoSize2 = GraphicExtentions.MeasureString("test", _fontInfo2);

            int height = p * (p + 1) + (int)_drawInfoSize1.Height + (int)_drawInfoSize2.Height * 2;
            if (height < p * 2 + Conf.CurrentTheme.IconSize)
            {
                base.Height = p * 2 + Conf.CurrentTheme.IconSize;
                return;
            }

            base.Height = height;
        }

        public override void Draw(System.Drawing.Graphics g, int x, int y, bool tinydraw, bool selected)
        {
            // If you selected using the original color
            if (selected == true)
            {
                CalcTextColor(Color.White);
            }

            int offsetPadding = 0;
            // Icon size 0 means icons are off; text then starts one padding from the left. The
            // offset is from x, which the drawing below adds.
            if (Conf.CurrentTheme.IconSize != 0)
            {
                // Text starts right of the icon, with a 10-pixel gap on each side: an icon size of
                // 48 gives an offset of 68.
                offsetPadding = Conf.CurrentTheme.IconSize + _paddingWidth * 2;
            }
            else
            {
                offsetPadding = _paddingWidth;
            }
            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.HeadFontColor))
                g.DrawString(_item.FullName, _fontInfo1, brush, x + offsetPadding, y + _paddingHeight);

            // The width of the drawn full name places the private mark 10 pixels after it.
            SizeF size = g.MeasureString(_item.FullName, _fontInfo1);
            // Private flag
            if (_item.Mode == "private")
            {
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                    g.DrawString(Language.GetString("Mark", "PROTECT"), _fontInfo1, brush, x + offsetPadding + size.Width + 10, y + _paddingHeight);
            }

            // Counts are strings; any that fail to parse (null, empty, non-numeric or too large
            // for int) are shown as 0.
            int following = 0;
            int followers = 0;
            try
            {
                following = int.Parse(_item.MemberCount);
            }
            catch { };
            try
            {
                followers = int.Parse(_item.SubscriberCount);
            }
            catch { };

            // Second line: the member count under the FOLLOWING label and the subscriber count
            // under FOLLOWERS, placed below the first line by its measured height.
            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                g.DrawString(string.Format("{0}:{1} {2}:{3}", Language.GetString("Word", "FOLLOWING"), following, Language.GetString("Word", "FOLLOWERS"), followers), _fontInfo2, brush, x + offsetPadding, y + _paddingHeight * 2 + _drawInfoSize1.Height);

            // Third line, drawn only when a description exists; '\n' characters are removed so it
            // draws as one line.
            if (!string.IsNullOrEmpty(_item.Description))
            {
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                    g.DrawString(_item.Description.Replace("\n", ""),
           _fontInfo2, brush,
           x + offsetPadding, y + _paddingHeight * 3 + _drawInfoSize1.Height + _drawInfoSize2.Height);
            }

            TwitterUser user = _item.User;

            // The owner's image is drawn only when icons are on and the image is loaded, scaled
            // from its full size into an IconSize square at the left padding.
            if (user != null && Conf.CurrentTheme.IconSize != 0 && user.ScreenImage != null)
            {
                Rectangle srcRect = new Rectangle(0, 0, user.ScreenImage.Width, user.ScreenImage.Height);
                Rectangle destRect = new Rectangle(x + _paddingWidth, y + _paddingHeight, Conf.CurrentTheme.IconSize, Conf.CurrentTheme.IconSize);
                g.DrawImage(user.ScreenImage, destRect, srcRect, GraphicsUnit.Pixel);
            }

            // Borrom Border
            using (Pen pen = new Pen(_parent.LineColor))
                g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
        }
    }

    /// <summary>
    /// A secondary class is displayed in the list.
    /// </summary>
    internal class ListBoxExRowUser : ListBoxExRow
    {
        private TwitterUser _item;
        private SizeF _drawInfoSize1;
        private SizeF _drawInfoSize2;
        private SizeF _drawTextSize;

        private Font _fontInfo1;
        private Font _fontInfo2;
        private Font _fontText;
        /// <summary>
        /// For the effect
        /// </summary>
        private bool _lastGet;

        /// <summary>
        /// Margins: the text column starts IconSize + 2*10 pixels from x, and vertical lines are
        /// separated by 3 pixels.
        /// </summary>
        private int _paddingWidth = 10;
        private int _paddingHeight = 3;

        public ListBoxExRowUser(TwitterUser user)
        {
            _item = user;
            _fontInfo1 = new Font("Tahoma", 8.0f, FontStyle.Bold);
            _fontInfo2 = new Font("Tahoma", 8.0f, FontStyle.Bold);
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);
            NewHeight();
        }

        public TwitterUser Item
        {
            get { return _item; }
            set { _item = value; }
        }

        public override int Width
        {
            set
            {
                base.Width = value;
                NewHeight();
            }
        }

        public override int Height
        {
            get { return base.Height; }
        }

        public bool LastGet
        {
            get { return _lastGet; }
            set { _lastGet = value; }
        }


        /// <summary>
        /// Stacks the screen-name line, an optional name/location line, and the status text wrapped
        /// to the width left of the icon column, with one 3-pixel padding per gap. Example: h1 13,
        /// h2 13 and a 30-pixel status give 3*4 + 13 + 13 + 30 = 68, with a floor of 6 + IconSize.
        /// </summary>
        private void NewHeight()
        {
            int textSize = base.Width - _paddingWidth * 3 - Conf.CurrentTheme.IconSize;
            int countP = 3;

            // This condition must match the one in Draw that sets c, or the status text would be
            // drawn outside its measured slot.
            if (_item.Name != _item.ScreenName || !string.IsNullOrEmpty(_item.Location))
            {
                _drawInfoSize2 = GraphicExtentions.MeasureString("test", _fontInfo2);
                countP = 4;
            }
            else
            {
                _drawInfoSize2 = new SizeF(0, 0);
            }

            if (_item.Status != null)
            {
                // Measured against the text column width textSize so the height matches the
                // DrawText box used in Draw.
                _drawTextSize = GraphicExtentions.MeasureString(_item.Status.Text, _fontText, new Rectangle(0, 0, textSize, 1));
            }
            else
            {
                _drawTextSize = new SizeF(0, 0);
            }

            // The FOLLOWING mark's size serves both as the first line's height and to right-align
            // that mark in Draw.
            _drawInfoSize1 = GraphicExtentions.MeasureString(Language.GetString("Mark", "FOLLOWING"), _fontInfo1);

            base.Height = _paddingHeight * countP + (int)_drawInfoSize1.Height + (int)_drawInfoSize2.Height + (int)_drawTextSize.Height;

            if (base.Height < _paddingHeight * 2 + Conf.CurrentTheme.IconSize)
            {
                base.Height = _paddingHeight * 2 + Conf.CurrentTheme.IconSize;
            }
        }

        public override void Draw(System.Drawing.Graphics g, int x, int y, bool tinydraw, bool selected)
        {
            // Unselected rows flagged LastGet are highlighted with the theme's selected background
            // color.
            if (!selected)
            {
                if (_lastGet == true)
                {
                    //Effect description here
                    using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.SelectedBackColor))
                        g.FillRectangle(brush, x, y, _width, _height);
                }
            }

            TwitterUser user = _item;

            // Private flag
            SizeF size = g.MeasureString(user.ScreenName, _fontInfo1);
            // Flags are compared with the string "true"; any other value, including null, counts
            // as false.
            if (user.Protected == "true")
            {
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                    g.DrawString(Language.GetString("Mark", "PROTECT"), _fontInfo1, brush, x + Conf.CurrentTheme.IconSize + _paddingWidth * 2 + size.Width + 10, y + _paddingHeight);
            }

            // Flag Follow
            if (user.Following == "true")
            {
                // Right-aligned so the mark ends 10 pixels before the row's right edge, using the
                // size cached in NewHeight.
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                    g.DrawString(Language.GetString("Mark", "FOLLOWING"), _fontInfo1, brush, x + _width - _drawInfoSize1.Width - _paddingWidth, y + _paddingHeight);
            }

            // Name
            string s = "";
            // The second line holds Name only when it differs from ScreenName, then " | " and
            // Location when both are present, as in "Name | Location".
            if (user.Name != user.ScreenName)
            {
                s += user.Name;
            }
            if (user.Name != user.ScreenName && !string.IsNullOrEmpty(user.Location))
            {
                s += " | ";
            }
            if (!string.IsNullOrEmpty(user.Location))
            {
                s += user.Location;
            }
            if (!string.IsNullOrEmpty(s))
            {
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.HeadFontColor))
                    g.DrawString(s, _fontInfo2, brush, x + Conf.CurrentTheme.IconSize + _paddingWidth * 2, y + _paddingHeight * 2 + _drawInfoSize1.Height);
            }

            // Screen name
            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.HeadFontColor))
                g.DrawString(user.ScreenName, _fontInfo1, brush, x + Conf.CurrentTheme.IconSize + _paddingWidth * 2, y + _paddingHeight);

            // c counts the paddings above the status text: 2 with no second line, 3 with one,
            // which is countP minus the bottom padding.
            int c = 2;
            if (_item.Name != _item.ScreenName || !string.IsNullOrEmpty(_item.Location))
            {
                c = 3;
            }


            if (_item.Status != null)
            {
                // With no second line _drawInfoSize2 is zero, so the status text moves up into
                // that space.
                GraphicExtentions.DrawText(g, _item.Status.Text, _fontText, Conf.CurrentTheme.TextFontColor,
                 new Rectangle(x + Conf.CurrentTheme.IconSize + _paddingWidth * 2,
                               y + _paddingHeight * c + (int)_drawInfoSize1.Height + (int)_drawInfoSize2.Height,
                               (int)_drawTextSize.Width, (int)_drawTextSize.Height));
            }

            // The icon is drawn only when icons are on and the image is loaded, scaled into an
            // IconSize square.
            if (Conf.CurrentTheme.IconSize != 0 && user.ScreenImage != null)
            {
                Rectangle srcRect = new Rectangle(0, 0, user.ScreenImage.Width, user.ScreenImage.Height);
                Rectangle destRect = new Rectangle(x + _paddingWidth, y + _paddingHeight, Conf.CurrentTheme.IconSize, Conf.CurrentTheme.IconSize);
                g.DrawImage(user.ScreenImage, destRect, srcRect, GraphicsUnit.Pixel);
            }

            // Borrom Border
            using (Pen pen = new Pen(Parent.LineColor))
                g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
        }
    }
}
