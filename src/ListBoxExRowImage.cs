/*
 * Draws one list row: a line of text, a thumbnail of an image file scaled to the row height at the
 * right edge, and an optional bottom line. The image is read once, in the constructor.
 */
namespace dive {
	using System.Windows.Forms;
	using System.Drawing;
	using System.IO;

	class ListBoxExRowImage : ListBoxExRow {
		const int hpadding = 4;
		const int vpadding = 8;
		Size sizeThumbnail;
		private string _text;
		private string _file;
		private Bitmap _image;
		private bool _borderBottom;
		Font fontBody = new Font("Tahoma", 9f, FontStyle.Regular);


		public ListBoxExRowImage(string text, string file, bool borderBottom)
			: base() {
			_text = text;
			_file = file;
			// The row height is 0.7 of the screen DPI, truncated: at 192 DPI it is 134 pixels.
			Height = (int)(GraphicExtentions.GetDPI() * 0.7);
			                 
			try{
				// ファイルから画像取得
				// The file is closed also when it doesn't decode.
				using(FileStream fs = new FileStream(_file, FileMode.Open, FileAccess.Read))
					_image = new Bitmap(fs);

				// Multiplying before dividing keeps the aspect ratio: a 640×480 image at height
				// 134 gets width 640*134/480 = 178. If the file is missing or won't decode, _image
				// stays null and Draw shows text only.
				sizeThumbnail = new Size(_image.Width * Height / _image.Height, Height);
			}catch{
			}
			_borderBottom = borderBottom;
		}

		public string Text{
			get{
				return _text;
			}
			set{
				_text = value;
				NewHeight();
			}
		}

		public string File{
			get{
				return _file;
			}
			set{
				_file = value;
				NewHeight();
			}
		}

		public Bitmap Image{
			get{
				return _image;
			}
			set{
				_image = value;
			}
		}

		public bool BorderBottom{
			set{
				_borderBottom = value;
			}
		}

		public override int Width {
			set {
				base.Width = value;
				NewHeight();
			}
		}

		private void NewHeight()
		{
		}


		/// <summary>
		/// The thumbnail is placed from the row's Width, not from x, hpadding in from the right
		/// edge; the text starts at x and isn't clipped against it. The border runs across the full
		/// width one pixel above the row's bottom.
		/// </summary>
		public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected){
			if(_image != null){
				Rectangle srcrect = new Rectangle(0, 0, _image.Width, _image.Height);
				Rectangle destrect = new Rectangle(this.Width - sizeThumbnail.Width - hpadding, y, sizeThumbnail.Width, sizeThumbnail.Height);

				g.DrawImage( _image, destrect, srcrect, GraphicsUnit.Pixel);
			}

			using (SolidBrush brush = new SolidBrush(Parent.ForeColor))
				g.DrawString(_text, fontBody, brush, x + hpadding, y + vpadding);

			if (this._borderBottom) {
				using (Pen pen = new Pen(Parent.LineColor))
					g.DrawLine(pen, 0, y + this._height - 1, this._width, y + this._height - 1);
			}
		}
	}
}
