/*
 * Draws one account in a user-picker list. Each row shows the cached icon from the user info
 * folder, or a grey square when none loads, and the screen name in bold. The name gets brackets
 * when the row is marked selected and a trailing asterisk when it is the default, with a separator
 * line below. Row height is fixed at 48 + 8 × 2 + 1 = 65 pixels.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace dive
{
    internal class ListBoxExRowSelectUser : ListBoxExRow
    {
        private Image _user_image;
        private int _iconSize = 48;
        private int _paddingWidth = 10;
        private int _paddingHeight = 8;
        private string _screen_name = "";
        private string _name = "";
        private string _image_url = "";
        private bool _selected;
        private bool _default;

        private Font _textFont;
        private SizeF _fontSize;

        public string ScreenName
        {
            get { return _screen_name; }
        }

        public ListBoxExRowSelectUser(string screen_name, string name, string image_url, bool selected, bool defaulted)
        {
            _screen_name = screen_name;
            _name = name;
            _image_url = image_url;
            _selected = selected;
            _default = defaulted;
            // Icons are looked up as "<screen_name>.png"; a missing or undecodable file leaves
            // _user_image null.
            string filename = Path.Combine(Conf.UserInfoFolder, string.Format("{0}.png", screen_name));
            if (File.Exists(filename))
            {
                try
                {
                    // The file is closed also when it doesn't decode.
                    using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        _user_image = new Bitmap(fs);
                }
                catch
                {
                    ;
                }
            }
            _textFont = new Font("Tahoma", 10, FontStyle.Bold);
            // Only the height of this measurement is used, to centre the name beside the icon.
            _fontSize = GraphicExtentions.MeasureString(_screen_name, _textFont);

            Height = _iconSize + _paddingHeight * 2 + 1;
        }


        public override int Width
        {
            set { base.Width = value; }
        }

        public override int Height
        {
            get { return base.Height; }
        }

        public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected)
        {
            // Brackets come from the constructor's selected flag, not from the selected argument
            // of this call.
            Color foregroundColor = _parent.ForeColor;

            if (_user_image != null)
            {
                // The whole source image is scaled into the 48-pixel square.
                Rectangle srcRect = new Rectangle(0, 0, _user_image.Width, _user_image.Height);
                Rectangle destRect = new Rectangle(x + _paddingWidth,
                                                 y + _paddingHeight, _iconSize, _iconSize);

                g.DrawImage(_user_image, destRect, srcRect, GraphicsUnit.Pixel);
            }
            else
            {
                Rectangle destRect = new Rectangle(x + _paddingWidth,
                                                 y + _paddingHeight, _iconSize, _iconSize);

                using (SolidBrush brush = new SolidBrush(Color.LightGray))
                    g.FillRectangle(brush, destRect);
            }
            string infoLine;
            infoLine = _screen_name;
            if (_selected) infoLine = "[" + infoLine + "]";
            if (_default) infoLine += " *";
            // The name starts right of the icon at x + 48 + 20 and is centred vertically; a name
            // 16 pixels high is drawn at y + 16 + 8.
            using (SolidBrush brush = new SolidBrush(foregroundColor))
                g.DrawString(infoLine, _textFont, brush, x + _iconSize + _paddingWidth * 2, y + (_iconSize - _fontSize.Height) / 2 + _paddingHeight);

            // Drawn on the row's last pixel line across the full width.
            using (Pen pen = new Pen(_parent.LineColor))
                g.DrawLine(pen, 0, y + Height - 1, _width, y + Height - 1);
        }
    }
}
