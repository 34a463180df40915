/*
 * Holds the colors, fonts, icon size and optional background image of one display theme, and
 * stores each named theme as FrotherTheme_<Name>.xml in a folder that defaults to
 * Conf.UserInfoFolder. SaveTheme writes every field as a child of a Theme element, with colors as
 * "R,G,B" text and the image as Base64. LoadTheme reads those elements back into the existing
 * instance, so Name has to be set first. Names starting with "Default" are never written or read,
 * which keeps the constructor's built-in values.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;

namespace dive
{
	public class FrotherTheme : System.ICloneable
	{
		/// <summary>
		/// Picks the file name; LoadTheme does not read it back from the XML.
		/// </summary>
		public string Name = "";
		public int IconSize = 48;
		public string TextFontName = "";
		public int TextFontSize = 11;
		public Color TextFontColor = Color.Black;
		public Color HeadFontColor = Color.FromArgb(0, 132, 180);
		public string InfoFontName = "";
		public int InfoFontSize = 7;
		public Color InfoFontColor = Color.Gray;
		public Color BackgroundColor = Color.White;
		public Color SelectedBackColor = Color.FromArgb(49, 199, 214);
		public Color NewerBackColor = Color.FromArgb(210, 240, 255);
		public Color LineColor = Color.Gray;
		public Color MyTweetColor = Color.LightGreen;
		public Color ReplyColor = Color.LightPink;
		public Color ScrollBarColor = Color.Gray;
		/// <summary>
		/// Raw image bytes, null when the theme has none; saved as Base64.
		/// </summary>
		public byte[] BackGroundImage = null;
		/// <summary>
		/// Saved and restored as a plain integer, 0 when unreadable.
		/// </summary>
		public int BackGroundAlign = 0;
		
		/// <summary>
		/// Repeats the field initializers, except that Name becomes "Default", so a fresh theme is
		/// skipped by save and load, and both font names become Tahoma.
		/// </summary>
		public FrotherTheme()
		{
			Name = "Default";
			IconSize = 48;
			TextFontName = "Tahoma";
			TextFontSize = 11;
			TextFontColor = Color.Black;
			HeadFontColor = Color.FromArgb(0, 132, 180);
			InfoFontName = "Tahoma";
			InfoFontSize = 7;
			InfoFontColor = Color.Gray;
			BackgroundColor = Color.White;
			SelectedBackColor = Color.FromArgb(49, 199, 214);
			NewerBackColor = Color.FromArgb(210, 240, 255);
			LineColor = Color.Gray;
			MyTweetColor = Color.LightGreen;
			ReplyColor = Color.LightPink;
			ScrollBarColor = Color.Gray;
			BackGroundImage = null;
			BackGroundAlign = 0;
		}
		
		/// <summary>
		/// Shallow copy: colors and numbers are copied, but BackGroundImage still refers to the
		/// same byte array as the original.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
		
		public void SaveTheme()
		{
			this.SaveTheme(Conf.UserInfoFolder);
		}
		
		public void SaveTheme(string folder)
		{
			// Matches any name beginning with Default, such as "Default2", not only the exact
			// name.
			if (Name.StartsWith("Default") == true)
			{
				return;
			}
			string strFileName = System.IO.Path.Combine(folder, string.Format("FrotherTheme_{0}.xml", this.Name));
			XmlTextWriter xtw = new XmlTextWriter(strFileName, new UTF8Encoding()); 
			xtw.Formatting = System.Xml.Formatting.Indented; 
			xtw.Indentation = 4; 
			
			xtw.WriteStartElement("Theme");
			xtw.WriteElementString("Name", Name);
			xtw.WriteElementString("IconSize", IconSize.ToString());
			xtw.WriteElementString("TextFontName", TextFontName);
			xtw.WriteElementString("TextFontSize", TextFontSize.ToString());
			// ColorToString writes only R, G and B, so alpha is not saved.
			xtw.WriteElementString("TextFontColor", ColorToString(TextFontColor));
			xtw.WriteElementString("HeadFontColor", ColorToString(HeadFontColor));
			xtw.WriteElementString("InfoFontName", InfoFontName);
			xtw.WriteElementString("InfoFontSize", InfoFontSize.ToString());
			xtw.WriteElementString("InfoFontColor", ColorToString(InfoFontColor));
			xtw.WriteElementString("BackgroundColor", ColorToString(BackgroundColor));
			xtw.WriteElementString("SelectedBackColor", ColorToString(SelectedBackColor));
			xtw.WriteElementString("NewerBackColor", ColorToString(NewerBackColor));
			xtw.WriteElementString("LineColor", ColorToString(LineColor));
			xtw.WriteElementString("MyTweetColor", ColorToString(MyTweetColor));
			xtw.WriteElementString("ReplyColor", ColorToString(ReplyColor));
			xtw.WriteElementString("ScrollBarColor", ColorToString(ScrollBarColor));
			xtw.WriteElementString("BackgroundAlign", BackGroundAlign.ToString());
			string str64Image = "";
			if (BackGroundImage != null)
			{
				str64Image = Convert.ToBase64String(BackGroundImage);
			}
			// An empty element means no image, and LoadTheme leaves BackGroundImage null for it.
			xtw.WriteElementString("BackgroundImage", str64Image);
			// Only written; LoadTheme has no case for it.
			xtw.WriteElementString("LastUpdate", DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
			xtw.WriteEndElement();
			xtw.Close();
		}
		
		public void LoadTheme()
		{
			this.LoadTheme(Conf.UserInfoFolder);
		}
		
		public void LoadTheme(string folder)
		{
			if (Name.StartsWith("Default") == true)
			{
				return;
			}
			string strFileName = System.IO.Path.Combine(folder, string.Format("FrotherTheme_{0}.xml", this.Name));
			
			// A missing file leaves every field as it was.
			if (File.Exists(strFileName) == true)
			{
				XmlTextReader xtr = new XmlTextReader(strFileName);
				// Cleared first so a theme without a usable image does not keep the previous one.
				if (BackGroundImage != null)
				{
					BackGroundImage = null;
				}
				try
				{
					// Visits every node and matches on element name; Name, LastUpdate and unknown
					// elements fall through.
					while (xtr.Read())
					{
						switch(xtr.LocalName)
						{
							case "IconSize":
								try
								{
									IconSize = int.Parse(xtr.ReadString());
								}
								catch
								{
									// An unreadable icon size falls back to 32, not the 48
									// default.
									IconSize = 32;
								}
								break;
							case "TextFontName":
								TextFontName = xtr.ReadString();
								break;
							case "TextFontSize":
								// With no local catch, a bad font size throws to the outer catch
								// and ends the read: fields read earlier keep their new values and
								// later ones keep their old ones.
								TextFontSize = int.Parse(xtr.ReadString());
								break;
							case "TextFontColor":
								TextFontColor = ColorParse(xtr.ReadString());
								break;
							case "HeadFontColor":
								HeadFontColor = ColorParse(xtr.ReadString());
								break;
							case "InfoFontName":
								InfoFontName = xtr.ReadString();
								break;
							case "InfoFontSize":
								InfoFontSize = int.Parse(xtr.ReadString());
								break;
							case "InfoFontColor":
								InfoFontColor = ColorParse(xtr.ReadString());
								break;
							case "BackgroundColor":
								BackgroundColor = ColorParse(xtr.ReadString());
								break;
							case "SelectedBackColor":
								SelectedBackColor = ColorParse(xtr.ReadString());
								break;
							case "NewerBackColor":
								NewerBackColor = ColorParse(xtr.ReadString());
								break;
							case "LineColor":
								LineColor = ColorParse(xtr.ReadString());
								break;
							case "MyTweetColor":
								MyTweetColor = ColorParse(xtr.ReadString());
								break;
							case "ReplyColor":
								ReplyColor = ColorParse(xtr.ReadString());
								break;
							case "ScrollBarColor":
								ScrollBarColor = ColorParse(xtr.ReadString());
								break;
							case "BackgroundAlign":
								BackGroundAlign = 0;
								try
								{
									BackGroundAlign = int.Parse(xtr.ReadString());
								}
								catch
								{
								}
								
								break;
							case "BackgroundImage":
								string str64Image = xtr.ReadString();
								if (string.IsNullOrEmpty(str64Image) == false)
								{
									try
									{
										BackGroundImage = Convert.FromBase64String(str64Image);
									}
									catch
									{
										
									}
								}
								
								break;
						}
					}
				}
				catch
				{
				}
				xtr.Close();
			}
		}
		
		public static string ColorToString(Color color)
		{
			return string.Format("{0},{1},{2}", color.R, color.G, color.B);
		}
		
		/// <summary>
		/// Exactly three comma-separated integers give a color, so "49,199,214" gives that color.
		/// Any other part count such as "1,2" gives black. A non-integer part, or a value outside
		/// 0–255 such as "300,0,0" that makes Color.FromArgb throw, also returns black.
		/// </summary>
		public static Color ColorParse(string colors)
		{
			string[] arrColors;
			int red, green, blue;
			Color retColor;
			try
			{
				arrColors = colors.Split(',');
				red = Color.Black.R;
				green = Color.Black.G;
				blue = Color.Black.B;
				if (arrColors.Length == 3)
				{
					red = int.Parse(arrColors[0]);
					green = int.Parse(arrColors[1]);
					blue = int.Parse(arrColors[2]);
				}
				retColor = Color.FromArgb(red, green, blue);
			}
			catch
			{
				return Color.FromArgb(0, 0, 0);
			}
			return retColor;
		}
		
		
	}
}
