/*
 * Defines a list row that draws a bold label, an optional smaller description and a toggleable
 * check box, plus a static string table for localized text. The row measures its text once at
 * construction to fix its height, and Draw centres the text block and the box within that height.
 * OnClick flips the value and asks the parent list to repaint. Language.Load fills a category/key
 * table from an INI-style file, and GetString looks values up in it, returning a visible
 * placeholder when a key is absent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace dive
{
	class ListBoxExRowCheckBox : ListBoxExRow 
	{
		private static Font _fontText = new Font("Tahoma", 11.0f, FontStyle.Bold);
		private static Font _fontDesc = new Font("Tahoma",  7.0f, FontStyle.Regular);

		private static int _paddingH   = 8;	// 左右パディング
		private static int _paddingV   = 3;	// 上下パディング
		private static int _spacingV   = 1;	// テキストと説明文の垂直方向スペース
		/// <summary>
		/// Width of the square left column that holds the check box; one more than this is also the
		/// minimum row height.
		/// </summary>
		private static int _imageSize  = 64;	// チェックボックスの印、正方形なので1辺の長さを指定

		private string _name;			// キーにしてもよい項目名
		private string _text;			// 左半分の項目名
		private string _desc;			// 設定内容を表す文字列
		private bool   _value;			// on/off
		private int    _heightText;		// 項目名の高さ
		private int    _heightDesc;		// 説明文の高さ

		public ListBoxExRowCheckBox()
			: this("", "", "", false)
		{
		}

		public ListBoxExRowCheckBox(string name)
			: this(name, "", "", false)
		{
		}

		public ListBoxExRowCheckBox(string name, string text)
			: this(name, text, "", false)
		{
		}

		public ListBoxExRowCheckBox(string name, string text, string description)
			: this(name, text, description, false)
		{
		}

		public ListBoxExRowCheckBox(string name, string text, bool value)
			: this(name, text, "", value)
		{
		}

		public ListBoxExRowCheckBox(string name, string text, string description, bool value)
		{
			_name  = name;			
			_text  = text;
			_desc  = description;
			_value = value;
			NewHeight();
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}
		
		public string Description
		{
			get
			{
				return _desc;
			}
			set
			{
				_desc = value;
			}
		}

		public bool Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		public override int Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

		/// <summary>
		/// Sets _height to the larger of _imageSize + 1 and the text block plus padding. For text
		/// 20 and description 12 pixels high, 20+12+3*2+1+1 = 40 is under 65, so the row is 65
		/// tall. Only the constructor calls this, so later changes to Text or Description keep the
		/// old height.
		/// </summary>
		private void NewHeight()
		{
			_heightText = (int)_text.MeasureString(_fontText).Height;
			_heightDesc = (int)_desc.MeasureString(_fontDesc).Height;
			if( _imageSize + 1 < _heightText + _heightDesc + _paddingV * 2 + _spacingV + 1 )
			{
				_height = _heightText + _heightDesc + _paddingV * 2 + _spacingV + 1;
			}
			else
			{
				_height = _imageSize + 1;
			}
		}

		public override bool DrawingSelectedBackground
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Toggles the stored value and repaints the whole parent list so the check mark appears or
		/// disappears at once.
		/// </summary>
		public override bool OnClick()
		{
			_value = !_value;
			Parent.Invalidate();
			return false;
		}

		/// <summary>
		/// 行の描画
		/// </summary>
		/// <param name="g">描画領域のGraphics</param>
		/// <param name="x">描画するx座標</param>
		/// <param name="y">描画するy座標</param>
		/// <param name="tinydraw">描画速度優先の場合はtrue、画質・効果優先の場合はfalseが返ってくる</param>
		public override void Draw(Graphics g, int x, int y, bool tinydraw, bool selected)
		{
			// h is the text block height, adding the description and its spacing only when the
			// description measured taller than zero; v centres the block, e.g. (65 - 33) / 2 = 16.
			int h = _heightText;
			if( 0 < _heightDesc )
			{
				h += _heightDesc + _spacingV;
			}
			int v = (_height - h) / 2;

			// 文字列の描画
			using (SolidBrush brush = new SolidBrush(Parent.ForeColor))
				g.DrawString(
						_text, _fontText, brush,
						x + _imageSize + _paddingH, y + v);

			if( 0 < _heightDesc )
			{
				using (SolidBrush brush = new SolidBrush(Parent.ForeColor))
					g.DrawString(
							_desc, _fontDesc, brush,
							x + _imageSize + _paddingH, y + v + _heightText + _spacingV);
			}

			// チェックボックスの描画
			int rectSize = (int)( _imageSize * 0.5 );
			// The box is half the column width and centred in it: with a 64-pixel column the
			// 32-pixel square starts 16 pixels in and is centred vertically in the row.
			using (Pen pen = new Pen(Color.Black))
				g.DrawRectangle(pen, x + (_imageSize - rectSize)/2, y + (_height - rectSize)/2, rectSize, rectSize);

			if( _value )
			{
				// The check mark runs from the box's left edge at mid-height down to the bottom
				// centre, then up to the top right corner.
				Point[] pts = new Point[3];
				pts[0] = new Point(x + (_imageSize - rectSize)/2           , y + _height / 2);
				pts[1] = new Point(x + _imageSize / 2                      , y + (_height - (_height - rectSize)/2));
				pts[2] = new Point(x + (_imageSize - rectSize)/2 + rectSize, y + (_height - rectSize)/2);

				using (Pen pen = new Pen(Color.LightGreen, 8))
					g.DrawLines(pen, pts);
			}

			// Separator along the last pixel row of the row, drawn from x 0 rather than from the x
			// argument.
			using (Pen pen = new Pen(Parent.LineColor))
				g.DrawLine(pen, 0, y + _height - 1, _width, y + _height - 1);
		}

	}

	static class Language
	{
		static private Dictionary<string, string> _resource = new Dictionary<string,string>();

		static public void Load(string file)
		{
			// Clearing first means a missing file leaves the table empty, so every GetString call
			// returns its placeholder.
			_resource.Clear();

			if( File.Exists(file) )
			{
				StreamReader reader = File.OpenText(file);
				string      text = reader.ReadToEnd();
				reader.Close();

				// Splitting on carriage return and line feed separately turns each line-ending
				// pair into an extra empty entry, which the blank-line test skips.
				string[] lines =  text.Split(new char[]{'\r', '\n'});

				// Keys read before any bracketed header are stored under root.
				string    category = "root";

				string k, v, key;
				foreach(string line in lines)
				{
					Match    m;

					// Only a truly empty line matches here; a line of spaces falls through and is
					// dropped because it has no '='.
					m = Regex.Match(line, "^$");     // blank line
					if( m.Success )
						continue;

					m = Regex.Match(line, "^\\s*;"); // comment
					if( m.Success )
						continue;

					// The header must start in the first column, and the name runs up to the last
					// closing bracket on the line.
					m = Regex.Match(line, "^\\[(.*)\\]"); // category name
					if( m.Success )
					{
						category = m.Groups[1].ToString();
						continue;
					}

					// The key ends at the first '=' and leaves out the spaces around it: "OK = Yes"
					// gives key "OK" and value "Yes", and "URL=a=b" gives "URL" and "a=b".
					m = Regex.Match(line, "^(.+?)\\s*=\\s*(.*)$");   // key = value
					if( m.Success )
					{
						k = m.Groups[1].ToString();
						v = m.Groups[2].ToString();

						key = string.Format("{0}/{1}",category, k);
						// A repeated key replaces the earlier value, so the last occurrence in the
						// file wins.
						if( _resource.ContainsKey(key) )
							_resource[key] = v;
						else
							_resource.Add(key, v);
					}
				}
			}
		}

		static public string GetString(string category, string name)
		{
			// A missing entry comes back as %(category/name), e.g.
			// %(AccountManagement/ENTER_PIN_CODE), so untranslated text shows up instead of being
			// blank.
			string result = string.Format("%({0}/{1})", category, name);

			string key = string.Format("{0}/{1}", category, name);

			if( _resource.ContainsKey(key) )
			{
				result = _resource[key];
			}

			return result;
		}


	}
}
