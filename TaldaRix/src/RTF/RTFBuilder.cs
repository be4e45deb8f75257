/*
 * Builds a plain RTF document: a font table, the paper size and page margins in twips, and text
 * appended in the current font and size, each CR LF break ending a paragraph. Font sizes are in
 * half-points, as RTF counts them.
 */
using System.Collections.Generic;
using System.Text;

namespace RTF
{
    class RTFBuilder
    {
        private List<string> fonts = new List<string>();
        private StringBuilder body = new StringBuilder();
        private int paperWidth;
        private int paperHeight;
        private int marginLeft;
        private int marginRight;
        private int marginTop;
        private int marginBottom;

        public RTFBuilder(string fontName, float fontSize, string fontFamily)
        {
            Font(fontName, fontFamily);
            FontSize(fontSize);
        }

        public void PaperSize(int width, int height)
        {
            paperWidth = width;
            paperHeight = height;
        }

        public void PageMargins(int left, int right, int top, int bottom)
        {
            marginLeft = left;
            marginRight = right;
            marginTop = top;
            marginBottom = bottom;
        }

        /// <summary>select a font for the text appended next, adding it to the font table once</summary>
        public void Font(string name, string family)
        {
            string entry = "\\" + family + " " + name + ";";
            if (!fonts.Contains(entry))
            {
                fonts.Add(entry);
            }
            body.Append("\\f" + fonts.IndexOf(entry) + " ");
        }

        public void FontSize(float halfPoints)
        {
            body.Append("\\fs" + (int)System.Math.Round(halfPoints) + " ");
        }

        /// <summary>append plain text; the RTF control characters are escaped</summary>
        public void Append(string text)
        {
            foreach (char c in text.Replace("\r\n", "\n"))
            {
                if (c == '\n')
                {
                    body.Append("\\par\r\n");
                }
                else if (c == '\\' || c == '{' || c == '}')
                {
                    body.Append("\\" + c);
                }
                else if (c > 127)
                {
                    body.Append("\\u" + (short)c + "?");
                }
                else
                {
                    body.Append(c);
                }
            }
        }

        public override string ToString()
        {
            StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl");
            for (int i = 0; i < fonts.Count; i++)
            {
                rtf.Append("{\\f" + i + fonts[i] + "}");
            }
            rtf.Append("}\r\n");
            rtf.AppendFormat("\\paperw{0}\\paperh{1}\\margl{2}\\margr{3}\\margt{4}\\margb{5}\r\n",
                paperWidth, paperHeight, marginLeft, marginRight, marginTop, marginBottom);
            rtf.Append(body);
            rtf.Append("}");
            return rtf.ToString();
        }
    }
}
