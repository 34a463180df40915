/*
 * Draws one search result as a list row: author name, wrapped title, a line with time and footer,
 * an optional icon image on the left and a bottom separator. Its height is recomputed from the
 * measured title whenever Width is set, and Draw relies on the text size measured then. Layout
 * uses the current theme's icon size, fonts and colours and the Twitter class's information font.
 */
using System.Windows.Forms;
using System.Drawing;

namespace dive
{
    internal class ListBoxExRowResult : ListBoxExRow
    {
        /// <summary>
        /// Set only through StatusId, never from the search result.
        /// </summary>
        private long _itemid;
        private SearchResult _item;
        /// <summary>
        /// Title size measured in NewHeight at the current text width; Draw uses it as the title
        /// rectangle, so it reflects the last Width set.
        /// </summary>
        private SizeF _drawTextSize;
        private Font _fontText;
        private int _paddingWidth = 10;
        private int _paddingHeight = 3;
        private bool _lastGet;
        /// <summary>
        /// Drawn only when the theme's IconSize is nonzero; null draws no image.
        /// </summary>
        private Image _screenImage;

        public ListBoxExRowResult(SearchResult item)
        {
            _item = item;
            // NewHeight replaces this font at once and measures with whatever base width is held
            // at construction; the height is recomputed when Width is set.
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);
            NewHeight();
        }

        public SearchResult Item
        {
            get { return _item; }
            set { _item = value; }
        }
        public long StatusId
        {
            get { return _itemid; }
            set { _itemid = value; }
        }
        /// <summary>
        /// Setting Width always re-measures, so the row's height follows its width.
        /// </summary>
        public override int Width
        {
            set{ base.Width = value; NewHeight(); }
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
            get
            {
                return _lastGet;
            }
            set
            {
                _lastGet = value;
            }
        }
        public Image ScreenImage
        {
            get { return _screenImage; }
            set { _screenImage = value; }
        }

        private void NewHeight()
        {
            // The text width leaves out three paddings and the icon: a width of 240 with IconSize
            // 48 gives 240 - 30 - 48 = 162.
            int txtWidth = base.Width - _paddingWidth * 3 - Conf.CurrentTheme.IconSize;
            // The font it replaces is disposed, as each call makes a new one.
            if (_fontText != null)
            {
                _fontText.Dispose();
            }
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);
            _drawTextSize = GraphicExtentions.MeasureString(_item.title, _fontText,
                            new Rectangle(0, 0, txtWidth, 1));
            // Width is forced to the text width so that Draw lays the title out as wide as it was
            // measured.
            _drawTextSize.Width = txtWidth;
            // Title height plus two information-font lines and four paddings, with a floor of the
            // icon plus two paddings. A 40-pixel title with 12-pixel info lines gives 40 + 24 + 12
            // = 76, above the 54 floor for IconSize 48.
            base.Height = (int)_drawTextSize.Height + (int)Twitter.InformationFontSize.Height * 2
                + _paddingHeight * 4;
            if (base.Height < _paddingHeight * 2 + Conf.CurrentTheme.IconSize)
            {
                base.Height = _paddingHeight * 2 + Conf.CurrentTheme.IconSize;
            }
        }
        /// <summary>
        /// Text starts at x + IconSize + two paddings, stacked as author name, title, then the time
        /// and footer line; the icon sits at the left.
        /// </summary>
        public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected)
        {
            // Recreated on every draw so that the current theme's font is used.
            // The font it replaces is disposed, as each call makes a new one.
            if (_fontText != null)
            {
                _fontText.Dispose();
            }
            _fontText = new Font(Conf.CurrentTheme.TextFontName, Conf.CurrentTheme.TextFontSize, FontStyle.Regular);
            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.HeadFontColor))
                g.DrawString(_item.author_name, Twitter.InformationFontStyle,
                        brush, x + Conf.CurrentTheme.IconSize + _paddingWidth * 2,
                        y + _paddingHeight);
            //本文の描画
            GraphicExtentions.DrawText(g, _item.title, _fontText, Conf.CurrentTheme.TextFontColor,
                    new Rectangle(x + Conf.CurrentTheme.IconSize + _paddingWidth * 2,
                                  y+_paddingHeight+(int)Twitter.InformationFontSize.Height,
                                  (int)_drawTextSize.Width,
                                  (int)_drawTextSize.Height));
            //時刻情報
            string dateStr = "";
            // TimeFormat 1 shows relative time; any other value shows the timestamp shifted by the
            // selected account's utc_offset seconds.
            if (Conf.TimeFormat == 1)
            {
                dateStr = Twitter.RelativeTime(_item.published);
            }
            else
            {
                dateStr = _item.published.AddSeconds(Conf.Accounts[Conf.SelectedUser].utc_offset).ToString("yy/MM/dd HH:mm");
            }
            string infoStr = string.Format("{0} {1}", dateStr, _item.footer);
            using (SolidBrush brush = new SolidBrush(Conf.CurrentTheme.InfoFontColor))
                g.DrawString(infoStr, Twitter.InformationFontStyle,
                    brush, x + Conf.CurrentTheme.IconSize + _paddingWidth * 2,
                    y + _paddingHeight*2+_drawTextSize.Height+Twitter.InformationFontSize.Height);
            //画像がダウンロード済ならば画像の描画
            if (Conf.CurrentTheme.IconSize != 0 && _screenImage != null)
            {
                // The whole image is scaled into an IconSize square.
                Rectangle src = new Rectangle(0, 0, _screenImage.Width, _screenImage.Height);
                Rectangle dest = new Rectangle(
                    x + _paddingWidth, y + _paddingHeight,
                    Conf.CurrentTheme.IconSize, Conf.CurrentTheme.IconSize);
                g.DrawImage(_screenImage, dest, src, GraphicsUnit.Pixel);
            }
            //区切り線
            using (Pen pen = new Pen(Conf.CurrentTheme.LineColor))
                g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
        }
    }
}
