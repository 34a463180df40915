/*
 * Draws one status of a user as wrapped body text above an information line with its time and
 * footer, and a separator below. Row height follows the body text measured at the row width. It is
 * recomputed whenever the width is set and is never less than the theme's icon size plus padding.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dive
{
    internal class ListBoxExRowUserTweet : ListBoxExRow
    {
        private int _paddingWidth = 10;
        private int _paddingHeight = 2;
        private String _body;
        private SizeF _drawTextSize;
        private Font _fontText;
        private TwitterStatus _item;

        public TwitterStatus Item
        {
            get { return _item; }
            set { _item = value; }
        }

        public ListBoxExRowUserTweet(TwitterStatus item, String body)
        {
            _body = body;
            Item = item;
            _fontText = new Font(Conf.CurrentTheme.TextFontName, (float)Conf.CurrentTheme.TextFontSize, FontStyle.Regular);

            newHeight();
        }

        public override int Width
        {
            set
            {
                base.Width = value;
                newHeight();
            }
        }

        public override int Height
        {
            get { return base.Height; }
        }

        private void newHeight()
        {
            // Text width is the row width less the padding on both sides.
            int width = (base.Width - _paddingWidth * 2);

            _drawTextSize = GraphicExtentions.MeasureString(_body, _fontText, new Rectangle(0, 0, width, 1));
            _drawTextSize.Width = width;
            // Body height plus three paddings plus the info font height; a 40-pixel body with a
            // 12-pixel info line gives 40 + 6 + 12 = 58.
            Height = (int)_drawTextSize.Height + _paddingHeight * 3 + (int)Twitter.InformationFontSize.Height;

            // The minimum leaves room for an icon: with IconSize 48 it is 52.
            if (Height < _paddingHeight * 2 + Conf.CurrentTheme.IconSize)
            {
                Height = _paddingHeight * 2 + Conf.CurrentTheme.IconSize;
            }
        }

        public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected)
        {
            // The font it replaces is disposed, as each call makes a new one.
            if (_fontText != null)
            {
                _fontText.Dispose();
            }
            // Rebuilt from the theme on each draw, so a changed font name or size shows without
            // recreating the row.
            _fontText = new Font(Conf.CurrentTheme.TextFontName, (float)Conf.CurrentTheme.TextFontSize, FontStyle.Regular);

            GraphicExtentions.DrawText(g, _body, _fontText, Conf.CurrentTheme.TextFontColor, new Rectangle(x + _paddingWidth, y + _paddingHeight, (int)(_drawTextSize.Width), (int)(_drawTextSize.Height)));

            string time = "";
            int utcOffset = 0;
            // A missing or non-numeric offset falls back to 0, which leaves CreateAt unshifted.
            try
            {
                utcOffset = int.Parse(Item.User.UtcOffset);
            }
            catch
            {
                utcOffset = 0;
            }
            // TimeFormat 1 shows relative time; any other value shows the absolute time shifted by
            // the user's offset in seconds.
            if (Conf.TimeFormat == 1)
            {
                time = Twitter.RelativeTime(Item.CreateAt);
            }
            else
            {
                time = Item.CreateAt.AddSeconds(utcOffset).ToString("yy/MM/dd HH:mm");
            }
            string infoLine = string.Format("{0} {1}", time, Item.Footer);
            
            // The info line sits two paddings below the row top plus the body height, so one
            // padding below the body text.
            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                g.DrawString(infoLine, Twitter.InformationFontStyle, brush, x + _paddingWidth, y + _paddingHeight * 2 + _drawTextSize.Height);
            // Separator on the row's last pixel line across the full width.
            using (Pen pen = new Pen(Parent.LineColor))
                g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
        }
    }
}
