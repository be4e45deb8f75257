/*
 * Turns a flat, character-by-character OCR result string into laid-out plain text, or that text
 * wrapped as RTF. LoadResults parses the string into gResults; FormatResults then groups
 * characters into words and lines, measures each word in the form's font through GDI, and derives
 * screen-to-image scale ratios that decide how many spaces and blank lines reproduce the page's
 * gaps. FormatText and FormatTextRTF set gFormattingInfo and gFrmReference and call LoadResults
 * before FormatResults, which reads only that stored state. When layout can't be computed, the
 * characters are emitted in order with line tokens turned into CRLF.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TalraBex
{
    class clsTextFormatPlain
    {
        /// <summary>
        /// gMAXLONG and gMINLONG seed each word's min/max box so the first character always
        /// replaces them.
        /// </summary>
        public const int gMAXSHORT = 32767;
        public const int gMAXLONG = 2147483647;
        public const int gMINLONG = -2147483647;

        /// <summary>
        /// Multiplier on the line height in image pixels, giving the step used when counting blank
        /// lines in FormatResults.
        /// </summary>
        public const float LINE_ADJUST = 1.45f;

        /// <summary>
        /// Field separator inside one OCR record, and the item code that marks the end of a text
        /// line; records themselves are separated by CHAR_CR.
        /// </summary>
        public const char TOK_CHARPARAM = (char)1;
        public const char TOK_CHARLINE = (char)2;
        public const char CHAR_CR = '\r';
        public const char CHAR_SPACE = ' ';
        public const string CHAR_CRLF = "\r\n";

        /// <summary>
        /// State shared between calls: gResults is filled by LoadResults and read by FormatResults
        /// and isBadChar, gTextOut holds the latest output, gFormattingInfo drives layout and
        /// gFrmReference supplies the font for measuring.
        /// </summary>
        private TOCRRESULTS gResults;
        private string gTextOut;
        private FORMATINFO gFormattingInfo;
        private Form gFrmReference;

        /// <summary>
        /// GDI calls made against the form's device context; the A variants take the text as
        /// single-byte ANSI characters.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        private static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern int DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll", EntryPoint = "GetCharABCWidthsFloatA")]
        private static extern int GetCharABCWidthsFloatA(IntPtr hdc, int iFirstChar, int iLastChar, ref ABCFLOAT lpABCF);

        [DllImport("gdi32.dll", EntryPoint = "GetTextExtentExPointA")]
        private static extern int GetTextExtentExPointA(IntPtr hdc, string lpszStr, int cchString, int nMaxExtent, ref int lpnFit, ref int alpDx, ref SIZE lpSize);

        /// <summary>
        /// Overload passing IntPtr.Zero for the per-character extents when only the fit count is
        /// wanted.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetTextExtentExPointA")]
        private static extern int GetTextExtentExPointA(IntPtr hdc, string lpszStr, int cchString, int nMaxExtent, ref int lpnFit, IntPtr alpDx, ref SIZE lpSize);

        [DllImport("gdi32.dll", EntryPoint = "GetTextExtentPoint32A")]
        private static extern int GetTextExtentPoint32A(IntPtr hdc, string lpsz, int cbString, ref SIZE lpSize);

        /// <summary>
        /// FormatText enables word layout, CollapseY turns any large vertical gap into one line
        /// break, LeftMargin keeps the original left offset, and the two factors scale the
        /// horizontal and vertical gap thresholds.
        /// </summary>
        public struct FORMATINFO
        {
            public string FontName;
            public float FontSize;
            public bool FontBold;
            public bool FontItalic;
            public bool FormatText;
            public bool CollapseY;
            public bool LeftMargin;
            public float MinXSpaceFac;
            public float MinYSpaceFac;
        }

        /// <summary>
        /// Resets layout options to defaults (word layout on, left margin trimmed, vertical gaps
        /// expanded) and formats chars. XPelsPerInch is the scan resolution; AvgLineHeight, in
        /// image pixels, is the expected character height used by isBadChar. Returns "" for an
        /// empty string and null when parsing yields no items.
        /// </summary>
        public string FormatText(Form frm, string chars, int XPelsPerInch, int AvgLineHeight)
        {
            gFrmReference = frm;

            gTextOut = "";
            gFormattingInfo.FormatText = true;
            gFormattingInfo.LeftMargin = false;
            gFormattingInfo.CollapseY = false;
            gFormattingInfo.MinXSpaceFac = 1.6f;
            gFormattingInfo.MinYSpaceFac = 1.5f;


            if (LoadResults(chars))
            {
                gTextOut = FormatResults(frm, XPelsPerInch, AvgLineHeight);
            }
            return gTextOut;
        }


        /// <summary>
        /// Same text layout as FormatText, with the resolution read from the bitmap, then placed on
        /// an RTF page sized to the bitmap. The layout uses the bitmap's vertical resolution while
        /// the pixel-to-twip conversion uses its horizontal one.
        /// </summary>
        public string FormatTextRTF(Form frm, string chars, Bitmap Bmp, int AvgLineHeight, Boolean collapseMargins = false)
        {
            System.Drawing.Font FontRTF;
            string FontNameRTF = "Courier New";
            int FontSizeRTF = 10;
            int intValRTF = (int)Bmp.HorizontalResolution;

            SolvoZa.PixelConverter pixelconverter = new SolvoZa.PixelConverter(intValRTF);

            gFrmReference = frm;

            gTextOut = "";
            gFormattingInfo.FormatText = true;
            gFormattingInfo.LeftMargin = false;
            gFormattingInfo.CollapseY = false;
            gFormattingInfo.MinXSpaceFac = 1.6f;
            gFormattingInfo.MinYSpaceFac = 1.5f;

            if (LoadResults(chars))
            {
                // Left and right margins in bitmap pixels, converted to twips below; top and
                // bottom margins are zero.
                float leftMargin = 75.0f;
                float rightMargin = 75.0f;

                FontRTF = new System.Drawing.Font(FontNameRTF, FontSizeRTF);

                // The size is passed doubled here, as it is to FontSize below.
                RTF.RTFBuilder objRTF = new RTF.RTFBuilder(FontNameRTF, FontSizeRTF * 2, "fnil");

                // Build the Text

                gTextOut = FormatResults(frm, (int)Bmp.VerticalResolution, AvgLineHeight);

                // Build the RTF

                objRTF.PaperSize(pixelconverter.ToTwips(Bmp.Width), pixelconverter.ToTwips(Bmp.Height));
                objRTF.PageMargins(pixelconverter.ToTwips((int)leftMargin), pixelconverter.ToTwips((int)rightMargin), 0, 0);
                objRTF.Font(FontRTF.Name, "fnil");
                objRTF.FontSize(FontRTF.Size * 2);

                // The laid-out plain text, with CRLF breaks, becomes the RTF body; FontRTF is
                // disposed once its name and size have been copied.
                objRTF.Append(gTextOut);

                gTextOut = objRTF.ToString();
                FontRTF.Dispose();

            }
            return gTextOut;
        }


        /// <summary>
        /// Parses chars into gResults. The first CR-separated record is the item count, which sizes
        /// the array; each later record holds the character followed by left, top, right and bottom
        /// coordinates, split by TOK_CHARPARAM. Returns false only for an empty string, leaving
        /// NumItems at -1 so FormatResults returns early.
        /// </summary>
        public bool LoadResults(string chars)
        {
            bool retval = false;

            string[] arybuf;

            int i;
            i = 0;
            gResults.Hdr.NumItems = -1;

            if (chars != "")
            {
                arybuf = chars.Split(CHAR_CR);

                foreach (string buf in arybuf)
                {
                    if (gResults.Hdr.NumItems == -1)
                    {
                        // The count only sizes the array; it must be at least the number of
                        // non-empty records that follow, or writing to Item overruns it.
                        gResults.Hdr.NumItems = System.Convert.ToInt32(buf);
                        gResults.Item = new TOCRRESULTSITEM[gResults.Hdr.NumItems];
                    }
                    else
                    {
                        string[] lines = buf.Split(TOK_CHARPARAM);

                        // Records whose character field is empty are skipped and not counted.
                        if (lines[0] != "")
                        {
                            gResults.Item[i].OCRCha = (short)lines[0][0];
                            // Coordinates arrive 1-based and inclusive: XPos is left-1 and XDim is
                            // right-XPos, i.e. right-left+1. Example: left 10, right 14 gives XPos
                            // 9 and XDim 5.
                            gResults.Item[i].XPos = (short)(System.Convert.ToInt32(lines[1]) - 1);
                            gResults.Item[i].YPos = (short)(System.Convert.ToInt32(lines[2]) - 1);
                            gResults.Item[i].XDim = (short)(System.Convert.ToInt32(lines[3]) - gResults.Item[i].XPos);
                            gResults.Item[i].YDim = (short)(System.Convert.ToInt32(lines[4]) - gResults.Item[i].YPos);
                            i++;
                        }
                    }
                }

                // NumItems becomes the number of records actually stored, which may be below the
                // header count.
                gResults.Hdr.NumItems = i;

                retval = true;

            }

            return retval;

        }


        /// <summary>
        /// Builds the output text from gResults. Characters split into words at spaces and
        /// TOK_CHARLINE; each word's box is taken in image pixels and its text measured in screen
        /// pixels with the form's font, and the averaged ratios turn image gaps into runs of spaces
        /// and CRLFs. Returns null when there are no items.
        /// </summary>
        public string FormatResults(Form frm, int XPelsPerInch, int AvgLineHeight)
        {
            char character;

            byte CurChar = 0;

            int i, wordIndex, LineNo, wordCount;
            SIZE size;
            size = new SIZE();

            int blank_idx = 0, AvgWordHeightMin;

            float AvgWordWidth = 0.0f;
            float AvgWordHeight = 0.0f;
            int NumWordsWidth = 0;
            int NumWordsHeight = 0;
            int minWidth;

            int x0, d, d1, BlankLineThreshPix, xCur;
            float fX, fY, fLineYDev, IndentSpace;

            string outLine;

            int prevCharPos;
            Boolean isNewPara;

            WORDINFO[] Words;
            ABCFLOAT[] abcf;

            int badChars = 0;
            int totalChars = 0;
            float badCharsPercent;

            Boolean retOcrResultsOk;
            IntPtr hdc;
            IntPtr hold;
            Graphics gfx = null;

            // Pool measured by GetTextExtentExPointA to find how many spaces fit in a pixel gap,
            // so at most 1000 spaces go into one gap.
            string sSpaces = new string(' ', 1000);

            // Converts to pixels per metre: 300 dpi gives 300/2.54*100, truncated to 11811. Both
            // header resolution fields receive this per-metre value.
            int XPelsPerMeter = (int)((float)(XPelsPerInch / 2.54) * 100.0f);

            gResults.Hdr.YPixelsPerInch = XPelsPerMeter;
            gResults.Hdr.XPixelsPerInch = XPelsPerMeter;

            string sRet = null;


            // Nothing loaded: return before any GDI object is created, so no cleanup is needed.
            if (gResults.Hdr.NumItems <= 0)
            {
                return sRet;
            }

            character = CHAR_SPACE;
            gfx = frm.CreateGraphics();
            gfx.PageUnit = GraphicsUnit.Pixel;

            hdc = gfx.GetHdc();
            // ToHfont creates a new GDI font; the previously selected object is kept in hold and
            // swapped back at the end so the created font can be deleted.
            hold = SelectObject(hdc, frm.Font.ToHfont());

            retOcrResultsOk = false;

            if (gFormattingInfo.FormatText)
            {
                // Make temporary Word/Line/Paragraph objects
                int numWords = 500;
                // Words grows in steps of 500 and is trimmed to wordCount once collection ends.
                Words = new WORDINFO[numWords];

                minWidth = gMAXLONG;

                wordIndex = 0;
                LineNo = 0;
                Words[wordIndex].Text = "";

                // Collect words
                for (i = 0; i < gResults.Hdr.NumItems; i++)
                {
                    character = (char)gResults.Item[i].OCRCha;
                    // Repeated separators never create empty words; a line token also advances
                    // LineNo, so line numbers can skip lines that hold no words.
                    if ((character == TOK_CHARLINE) | (character == CHAR_SPACE)) // Word terminator
                    {
                        if (character == TOK_CHARLINE) // end of line
                        {
                            LineNo = LineNo + 1;
                        }
                        if (Words[wordIndex].Text != "")
                        {
                            // End of word
                            wordIndex = wordIndex + 1;
                            Words[wordIndex].Text = "";
                            if (wordIndex >= Words.Length - 1)
                            {
                                Array.Resize(ref Words, wordIndex + numWords);
                            }
                        }
                    }
                    else
                    {
                        // The word's items are the contiguous range from ResultsInd to
                        // ResultsInd+Text.Length-1, which the measuring loop relies on.
                        if (Words[wordIndex].Text == "")
                        {
                            Words[wordIndex].ResultsInd = i;
                        }
                        Words[wordIndex].Text = Words[wordIndex].Text + character;
                        Words[wordIndex].LineNo = LineNo;
                        // minWidth ends as the smallest left edge of any non-separator character,
                        // used to shift the text to column zero.
                        if (gResults.Item[i].XPos < minWidth)
                        {
                            minWidth = gResults.Item[i].XPos;
                        }
                    }
                }

                // Finish last word
                if (Words[wordIndex].Text != "")
                {
                    wordIndex = wordIndex + 1;
                    LineNo = LineNo + 1;
                }
                wordCount = wordIndex;

                if (Words.Length > wordCount - 1)
                {
                    Array.Resize(ref Words, wordCount);
                }

                // ABC widths cached by character byte; an entry counts as unset while its B width
                // is 0.
                abcf = new ABCFLOAT[256];

                // Now find typical character width/height per line
                // Save the widths for each string in Words to TWordInfo

                AvgWordHeightMin = (int)(((XPelsPerMeter * 6.0 / 11811.0) + 0.9999)); // make sure that not line or / or have influence on averages
                // Both averages are sums of per-word ratios until divided below.
                AvgWordWidth = 0.0f;
                AvgWordHeight = 0.0f;

                for (wordIndex = 0; wordIndex <= wordCount - 1; wordIndex++)
                {
                    retOcrResultsOk = false;
                    badChars = 0;
                    totalChars = 0;
                    Words[wordIndex].MinX = gMAXLONG;
                    Words[wordIndex].MaxX = gMINLONG;
                    Words[wordIndex].MinY = gMAXLONG;
                    Words[wordIndex].MaxY = gMINLONG;
                    // Inclusive box of the word in image pixels, hence the -1 on XPos+XDim and
                    // YPos+YDim.
                    for (i = Words[wordIndex].ResultsInd; i <= Words[wordIndex].ResultsInd + Words[wordIndex].Text.Length - 1; i++)
                    {
                        if (gResults.Item[i].XPos < Words[wordIndex].MinX)
                        {
                            Words[wordIndex].MinX = gResults.Item[i].XPos;
                        }
                        if (gResults.Item[i].XPos + gResults.Item[i].XDim - 1 > Words[wordIndex].MaxX)
                        {
                            Words[wordIndex].MaxX = gResults.Item[i].XPos + gResults.Item[i].XDim - 1;
                        }
                        if (gResults.Item[i].YPos < Words[wordIndex].MinY)
                        {
                            Words[wordIndex].MinY = gResults.Item[i].YPos;
                        }
                        if (gResults.Item[i].YPos + gResults.Item[i].YDim - 1 > Words[wordIndex].MaxY)
                        {
                            Words[wordIndex].MaxY = gResults.Item[i].YPos + gResults.Item[i].YDim - 1;
                        }

                        totalChars += 1;
                        badChars += isBadChar(AvgLineHeight, i);
                    }

                    // A word with more than 20% bad characters by isBadChar is still output but
                    // left out of the averages; totalChars is at least 1 because only non-empty
                    // words exist.
                    float badCharsRatio = (float)badChars / totalChars;
                    badCharsPercent = badCharsRatio * 100.0f;
                    if (badCharsPercent > 20.0f) 
                    {
                        retOcrResultsOk = false;
                    } else
                    {
                        retOcrResultsOk = true;
                    }


                    // Only X is shifted; MinY keeps the page's top offset, which the leading
                    // blank-line code below relies on.
                    if (!gFormattingInfo.LeftMargin)
                    {
                        //Translate to before Margin
                        Words[wordIndex].MinX = Words[wordIndex].MinX - minWidth;
                        Words[wordIndex].MaxX = Words[wordIndex].MaxX - minWidth;
                    }

                    size.cx = 0;
                    // Single-character word: its width is the glyph's B width from the cache or
                    // from GetCharABCWidthsFloatA; cy stays 0, so such words never feed the height
                    // average.
                    if (Words[wordIndex].Text.Length == 1)
                    {
                        CurChar = (byte)Words[wordIndex].Text[0];
                        if (abcf[CurChar].abcfB != 0.0f)
                        {
                            Words[wordIndex].abc = abcf[CurChar];
                            size.cx = (int)abcf[CurChar].abcfB;
                        }
                        else if (GetCharABCWidthsFloatA(hdc, CurChar, CurChar, ref abcf[CurChar]) != 0)
                        {
                            Words[wordIndex].abc = abcf[CurChar];
                            size.cx = (int)abcf[CurChar].abcfB;
                        }
                        size.cy = 0;
                    }
                    else
                    {
                        // Longer word: the full extent, less the first character's A spacing and
                        // the last character's C spacing, gives a width comparable to the inked
                        // image box. Example: extent 40, A 1 and C 2 give B 37.
                        if (GetTextExtentPoint32A(hdc, Words[wordIndex].Text, Words[wordIndex].Text.Length, ref size) != 0)
                        {
                            Words[wordIndex].abc.abcfA = 0;
                            Words[wordIndex].abc.abcfB = size.cx;
                            Words[wordIndex].abc.abcfC = 0;

                            CurChar = (byte)Words[wordIndex].Text[0];
                            if (abcf[CurChar].abcfB != 0.0f)
                            {
                                Words[wordIndex].abc.abcfA = abcf[CurChar].abcfA;
                                Words[wordIndex].abc.abcfB = Words[wordIndex].abc.abcfB - abcf[CurChar].abcfA;
                            }
                            else if (GetCharABCWidthsFloatA(hdc, CurChar, CurChar, ref abcf[CurChar]) != 0)
                            {
                                Words[wordIndex].abc.abcfA = abcf[CurChar].abcfA;
                                Words[wordIndex].abc.abcfB = Words[wordIndex].abc.abcfB - abcf[CurChar].abcfA;
                            }
                            CurChar = (byte)Words[wordIndex].Text[Words[wordIndex].Text.Length - 1];
                            if (abcf[CurChar].abcfB != 0.0f)
                            {
                                Words[wordIndex].abc.abcfC = abcf[CurChar].abcfC;
                                Words[wordIndex].abc.abcfB = Words[wordIndex].abc.abcfB - abcf[CurChar].abcfC;
                            }
                            else if (GetCharABCWidthsFloatA(hdc, CurChar, CurChar, ref abcf[CurChar]) != 0)
                            {
                                Words[wordIndex].abc.abcfC = abcf[CurChar].abcfC;
                                Words[wordIndex].abc.abcfB = Words[wordIndex].abc.abcfB - abcf[CurChar].abcfC;
                            }
                            size.cx = (int)Words[wordIndex].abc.abcfB;
                        }
                    }

                    // Each sample is screen pixels per image pixel. Example: 40 screen pixels over
                    // an 80-pixel-wide box adds 0.5; heights count only for boxes at least
                    // AvgWordHeightMin tall.
                    if (retOcrResultsOk && size.cx > 0)
                    {
                        NumWordsWidth = NumWordsWidth + 1;
                        AvgWordWidth = AvgWordWidth + size.cx / ((float)Words[wordIndex].MaxX - (float)Words[wordIndex].MinX + 1);

                        if (size.cy > 0 & Words[wordIndex].MaxY - Words[wordIndex].MinY + 1 >= AvgWordHeightMin)
                        {
                            NumWordsHeight = NumWordsHeight + 1;
                            AvgWordHeight = AvgWordHeight + size.cy / ((float)Words[wordIndex].MaxY - (float)Words[wordIndex].MinY + 1);
                        }
                    }

                }

                abcf = null;
                // Without any width sample there is no scale, so formatting fails and the plain
                // fallback runs; missing height samples default to twice the width ratio.
                if (NumWordsWidth != 0 && AvgWordWidth > 0.0f)
                {
                    AvgWordWidth = AvgWordWidth / NumWordsWidth;
                    if (NumWordsHeight != 0 && AvgWordHeight > 0.0f)
                    {
                        AvgWordHeight = AvgWordHeight / NumWordsHeight;
                    }
                    else
                    {
                        AvgWordHeight = 2.0f * AvgWordWidth;
                    }

                    // Now construct Text string with spaces etc
                    IndentSpace = TextWidth("H H") - TextWidth("HH");
                    fLineYDev = TextHeight(" ");
                    BlankLineThreshPix = (int)(fLineYDev / AvgWordHeight * LINE_ADJUST);
                    // fX is the space width in image pixels times MinXSpaceFac, divided by the
                    // line height, so a horizontal gap counts as wide when it exceeds fX times the
                    // word's own height.
                    fX = (IndentSpace * gFormattingInfo.MinXSpaceFac) / AvgWordWidth / fLineYDev;
                    fY = gFormattingInfo.MinYSpaceFac / AvgWordHeight * fLineYDev;

                    gTextOut = "";

                    // Write line/para spaces

                    wordIndex = 0;
                    LineNo = Words[wordIndex].LineNo;
                    // xCur holds the bottom of the first word of the current line; vertical gaps
                    // are measured from it to the next line's top.
                    xCur = Words[0].MaxY;
                    if (!gFormattingInfo.CollapseY)
                    {
                        // If the first word starts lower than fY, one CRLF is added per step while
                        // d stays positive. Example: MinY 100 and step 46 go 100, 54, 8, giving
                        // three CRLFs.
                        d = Words[0].MinY;
                        if (d > fY)
                        {
                            while (d > 0)
                            {
                                gTextOut = gTextOut + CHAR_CRLF;
                                d = d - BlankLineThreshPix;
                            }
                        }
                    }

                    while (wordIndex < wordCount)
                    {
                        if (wordIndex > 0)
                        {
                            // On a new line, the gap from xCur to this word's top decides CRLFs
                            // beyond the one ending the previous line: CollapseY adds one,
                            // otherwise one per step while d exceeds the step. Example: d 100,
                            // step 46 adds two.
                            if (Words[wordIndex - 1].LineNo != Words[wordIndex].LineNo)
                            {
                                d = Words[wordIndex].MinY - xCur;
                                if (d > fY)
                                {
                                    if (gFormattingInfo.CollapseY)
                                    {
                                        gTextOut = gTextOut + CHAR_CRLF;
                                    }
                                    else
                                    {
                                        while (d > BlankLineThreshPix)
                                        {
                                            gTextOut = gTextOut + CHAR_CRLF;
                                            d = d - BlankLineThreshPix;
                                        }
                                    }
                                }
                                LineNo = Words[wordIndex].LineNo;
                                xCur = Words[wordIndex].MaxY;
                            }
                        }


                        outLine = "";
                        prevCharPos = 0;
                        // Gathers every word of LineNo into outLine and breaks at the first word
                        // of another line; the first pass always takes a word, since LineNo was
                        // just set from it.
                        do
                        {
                            if (Words[wordIndex].LineNo != LineNo)
                            {
                                break;
                            }
                            if (wordIndex > 0)
                            {
                                // When the previous word is on this same line, the gap is measured
                                // from its right edge with one space by default; otherwise it is
                                // measured from the left margin with no default space.
                                isNewPara = Words[wordIndex - 1].LineNo == LineNo;
                            }
                            else
                            {
                                isNewPara = false;
                            }
                            if (isNewPara)
                            {
                                // w on line
                                d = Words[wordIndex].MinX - Words[wordIndex - 1].MaxX;
                                d1 = 1;
                            }
                            else
                            {
                                d = Words[wordIndex].MinX;
                                d1 = 0;
                            }
                            // A gap wider than fX times the word height is placed absolutely: x0
                            // is the word's left edge in screen pixels less its A spacing, and d1
                            // becomes the count of spaces that fit between prevCharPos and x0. If
                            // x0 is not past prevCharPos, the default d1 stays.
                            if (d > fX * (Words[wordIndex].MaxY - Words[wordIndex].MinY + 1))
                            {
                                x0 = (int)(Words[wordIndex].MinX * AvgWordWidth - Words[wordIndex].abc.abcfA);
                                if (x0 > prevCharPos)
                                {
                                    if (GetTextExtentExPointA(hdc, sSpaces, sSpaces.Length, x0 - prevCharPos, ref blank_idx, IntPtr.Zero, ref size) != 0 && blank_idx > 0)
                                    {
                                        d1 = blank_idx;
                                    }
                                }
                            }

                            string sToAdd = new string(' ', d1);
                            outLine = outLine + sToAdd + Words[wordIndex].Text;
                            // prevCharPos tracks the measured screen width of the line so far, for
                            // the next word's space count.
                            if (GetTextExtentPoint32A(hdc, outLine, outLine.Length, ref size) != 0)
                            {
                                prevCharPos = size.cx;
                            }

                            wordIndex = wordIndex + 1;
                        } while (wordIndex < wordCount);

                        gTextOut = gTextOut + outLine + CHAR_CRLF;

                        // The top of the next pass reassigns LineNo from the next word, so this
                        // increment does not decide which line is gathered next.
                        LineNo = LineNo + 1;
                    }

                    // Drops the final CRLF; at least one line was written here, so gTextOut has at
                    // least two characters.
                    if (gTextOut.Substring(gTextOut.Length - 2, 2) == CHAR_CRLF)
                    {
                        gTextOut = gTextOut.Substring(0, gTextOut.Length - 2);
                    }
                    retOcrResultsOk = true;
                }
                else
                {
                    retOcrResultsOk = false;
                }

            }

            // Layout off or failed: items are copied in order, spaces kept and TOK_CHARLINE turned
            // into CRLF.
            if (!retOcrResultsOk)
            {
                gTextOut = "";
                for (i = 0; i <= gResults.Hdr.NumItems - 1; i++)
                {
                    character = (char)gResults.Item[i].OCRCha;
                    if (character == TOK_CHARLINE) // end of line
                    {
                        gTextOut = gTextOut + CHAR_CRLF;
                    }
                    else
                    {
                        gTextOut = gTextOut + character;
                    }
                }
            }

            // Restores the original object and deletes the font made by ToHfont, before the DC is
            // released and the Graphics disposed.
            DeleteObject(SelectObject(hdc, hold));
            gfx.ReleaseHdc(hdc);
            gfx.Dispose();

            return gTextOut;
        }

        /// <summary>
        /// Returns 1 if item ItemNo is unreliable for measuring, else 0. An item is good only when
        /// its height lies within half of AvgLineHeight either way and its code is from 48 to 122
        /// and not in the listed set. Example: AvgLineHeight 20 gives tolerance 10, so heights 10
        /// to 30 pass.
        /// </summary>
        public int isBadChar(int AvgLineHeight, int ItemNo)
        {
            int badChar = 1;

            int tolerance = (int)(AvgLineHeight * 0.5);

            if (
                gResults.Item[ItemNo].YDim >= AvgLineHeight - tolerance &&
                gResults.Item[ItemNo].YDim <= AvgLineHeight + tolerance &&
                gResults.Item[ItemNo].OCRCha > 47 && gResults.Item[ItemNo].OCRCha < 123
                )
            {
                // Listed codes count as bad even at a fitting height.
                switch (gResults.Item[ItemNo].OCRCha)
                {
                    case 49:
                    case 58:
                    case 59:
                    case 60:
                    case 61:
                    case 62:
                    case 63:
                    case 64:
                    case 73:
                    case 74:
                    case 75:
                    case 91:
                    case 92:
                    case 93:
                    case 94:
                    case 95:
                    case 96:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 116:
                        break;
                    default:
                        badChar = 0;
                        break;
                }
            }

            return badChar;
        }

        /// <summary>
        /// In this class only NumItems and the two resolution fields are set; NumItems is -1 while
        /// LoadResults waits for the count record.
        /// </summary>
        public struct TOCRRESULTSHEADER
        {
            public int StructId;
            public int XPixelsPerInch;
            public int YPixelsPerInch;
            public int NumItems;
            public float MeanConfidence;
        }

        /// <summary>
        /// One recognised character: OCRCha is its code, XPos and YPos its 0-based top-left and
        /// XDim and YDim its size in image pixels, as set by LoadResults.
        /// </summary>
        public struct TOCRRESULTSITEM
        {
            public short StructId;
            public short OCRCha;
            public float Confidence;
            public short XPos;
            public short YPos;
            public short XDim;
            public short YDim;
        }

        public struct TOCRRESULTS
        {
            public TOCRRESULTSHEADER Hdr;
            public TOCRRESULTSITEM[] Item;
        }

        /// <summary>
        /// GDI A, B and C widths: space before the glyph, the glyph's width, and space after it.
        /// </summary>
        public struct ABCFLOAT
        {
            public float abcfA;
            public float abcfB;
            public float abcfC;
        }

        public struct SIZE
        {
            public int cx;
            public int cy;
        }

        /// <summary>
        /// ResultsInd is the word's first item, MinX to MaxY its inclusive box in image pixels (X
        /// shifted by minWidth unless LeftMargin), and abc its A, inked B and C widths in screen
        /// pixels.
        /// </summary>
        public struct WORDINFO
        {
            public string Text;
            public int LineNo;
            public int ResultsInd;
            public int MinX;
            public int MaxX;
            public int MinY;
            public int MaxY;
            public ABCFLOAT abc;
        }

        /// <summary>
        /// Width of txt in pixels in the form's font; GenericTypographic leaves out the default
        /// padding, so the width of "H H" minus "HH" is one space. Needs gFrmReference set first.
        /// </summary>
        public float TextWidth(string txt)
        {
            using (var g = gFrmReference.CreateGraphics())
            {
                g.PageUnit = GraphicsUnit.Pixel;
                return g.MeasureString(
                    txt, gFrmReference.Font, -1, StringFormat.GenericTypographic).Width;
            }
        }

        /// <summary>
        /// Height of txt in the form's font, used by FormatResults as the line height.
        /// </summary>
        public float TextHeight(string txt)
        {
            using (var g = gFrmReference.CreateGraphics())
            {
                g.PageUnit = GraphicsUnit.Pixel;
                return g.MeasureString(txt, gFrmReference.Font, -1, StringFormat.GenericTypographic).Height;
            }
        }

    }
}
