/*
 * Draws one list row with a bold heading on the left and wrapped body text beside it, and sizes
 * the row to fit. Setting Width, Header or Body re-measures both texts through NewHeight. Draw
 * places the text using the sizes stored by NewHeight, so those sizes stay zero until one of those
 * setters has run.
 */
using System.Windows.Forms;
using System.Drawing;

namespace dive
{
	class ListBoxExRowText:ListBoxExRow
	{
		private const int padding = 6;
		private const int hpadding = 8;
		private const int vpadding = 16;

		/// <summary>
		/// These fonts are static, so every row measures and draws with the same two fonts.
		/// </summary>
		private static Font fontHead = new Font("Tahoma", 9, FontStyle.Bold);
		private static Font fontBody = new Font("Tahoma", 9, FontStyle.Regular);
		
		private SizeF sizeHead;
		private SizeF sizeBody;

		private string _head;
		private string _body;
		private string _link;
		private bool _borderBottom;

		public ListBoxExRowText(string head, string body)
			:this(head, body, "", false)
		{ }
		public ListBoxExRowText(string head, string body, bool borderBottom )
			: this(head, body, "", borderBottom)
		{ }
		public ListBoxExRowText(string head, string body, string link)
			: this(head, body, link, false)
		{ }
		/// <summary>
		/// Only stores the values; the constructor does no measuring, so the row height is not
		/// computed yet.
		/// </summary>
		public ListBoxExRowText(string head, string body, string link, bool borderBottom)
		{
			this._head = head;
			this._body = body;
			this._link = link;
			this._borderBottom = borderBottom;
		}

		public string Header
		{
			get { return _head; }
			set { _head = value; NewHeight(); }
		}
		public string Body
		{
			get { return _body; }
			set { _body = value; NewHeight(); }
		}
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
		/// The heading is measured against Width minus 16. The body box width is Width minus 24
		/// minus the heading width, and it is kept even when the measured text is narrower; for
		/// example, Width 200 with a heading 50 wide gives 126.
		/// </summary>
		private void NewHeight()
		{
			sizeHead = GraphicExtentions.MeasureString(_head, fontHead,
				new Rectangle(0, 0, this.Width - vpadding * 1 - 0, 20));
			sizeBody = GraphicExtentions.MeasureString(_body, fontBody,
				new Rectangle(0, 0, (int)(this.Width - hpadding * 3 - sizeHead.Width), 20));
			//入れ物ぷりーず
			sizeBody.Width = (int)(this.Width - hpadding * 3 - sizeHead.Width);

            // The height is the taller of the two texts plus 32, so heights of 15 and 45 give 77.
            // When both texts measure zero height, the height falls back to 72.
            if (sizeBody.Height > 0 || sizeHead.Height > 0)
                this.Height = (int)System.Math.Max(sizeBody.Height, sizeHead.Height) + vpadding * 2;
            else
                this.Height = 72; 

		}

		/// <summary>
		/// The body starts 16 pixels right of x plus the heading width, at the heading's top
		/// offset. The optional border runs from 0 to the row width on the row's last pixel line.
		/// </summary>
		public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected)
		{
			//タイトルを表示
			using (SolidBrush brush = new SolidBrush(this.Parent.ForeColor))
				g.DrawString(_head, ListBoxExRowText.fontHead, brush,
					x + hpadding, y + vpadding);
			//本文を表示
			GraphicExtentions.DrawText(g, _body, ListBoxExRowText.fontBody,
				this.Parent.ForeColor,
				new Rectangle(x + vpadding + (int)sizeHead.Width, y + vpadding,
				(int)sizeBody.Width, (int)sizeBody.Height));
			//ボーダー
			if (_borderBottom)
				using (Pen pen = new Pen(this.Parent.LineColor))
					g.DrawLine(pen, 0, y + this._height - 1, _width, y + this._height - 1);
		}

	}
}
