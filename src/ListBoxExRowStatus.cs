/*
 * Renders one tweet as a list box row: icon, author line, wrapped text, and a time and footer
 * line, plus coloured fills and bars for truncated, newest, own and reply tweets. Its height is
 * worked out from the measured text whenever the row is built or its width changes, and Draw
 * relies on that cached text size. A retweet shows the original tweet and its author, with the
 * retweeting user at the top right.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace dive {
    class ListBoxExRowStatus : ListBoxExRow {
        private const int _paddingWidth = 10;
        private const int _paddingHeight = 3;

        private SizeF _drawTextSize;
        private Font _fontText;
        private long _id;
        private TwitterStatus _t_status;
        /// <summary>
        /// Set from outside. When it is true and the row is not selected, Draw paints the theme's
        /// newer background.
        /// </summary>
        private bool _last_get;

        public long StatusId {
            get {
                return _id;
            }
            set {
                _id = value;
            }
        }

        public TwitterStatus Status {
            get {
                return _t_status;
            }
            set {
                _t_status = value;
            }
        }
        public bool LastGet {
            get {
                return _last_get;
            }
            set {
                _last_get = value;
            }
        }

        public ListBoxExRowStatus(TwitterStatus item) {
            Status = item;
            StatusId = item.Id;

            // This font is disposed and recreated by NewHeight on the next line.
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);

            NewHeight();
        }

        /// <summary>
        /// Setting the width measures the text again, so the row height always follows the width.
        /// </summary>
        public override int Width {
            set {
                base.Width = value;
                NewHeight();
            }
        }
        public override int Height {
            get {
                return base.Height;
            }
        }
        private void NewHeight() {
            int text_width = base.Width - _paddingWidth * 3 - Conf.CurrentTheme.IconSize;
            // FontSizeの変更によっては ListBoxExRowStatus().Height が狂ったままになる場合がある

            // The font it replaces is disposed, as each call makes a new one.
            if(_fontText != null) {
                _fontText.Dispose();
            }
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);

            if(Status.ReTweeted != null) {
                _drawTextSize = GraphicExtentions.MeasureString(Status.ReTweeted.Text, _fontText, new Rectangle(0, 0, text_width, 1));
            }
            else {
                _drawTextSize = GraphicExtentions.MeasureString(Status.Text, _fontText, new Rectangle(0, 0, text_width, 1));
            }
            // The width is set to the full column width, so Draw lays the text out across the
            // whole column whatever width was measured.
            _drawTextSize.Width = text_width;

            int new_height = (int)_drawTextSize.Height + _paddingHeight * 4 + (int)Twitter.InformationFontSize.Height * 2;
            if(new_height < _paddingHeight * 2 + Conf.CurrentTheme.IconSize) {
                base.Height = _paddingHeight * 2 + Conf.CurrentTheme.IconSize;
            }
            else {
                base.Height = new_height;
            }
        }

        /// <summary>
        /// Paints in layers: background fills, side bars, retweeter and geo marks from the right,
        /// author line, text, time line, icon, and then the bottom rule.
        /// </summary>
        public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected) {
            //トラすタスなら薄くする
            if(Status.Truncated == "true") {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(192, 192, 192)))
                    g.FillRectangle(brush, x, y, _width, _height);
            }

            // Skipped when the theme's newer colour equals the background colour.
            if(!selected && LastGet && Conf.CurrentTheme.BackgroundColor != Conf.CurrentTheme.NewerBackColor) {
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.NewerBackColor))
                    g.FillRectangle(brush, x, y, _width, _height);
            }
            TwitterStatus t_status = Status;
            TwitterUser re_status = null;
            if(Status.ReTweeted != null) {
                t_status = Status.ReTweeted;
                re_status = Status.User;
            }
            TwitterUser user = t_status.User;

            //自分のツイート
            if(user.ScreenName == Conf.SelectedUser) {
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.MyTweetColor))
                    g.FillRectangle(brush, x + 2, y + _paddingHeight, 5, _height - (_paddingHeight * 2));
            }
            //返信のツイート
            if(t_status.InreplyToScreenName == Conf.SelectedUser || t_status.Text.IndexOf(Conf.SelectedUser) != -1) {
                // Drawn after the own-tweet bar on the same rectangle, so a tweet that is both
                // shows the reply colour. A tweet counts as a reply when it is addressed to the
                // user or its text contains the screen name anywhere.
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.ReplyColor))
                    g.FillRectangle(brush, x + 2, y + _paddingHeight, 5, _height - (_paddingHeight * 2));
            }

            // The info line starts as the width to the right of the icon, and each mark on the
            // right takes its width from it.
            int info_width = (_width - (Conf.CurrentTheme.IconSize + (_paddingWidth * 2)));
            int info_head_fill = 0;

            if(Status.ReTweeted != null && re_status != null) {
                SizeF info_size = g.MeasureString(re_status.ScreenName, Twitter.InformationFontStyle);
                info_head_fill = (int)info_size.Width + _paddingWidth;
                // The retweeter's name gets at most 38% of the info width and is cut with an
                // ellipsis; for example, a width of 402 caps it at 152 pixels.
                if(info_head_fill > info_width * 0.38) {
                    info_head_fill = (int)(info_width * 0.38);
                }
                info_width -= info_head_fill;

                int info_head_x = (_width - info_head_fill);
                // When icons are on and an image is present, a square icon the size of one info
                // line sits left of the name, and the reserved area grows by that height.
                if(Conf.CurrentTheme.IconSize != 0 && re_status.ScreenImage != null) {
                    Rectangle info_head_src = new Rectangle(0, 0, re_status.ScreenImage.Width, re_status.ScreenImage.Height),
                                   info_head_dest = new Rectangle(info_head_x - (int)Twitter.InformationFontSize.Height, y + _paddingHeight, (int)Twitter.InformationFontSize.Height, (int)Twitter.InformationFontSize.Height);
                    g.DrawImage(re_status.ScreenImage, info_head_dest, info_head_src, GraphicsUnit.Pixel);

                    info_head_fill += (int)Twitter.InformationFontSize.Height;
                    info_width -= (int)Twitter.InformationFontSize.Height;
                }

                GraphicExtentions.DrawText(g, re_status.ScreenName, Twitter.InformationFontStyle, Conf.CurrentTheme.HeadFontColor, new Rectangle(info_head_x, y + _paddingHeight, info_head_fill, (int)Twitter.InformationFontSize.Height), GraphicExtentions.DT_END_ELLIPSIS);
            }
            if(!string.IsNullOrEmpty(Status.GeoTag)) {
                string geo_text = Language.GetString("Mark", "GEO");
                SizeF info_size = g.MeasureString(geo_text, Twitter.InformationFontStyle);
                // The geo mark stacks to the left of whatever is already reserved on the right.
                info_head_fill += (int)info_size.Width + _paddingWidth;
                info_width -= (int)info_size.Width + _paddingWidth;

                int info_head_x = (_width - info_head_fill);
                using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                    g.DrawString(geo_text, Twitter.InformationFontStyle, brush, info_head_x, y + _paddingHeight);
            }

            int info_x = x + Conf.CurrentTheme.IconSize + (_paddingWidth * 2);
            GraphicExtentions.DrawText(g, String.Format("{0} ({1})", user.ScreenName, user.Name), Twitter.InformationFontStyle, Conf.CurrentTheme.HeadFontColor, new Rectangle(info_x, y + _paddingHeight, info_width, (int)Twitter.InformationFontSize.Height), GraphicExtentions.DT_END_ELLIPSIS);

            GraphicExtentions.DrawText(g, t_status.Text, _fontText, Conf.CurrentTheme.TextFontColor, new Rectangle(info_x, y + _paddingHeight + (int)Twitter.InformationFontSize.Height, (int)_drawTextSize.Width, (int)_drawTextSize.Height));

            string time_text = "";
            int utcoffset = 0;
            try {
                // An unparsable offset leaves 0, so format 0 shows the creation time without a
                // shift.
                utcoffset = int.Parse(user.UtcOffset);
            }
            catch {
            }
            // Format 0 shifts the time by the author's offset, 1 shows relative time, and 2 shifts
            // by the selected account's offset. Any other value leaves the time empty.
            switch(Conf.TimeFormat) {
                case 0:
                    //絶対表記
                    DateTime t = t_status.CreateAt.AddSeconds(utcoffset);
                    time_text = t.ToString("yy/MM/dd HH:mm");
                    break;
                case 1:
                    //相対表記
                    time_text = Twitter.RelativeTime(t_status.CreateAt);
                    break;
                case 2:
                    time_text = t_status.CreateAt.AddSeconds(Conf.Accounts[Conf.SelectedUser].utc_offset).ToString("yy/MM/dd HH:mm");
                    break;
            }
            string info_text = String.Format("{0} {1}", time_text, t_status.Footer);
            // The time line sits below the text, at three paddings plus one info line plus the
            // text height.
            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                g.DrawString(info_text, Twitter.InformationFontStyle, brush, info_x, y + (_paddingHeight * 3) + _drawTextSize.Height + Twitter.InformationFontSize.Height);


            //ユーザのアイコンを貼る
            if(Conf.CurrentTheme.IconSize != 0 && user.ScreenImage != null) {
                Rectangle srcRect = new Rectangle(0, 0, user.ScreenImage.Width, user.ScreenImage.Height);
                Rectangle destRect = new Rectangle(x + _paddingWidth, y + (_paddingHeight), Conf.CurrentTheme.IconSize, Conf.CurrentTheme.IconSize);
                g.DrawImage(user.ScreenImage, destRect, srcRect, GraphicsUnit.Pixel);
            }

            //罫線
            using (Pen pen = new Pen(Conf.CurrentTheme.LineColor))
                g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
        }
    }
}
