/*
 * Draws one sent direct message as a list row: the recipient header, the wrapped message text, a
 * time and footer line, the recipient's icon and an optional geo mark. NewHeight measures the
 * wrapped text at the current width and sets the row height from it; it runs in the constructor
 * and on each Width change, so Draw can rely on _drawTextSize. Draw reads theme and time settings
 * from Conf on each call, and takes the user, recipient, text and time from the retweeted status
 * when there is one.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace dive
{
    internal class ListBoxExRowSentDM : ListBoxExRow
    {
        private long _itemid;
        private TwitterStatus _item;
        private SizeF _drawTextSize;
        private Font _fontText;
        /// <summary>
        /// Horizontal gap in pixels; the text column width subtracts it three times, once on each
        /// side of the icon and once at the right.
        /// </summary>
        private int _paddingWidth = 10;
        /// <summary>
        /// Vertical gap in pixels; the row height adds it four times around the header, text and
        /// footer lines.
        /// </summary>
        private int _paddingHeight = 3;

        /// <summary>
        /// When set and the row isn't selected, Draw fills the row with the theme's NewerBackColor,
        /// unless that matches BackgroundColor.
        /// </summary>
        private bool _lastGet;

        public ListBoxExRowSentDM(TwitterStatus item)
        {
            _item = item;
            _itemid = item.Id;
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);

            NewHeight();
        }

        public TwitterStatus Status
        {
            get { return _item; }
            set { _item = value; }
        }

        public long StatusId
        {
            get { return _itemid; }
            set { _itemid = value; }
        }

        public override int Width
        {
            set
            {
                base.Width = value;
                // The text wraps at the width, so the height has to be measured again.
                NewHeight();
            }
        }

        public override int Height
        {
            get
            {
                return base.Height;
            }
        }

        public bool LastGet
        {
            get { return _lastGet; }
            set { _lastGet = value; }
        }

        private void NewHeight()
        {
            // Example: a width of 240 and an icon of 48 leave 240 - 30 - 48 = 162 pixels for the
            // text.
            int textWidth = this.Width - _paddingWidth * 3 - Conf.CurrentTheme.IconSize;

            // The font it replaces is disposed, as each call makes a new one.
            if (_fontText != null)
            {
                _fontText.Dispose();
            }
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);
            // The box is textWidth wide and one pixel high; the stored width is then forced to
            // textWidth, so Draw lays the text out across the full column.
            _drawTextSize = GraphicExtentions.MeasureString(_item.Text, _fontText, new Rectangle(0, 0, textWidth, 1));
            _drawTextSize.Width = textWidth;

            // Text height plus four paddings plus two info-font lines, e.g. 30 + 12 + 2 * 12 = 66;
            // the check below keeps it at least the icon plus two paddings, 54 for a 48-pixel
            // icon.
            base.Height = (int)_drawTextSize.Height + _paddingHeight * 4 + (int)Twitter.InformationFontSize.Height * 2;
            if (base.Height < (_paddingHeight * 2 + Conf.CurrentTheme.IconSize))
            {
                base.Height = _paddingHeight * 2 + Conf.CurrentTheme.IconSize;
            }
        }

        public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected)
        {
            // The font it replaces is disposed, as each call makes a new one.
            if (_fontText != null)
            {
                _fontText.Dispose();
            }
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);

            // truncated
            if (_item.Truncated == "true")
            {
                // Truncated is compared with the text "true"; such a row gets a light gray
                // background over its full size.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(192, 192, 192)))
                    g.FillRectangle(brush, x, y, _width, _height);
            }

            if (!selected && _lastGet)
            {
                if (Conf.CurrentTheme.BackgroundColor != Conf.CurrentTheme.NewerBackColor)
                {
                    using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.NewerBackColor))
                        g.FillRectangle(brush, x, y, _width, _height);
                }
            }

            // A retweet shows the original status's user, recipient, text and time, while the gray
            // fill and the geo mark still depend on _item itself.
            TwitterStatus target = _item;

            if (_item.ReTweeted != null)
            {
                target = _item.ReTweeted;
            }
            TwitterUser user = target.User;

            TwitterUser to = target.Recipient;

            int leftpos = x + Conf.CurrentTheme.IconSize + _paddingWidth * 2;

            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.HeadFontColor))
                g.DrawString(string.Format("To: {0} ({1})", to.ScreenName, to.Name), Twitter.InformationFontStyle, brush, x + Conf.CurrentTheme.IconSize + _paddingWidth * 2, y + _paddingHeight);
            // The text box starts one info-font line below the top padding, under the header.
            GraphicExtentions.DrawText(g, target.Text, _fontText, Conf.CurrentTheme.TextFontColor, new Rectangle(leftpos, y + _paddingHeight + (int)Twitter.InformationFontSize.Height, (int)_drawTextSize.Width, (int)_drawTextSize.Height));

            string drawtime = "";

            int utc_hms = 0;
            // A missing or non-numeric UtcOffset makes Parse throw, which leaves the offset at 0
            // and shows CreateAt unshifted.
            try { utc_hms = Int32.Parse(user.UtcOffset); }
            catch { }

            // 0 shifts by the author's offset, 1 shows relative time, 2 shifts by the selected
            // account's offset; any other value leaves drawtime empty, so the footer starts with a
            // space.
            switch (Conf.TimeFormat)
            {
                case 0:
                    DateTime t = target.CreateAt.AddSeconds(utc_hms);
                    drawtime = t.ToString("yy/MM/dd HH:mm");
                    break;
                case 1:
                    drawtime = Twitter.RelativeTime(target.CreateAt);
                    break;
                case 2:
                    drawtime = target.CreateAt.AddSeconds(Conf.Accounts[Conf.SelectedUser].utc_offset).ToString("yy/MM/dd HH:mm");
                    break;
            }
            string footer = string.Format("{0} {1}", drawtime, target.Footer);

            // Footer top is y plus three paddings, the header line and the text height, e.g. y + 9
            // + 12 + 30.
            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                g.DrawString(footer, Twitter.InformationFontStyle, brush, leftpos, (y + _paddingHeight * 3 + _drawTextSize.Height + Twitter.InformationFontSize.Height));

            // icon
            if (Conf.CurrentTheme.IconSize != 0)
            {
                if (to.ScreenImage != null)
                {
                    // The whole recipient image is scaled into an IconSize square at the row's
                    // top-left padding.
                    Rectangle sourceRect = new Rectangle(0, 0, to.ScreenImage.Width, to.ScreenImage.Height);
                    Rectangle destRect = new Rectangle(x + _paddingWidth, y + _paddingHeight, Conf.CurrentTheme.IconSize, Conf.CurrentTheme.IconSize);
                    g.DrawImage(to.ScreenImage, destRect, sourceRect, GraphicsUnit.Pixel);
                }

            }
            int rt_width = 0;
            if (!string.IsNullOrEmpty(_item.GeoTag))
            {
                string st = Language.GetString("Mark", "GEO");
                SizeF fsize = g.MeasureString(st, Twitter.InformationFontStyle);
                // Right-aligns the mark on the header line: _width minus the mark's measured
                // width, the padding and 10 more pixels.
                int rt_x = _width - rt_width - (int)fsize.Width - _paddingWidth - 10;
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                    g.DrawString(st, Twitter.InformationFontStyle, brush, rt_x, y + _paddingHeight);
            }

            using (Pen pen = new Pen(Conf.CurrentTheme.LineColor))
                g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
        }
    }
}
