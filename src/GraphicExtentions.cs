using System;
using System.Drawing;
using System.Drawing.Text;

namespace dive
{
    /// <summary>
    /// Text measuring and drawing for the rows. A rectangle's width is the width the text wraps
    /// to; DT_END_ELLIPSIS keeps the text on one line and ends it with "..." where it is cut.
    /// As the device's DrawText does, both take "&amp;&amp;" as one "&amp;" (prefix processing),
    /// which is why Twitter.cs doubles every "&amp;" of a status text.
    /// </summary>
    internal static class GraphicExtentions
    {
        public const int DT_END_ELLIPSIS = 0x8000;

        private static readonly Graphics _measure = Graphics.FromImage(new Bitmap(1, 1));
        private static readonly StringFormat _prefix = new StringFormat { HotkeyPrefix = HotkeyPrefix.Hide };

        public static SizeF MeasureString(this string text, Font font)
        {
            lock (_measure)
            {
                return _measure.MeasureString(text ?? "", font, PointF.Empty, _prefix);
            }
        }

        public static SizeF MeasureString(string text, Font font, Rectangle rect)
        {
            lock (_measure)
            {
                return _measure.MeasureString(text ?? "", font, Math.Max(rect.Width, 1), _prefix);
            }
        }

        public static void DrawText(Graphics g, string text, Font font, Color color, Rectangle rect)
        {
            DrawText(g, text, font, color, rect, 0);
        }

        public static void DrawText(Graphics g, string text, Font font, Color color, Rectangle rect, int flags)
        {
            using (StringFormat format = new StringFormat())
            using (SolidBrush brush = new SolidBrush(color))
            {
                format.HotkeyPrefix = HotkeyPrefix.Hide;
                if ((flags & DT_END_ELLIPSIS) != 0)
                {
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    format.Trimming = StringTrimming.EllipsisCharacter;
                }
                g.DrawString(text ?? "", font, brush, rect, format);
            }
        }

        /// <summary>
        /// The screen's dots per inch.
        /// </summary>
        public static float GetDPI()
        {
            lock (_measure)
            {
                return _measure.DpiY;
            }
        }
    }
}
