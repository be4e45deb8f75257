/*
 * Lays out OCR character results as monospaced text that mimics the scanned page, then wraps it in
 * RTF sized to the image. FormatText sets the format options, LoadResults parses the delimited
 * character stream into Results, and FormatResults groups characters into words and lines,
 * measures them through GDI with a font selected into a form's device context, and pads gaps with
 * spaces and blank lines. When the widest line overflows the page, the whole layout is repeated
 * with a smaller ScaleX and later a smaller font. InitFont must run before any measuring and
 * CloseFont after it.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using RTF;
using SolvoZa;


namespace TalraBex
{
    class clsTextFormatRtf
    {
        // Windows Structs
        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public int cx;
            public int cy;
        }

        /// <summary>
        /// Hdr.NumItems is the number of filled entries in Item, which can be fewer than the array
        /// length.
        /// </summary>
        public struct TOCRRESULTS
        {
            public TOCRRESULTSHEADER Hdr;
            public TOCRRESULTSITEM[] Item;
        }

        public struct TOCRRESULTSHEADER
        {   //  version of the header
            public int StructId;
            public int XPixelsPerInch;
            public int YPixelsPerInch;
            public int NumItems;
            public float MeanConfidence;
        }

        /// <summary>
        /// One recognised character or line marker with its box in scan pixels; XDim and YDim count
        /// both edges of the box.
        /// </summary>
        public struct TOCRRESULTSITEM
        {   // start of each result struct
            public short StructId;
            public short OCRCha;
            public float Confidence;
            // bounding box - top left corner
            public short XPos;
            public short YPos;
            // bounding box - width and height
            public short XDim;
            public short YDim;
        }

        // ABCFloat Class members
        [StructLayout(LayoutKind.Sequential)]
        public struct ABCFLOAT
        {
            public float abcfA;	// The A spacing of the character.
            public float abcfB;	// The B spacing of the character.
            public float abcfC;	// The C spacing of the character.
        }

        
        /// <summary>
        /// gMINLONG is int.MinValue + 1; with gMAXLONG it seeds the min and max searches so the
        /// first real coordinate replaces it.
        /// </summary>
        public const int gMAXSHORT = 0x7FFF;
        public const int gMAXLONG = 0x7FFFFFFF;
        public const int gMINLONG = unchecked((int)0x80000001);

        /// <summary>
        /// In the input stream TOK_CHARPARAM separates the fields of one record, and an item whose
        /// character is TOK_CHARLINE marks the end of a text line.
        /// </summary>
        public const char TOK_CHARPARAM = '\x01';
        public const char TOK_CHARLINE = '\x02';
        public const char CHAR_CR = '\r';
        public const char CHAR_SPACE = ' ';
        public const string CHAR_CRLF = "\r\n";

        [DllImport("gdi32.dll")]
        static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll")]
        static extern int DeleteObject(IntPtr hObject);

        /// <summary>
        /// ANSI GDI calls that measure with whatever font is selected into charhdc, so they only
        /// give results between InitFont and CloseFont.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern int GetCharABCWidthsFloatA(IntPtr hdc, int iFirstChar, int iLastChar, ref ABCFLOAT lpABCF);

        [DllImport("gdi32.dll")]
        static extern int GetTextExtentExPointA(IntPtr hdc, string lpszStr, int cchString, int nMaxExtent, ref int lpnFit, ref int alpDx, ref SIZE lpSize);

        /// <summary>
        /// This overload passes IntPtr.Zero for the per-character extents when only the fit count
        /// is wanted.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern int GetTextExtentExPointA(IntPtr hdc, string lpszStr, int cchString, int nMaxExtent, ref int lpnFit, IntPtr alpDx, ref SIZE lpSize);
        
        [DllImport("gdi32.dll")]
        static extern int GetTextExtentPoint32A(IntPtr hdc, string lpsz, int cbString, ref SIZE lpSize);

        /// <summary>
        /// Results is filled by LoadResults and read by FormatResults; gTextOut carries the
        /// laid-out text into the RTF wrapper.
        /// </summary>
        TOCRRESULTS Results;
        string gTextOut;
        FORMATINFO FI;
        Form Frm = null;
        /// <summary>
        /// LI is sized n + 1 and written from index 1, because countLI is incremented before each
        /// write.
        /// </summary>
        LINEINFO[] LI = null;
        WORDINFO[] WI = null;
        ABCFLOAT[] abc = null;
        int countLI;

        /// <summary>
        /// MinLineHt is the smallest word height, in scan pixels, that counts toward the height
        /// statistics; the page extents are the box of all non-space character corners.
        /// </summary>
        int MinLineHt;
        int MinPageX;
        int MinPageY;
        int MaxPageX;
        int MaxPageY;
        int PageWidthTwips;

        public struct FORMATINFO
        {   // formatting information
            public string FontName;
            public float FontSize;
            public bool FontBold;
            public bool FontItalic;
            public bool FormatText;
            /// <summary>
            /// CollapseY turns every large vertical gap into a single blank line and skips the
            /// leading blank lines; LeftMargin false shifts all X positions so the leftmost
            /// character starts at zero.
            /// </summary>
            public bool CollapseY;
            public bool LeftMargin;
            /// <summary>
            /// Multipliers for the horizontal and vertical gap thresholds derived in FormatResults.
            /// </summary>
            public float MinXSpaceFac;
            public float MinYSpaceFac;
        }
        //
        public struct LINEINFO
        {	// formatting information
            public string Text;
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            /// <summary>
            /// width holds the rightmost word edge of the line and height the spread of its word
            /// boxes, in scan pixels; nwidth and nheight come from the most recent GDI size
            /// measurement, in screen pixels.
            /// </summary>
            public int width;
            public int height;
            public int nwidth;
            public int nheight;

            /// <summary>
            /// The scan-pixel sizes are converted at the bitmap's DPI and the measured sizes at the
            /// screen DPI.
            /// </summary>
            public int widthTwips;
            public int heightTwips;
            public int nwidthTwips;
            public int nheightTwips;
            public bool excludeLine;
        }

        public struct WORDINFO
        {	// formatting information
            public string Text;
            public int LineNo;
            /// <summary>
            /// ResultsInd is the index in Results.Item of the word's first character; its
            /// characters follow contiguously, one per letter of Text.
            /// </summary>
            public int ResultsInd;
            public int MinX;
            public int MaxX;
            public int MinY;
            public int MaxY;

            public ABCFLOAT abc;
            public bool excludeWord;
        }

        // Font variables 
        string FontName;  
        /// <summary>
        /// FontSize is the starting point size; charfontSize tracks the size currently selected
        /// into charhdc.
        /// </summary>
        int FontSize;
        float AvgFont;
        /// <summary>
        /// AvgFont ends up as the mean of the confidence field over the loaded characters, with
        /// AvgFontCount as the divisor.
        /// </summary>
        float AvgFontCount;
        // scale maps textOCR to textExact using the same font and font size.  Scale measures total width but does not account for minor variances between characters which is needed for 'spacing'
        float LineHeightScale;  // Line Height scale
        /// <summary>
        /// ScaleX is overwritten with the page-fit factor on each retry; ScaleY below 1 lowers the
        /// vertical pixel ratio, which raises LineHeightCalc and the blank-line threshold and so
        /// yields fewer blank lines.
        /// </summary>
        float ScaleX;           // Line Width scale
        float ScaleY;
        float PageWidthTwipsScale;

        int docDpiX;
        int docDpiY;

        int charfontSize;
        /// <summary>
        /// charhdc comes from charg and has a GDI copy of charFont selected; charoldfnt is the
        /// handle selected before, restored by CloseFont.
        /// </summary>
        Font charFont;
        IntPtr charoldfnt;
        IntPtr charhdc;
        Graphics charg;

        public clsTextFormatRtf()
        {
            FontName = "Courier New";
            FontSize = 10;
            AvgFont = 12.0f;
            LineHeightScale = 1.0f;
            ScaleX = 1.0f;
            ScaleY = 0.90f;
            PageWidthTwipsScale = 1.0f;
            charoldfnt = new IntPtr();
            charhdc = new IntPtr();
        }

        /// <summary>
        /// Returns an empty string when chars is empty, otherwise an RTF document; frm supplies the
        /// device context used for measuring, and AvgLineHeight is compared with character heights
        /// to flag unlikely words.
        /// </summary>
        public string FormatText(Form frm, string chars, Bitmap Bmp, int AvgLineHeight, bool collapseMargins = false)
        {
            int hres = (int)Bmp.HorizontalResolution;
            PixelConverter pcBmp = new PixelConverter(hres);
            PageWidthTwips = pcBmp.ToTwips(Bmp.Width);
            // PageWidthTwipsScale is 1 as constructed, so the limit equals the bitmap width
            // converted at its own DPI.
            PageWidthTwips = (int)(PageWidthTwips * PageWidthTwipsScale);
            
            Frm = frm;
            gTextOut = "";
            FI.FormatText = true;
            // Both branches leave LeftMargin false; only CollapseY depends on collapseMargins.
            if (collapseMargins)
            {
                FI.LeftMargin = false;
                FI.CollapseY = true;
            }
            else
            {   // leave at default
                FI.LeftMargin = false;
                FI.CollapseY = false;
            }
            FI.MinXSpaceFac = 1.6F;
            FI.MinYSpaceFac = 1.5F;
            
            if (LoadResults(chars))
            {
                RTFBuilder rtf = new RTFBuilder(FontName, FontSize * 2, "fnil");
                // FormatResults must run before the font calls below, because it creates charFont
                // and may shrink it while retrying.
                gTextOut = FormatResults(frm, Bmp, AvgLineHeight);

                // 75 is converted as a pixel count of the scan: at 300 DPI that is 75 * 4.8 = 360
                // twips for each of the two non-zero margins.
                int marginPixels = 75;
                rtf.PaperSize(pcBmp.ToTwips(Bmp.Width), pcBmp.ToTwips(Bmp.Height));
                rtf.PageMargins(pcBmp.ToTwips(marginPixels), pcBmp.ToTwips(marginPixels), 0, 0);
                rtf.Font(charFont.Name, "fnil");
                // Doubled because RTF counts font sizes in half-points.
                rtf.FontSize(charFont.Size * 2);

                rtf.Append(gTextOut);
                gTextOut = rtf.ToString();
            }
            return gTextOut;
        }

        /// <summary>
        /// The first CR-separated record gives the count that sizes Results.Item; each later record
        /// is split on TOK_CHARPARAM into character, left, top, right and bottom edges (1-based),
        /// and a confidence in field 6.
        /// </summary>
        public bool LoadResults(string chars)
        {
            bool result = false;
            int WIpos = 0;
            float confid = 0;

            // -1 marks that the count record has not been read yet; with empty input it stays -1
            // and false is returned.
            Results.Hdr.NumItems = -1;
            AvgFontCount = 0;
            if (chars != "")
            {
                string[] elmts = chars.Split(CHAR_CR);
                foreach (string elmt in elmts)
                {
                    if (Results.Hdr.NumItems == -1)
                    {
                        Results.Hdr.NumItems = Convert.ToInt32(elmt);
                        Results.Item = new TOCRRESULTSITEM[Results.Hdr.NumItems];
                    }
                    else
                    {
                        string[] words = elmt.Split(TOK_CHARPARAM);
                        // Records with an empty first field, such as the text after a trailing CR,
                        // are skipped and use no slot.
                        if (words[0] != "")
                        {
                            Results.Item[WIpos].OCRCha = (short)words[0][0];
                            // Edges become 0-based and the size spans both edges: left 10 and
                            // right 19 give XPos 9 and XDim 10.
                            Results.Item[WIpos].XPos = (short)(Convert.ToInt32(words[1]) - 1);
                            Results.Item[WIpos].YPos = (short)(Convert.ToInt32(words[2]) - 1);
                            Results.Item[WIpos].XDim = (short)(Convert.ToInt32(words[3]) - Results.Item[WIpos].XPos);
                            Results.Item[WIpos].YDim = (short)(Convert.ToInt32(words[4]) - Results.Item[WIpos].YPos);
                            confid = confid + Convert.ToInt32(words[6]);
                            AvgFontCount ++;
                            WIpos++;
                        }
                    }
                }
                // NumItems becomes the number of records actually stored, which can be below the
                // declared count.
                Results.Hdr.NumItems = WIpos;
                result = true;
            }
            // AvgFontCount is reset above, so the divisor counts only this call's characters.
            if (AvgFontCount > 0)
                AvgFont = confid / AvgFontCount;
            
            return result;
        }

        /// <summary>
        /// Returns the laid-out text without RTF, opening the GDI font with InitFont and closing it
        /// with CloseFont before returning; with no loaded items the outer loop never runs and null
        /// is returned.
        /// </summary>
        public string FormatResults(Form frm, Bitmap Bmp, int AvgLineHeight)
        {
            char ch ='\0';
            byte chind = 0;
            int i;
            int j = 0;
            int k = 0;
            int l = 0;
            int n = 0;
            int p = 0;
            SIZE size = new SIZE() ;
            int lineWordCount = 0;

            int gapX = 0;
            int lineExcludedCount = 0;
            string txt = null;
            int WIwrit = 0;
            int VPos = 0;
            int LPos = 0;
            bool CR_Prev = false;
            int MinX;
            int MinY;
            int MaxX;
            int MaxY;
            bool excludeWord = false;
            bool plainText = false;

            int spaceCount;
            int remCharsWidth;
            int remCharsHeight;
            string remText;
            int remLinePos;
            int remTxtLinePos;

            int hres = (int)Bmp.HorizontalResolution;
            int vres = (int)Bmp.VerticalResolution;
            float pxlHOrient = 0;
            int FontScale = 0;

            InitFont();

            // GetTextExtentExPointA fits a prefix of these 1000 spaces into a pixel width, so one
            // gap gets at most 1000 spaces.
            string SpaceS = new string(CHAR_SPACE, 1000);
            // At 300 DPI this is 11811, the value written into both header resolution fields.
            int XPelsPerMeter = (int)((float)(hres / 2.54) * 100);
            Results.Hdr.YPixelsPerInch = XPelsPerMeter;
            Results.Hdr.XPixelsPerInch = XPelsPerMeter;
            
            PixelConverter pcBmp = new PixelConverter(hres);
            PixelConverter pcDoc = new PixelConverter(docDpiX);
            
            // Each pass is a complete layout; the loop ends with break once the widest line fits,
            // or when nothing could be measured and plain text is used.
            while (Results.Hdr.NumItems > 0)
            {

                ch = CHAR_SPACE;
                
                if (FI.FormatText)
                {
                    int MaxWordNumber = 500;
                    // WI starts with 500 slots and grows by 500 whenever the write index reaches
                    // the last slot, so the next word always has room.
                    WI = new WORDINFO[MaxWordNumber];
                    MinPageX = gMAXLONG;
                    MinPageY = gMAXLONG;
                    MaxPageX = gMINLONG;
                    MaxPageY = gMINLONG;

                    WIwrit = 0;
                    LPos = 0;
                    WI[WIwrit].Text = "";
                    for (i = 0; i <= Results.Hdr.NumItems - 1; i++)
                    {
                        ch = (char)Results.Item[i].OCRCha;
                        // A space or a line marker closes the current word only if it has text, so
                        // runs of spaces never create empty words; a line marker also advances LPos.
                        if (ch == TOK_CHARLINE | ch == CHAR_SPACE)
                        {   // Character End / Line Break
                            if (ch == TOK_CHARLINE)
                                LPos++;                            
                            if (WI[WIwrit].Text != "")
                            {
                                WIwrit++;
                                WI[WIwrit].Text = "";
                                if (WIwrit >= WI.Length - 1)
                                {
                                    Array.Resize(ref WI, WIwrit + MaxWordNumber);
                                }
                            }
                        }
                        else
                        {   
                            if (WI[WIwrit].Text == "")
                                WI[WIwrit].ResultsInd = i;
                            WI[WIwrit].Text += ch;
                            WI[WIwrit].LineNo = LPos;

                            // Page extents use only the top-left corner of each character box.
                            if (Results.Item[i].XPos < MinPageX)
                                MinPageX = Results.Item[i].XPos;
                            if (Results.Item[i].YPos < MinPageY)
                                MinPageY = Results.Item[i].YPos;
                            if (Results.Item[i].XPos > MaxPageX)
                                MaxPageX = Results.Item[i].XPos;
                            if (Results.Item[i].YPos > MaxPageY)
                                MaxPageY = Results.Item[i].YPos;
                            
                        }
                    }
                    // Closes the last word when the input does not end with a space.
                    if (WI[WIwrit].Text != "")
                    {
                        WIwrit++;
                        LPos++;
                    }
                    
                    //  Set Text for width calculations and determine spacing and line heights
                    n = WIwrit;

                    // The array always has more than n - 1 slots, so it is always trimmed to
                    // exactly n words.
                    if (WI.Length > n - 1)
                    {
                        Array.Resize(ref WI, n);
                    }

                    // The width cache is rebuilt each pass because the font may have shrunk since
                    // the previous one; an entry whose B width is 0 counts as not yet fetched.
                    abc = new ABCFLOAT[256];

                    // The integer division happens before 0.9999 is added, so the cast keeps the
                    // quotient: 11811 * 6 / 11811 gives 6 pixels at 300 DPI, and 150 DPI gives 2.
                    MinLineHt = (int)((XPelsPerMeter * 6 / 11811) + 0.9999);
                    float Char_WidthPxl = 0;
                    float Char_HeightPxl = 0;
                    for (WIwrit = 0; WIwrit <= n-1; WIwrit++)
                    {
                        excludeWord = false;
                        int itmbadCnt = 0;
                        int itmCnt= 0;

                        WI[WIwrit].MinX = gMAXLONG;
                        WI[WIwrit].MaxX = gMINLONG;
                        WI[WIwrit].MinY = gMAXLONG;
                        WI[WIwrit].MaxY = gMINLONG;

                        // Collects the word's box from its characters; the Max edges use XPos +
                        // XDim - 1, so they are inclusive.
                        for (j = WI[WIwrit].ResultsInd; j <= WI[WIwrit].ResultsInd + WI[WIwrit].Text.Length - 1; j++)
                        {
                            if (Results.Item[j].XPos < WI[WIwrit].MinX)
                                WI[WIwrit].MinX = Results.Item[j].XPos;
                            if ((Results.Item[j].XPos + Results.Item[j].XDim) - 1 > WI[WIwrit].MaxX)
                                WI[WIwrit].MaxX = (Results.Item[j].XPos + Results.Item[j].XDim) - 1;
                            if (Results.Item[j].YPos < WI[WIwrit].MinY)
                                WI[WIwrit].MinY = Results.Item[j].YPos;
                            if ((Results.Item[j].YPos + Results.Item[j].YDim) - 1 > WI[WIwrit].MaxY)
                                WI[WIwrit].MaxY = (Results.Item[j].YPos + Results.Item[j].YDim) - 1;

                            itmCnt ++;
                            itmbadCnt = itmbadCnt + isBadChar(AvgLineHeight, j);
                        }
                        // Every word has at least one character, so itmCnt is never zero; a
                        // five-letter word with two flagged characters gives 40% and is marked
                        // excluded.
                        float badPercent = (float)itmbadCnt / itmCnt * 100;
                        if (badPercent > 20) excludeWord = true;
                        
                        // Shifting by MinPageX makes the leftmost character on the page start at
                        // column zero.
                        if (FI.LeftMargin == false)
                        {
                            WI[WIwrit].MinX = WI[WIwrit].MinX - MinPageX;
                            WI[WIwrit].MaxX = WI[WIwrit].MaxX - MinPageX;
                        }

                        size.cx = 0;
                        if (WI[WIwrit].Text.Length == 1)
                        {
                            // Casting to byte keeps the index inside the 256-entry cache;
                            // character codes above 255 wrap.
                            chind = (byte)WI[WIwrit].Text[0];
                            // A single-character word is sized by its B, the black-box width.
                            if (abc[chind].abcfB != 0)
                            {
                                WI[WIwrit].abc = abc[chind];

                                size.cx = (int)abc[chind].abcfB;
                            }
                            else if (GetCharABCWidthsFloatA(charhdc, chind, chind, ref abc[chind]) != 0)
                            {
                                WI[WIwrit].abc = abc[chind];
                                size.cx = (int)abc[chind].abcfB;
                            }
                            size.cy = 0;

                        }
                        else if (GetTextExtentPoint32A(charhdc, WI[WIwrit].Text, WI[WIwrit].Text.Length, ref size) != 0)
                        {
                            // For longer words the full extent becomes B, then the first
                            // character's A and the last character's C spacing are stored and
                            // subtracted from it.
                            WI[WIwrit].abc.abcfA = 0;
                            WI[WIwrit].abc.abcfB = size.cx;
                            WI[WIwrit].abc.abcfC = 0;
                            chind = (byte)WI[WIwrit].Text[0];
                            if (abc[chind].abcfB != 0)
                            {
                                WI[WIwrit].abc.abcfA = abc[chind].abcfA;
                                WI[WIwrit].abc.abcfB = WI[WIwrit].abc.abcfB - abc[chind].abcfA;

                            }
                            else if (GetCharABCWidthsFloatA(charhdc, chind, chind, ref abc[chind]) != 0)
                            {
                                WI[WIwrit].abc.abcfA = abc[chind].abcfA;
                                WI[WIwrit].abc.abcfB = WI[WIwrit].abc.abcfB - abc[chind].abcfA;
                            }
                            chind = (byte)WI[WIwrit].Text[WI[WIwrit].Text.Length - 1];
                            if (abc[chind].abcfB != 0)
                            {
                                WI[WIwrit].abc.abcfC = abc[chind].abcfC;
                                WI[WIwrit].abc.abcfB = WI[WIwrit].abc.abcfB - abc[chind].abcfC;
                            }
                            else if (GetCharABCWidthsFloatA(charhdc, chind, chind, ref abc[chind]) != 0)
                            {
                                WI[WIwrit].abc.abcfC = abc[chind].abcfC;
                                WI[WIwrit].abc.abcfB = WI[WIwrit].abc.abcfB - abc[chind].abcfC;
                            }
                            size.cx = (int)WI[WIwrit].abc.abcfB;

                        }

                        // Excluded words still go into the text but add nothing to the size
                        // statistics.
                        WI[WIwrit].excludeWord = excludeWord;
                        if (excludeWord == false && size.cx > 0)
                        {
                        
                            l++;
                            Char_WidthPxl += (float)size.cx / ((float)WI[WIwrit].MaxX - (float)WI[WIwrit].MinX + 1);
                        
                            if (size.cy > 0 & WI[WIwrit].MaxY - WI[WIwrit].MinY + 1 >= MinLineHt)
                            {
                                k++;
                                Char_HeightPxl += ((float)size.cy / ((float)WI[WIwrit].MaxY - (float)WI[WIwrit].MinY + 1));
                            }
                        }
                    }
                    abc = null;

                    // The ratio maps scan pixels to screen pixels: a 96 DPI screen and a 300 DPI
                    // scan give 0.32 horizontally and, after ScaleY 0.90, 0.288 vertically.
                    Char_WidthPxl = (float)docDpiX / hres;
                    Char_HeightPxl = (float)docDpiY / vres;
                    
                    Char_WidthPxl = Char_WidthPxl * ScaleX;
                    Char_HeightPxl = Char_HeightPxl * ScaleY;
                    
                    LI = new LINEINFO[n + 1];
                    countLI = 0;
                    int MaxLineWidthTwips = gMINLONG;

                    // l counts measured words; with none, or with a zero horizontal ratio, the
                    // pass falls back to plain text.
                    if (l > 0 && Char_WidthPxl > 0)
                    {
                        
                        // The space width is taken as the difference between "H H" and "HH", so it
                        // is measured between two characters.
                        float TextWidth_Spc = TextWidth("H H") - TextWidth("HH");
                        float TextHeight_Spc = TextHeight(" ");
                        
                        // A horizontal gap in scan pixels must exceed this value times the word's
                        // height before the word is padded out to its column.
                        float NewMinXSpaceFac = TextWidth_Spc * FI.MinXSpaceFac  / Char_WidthPxl / TextHeight_Spc;
                        // The smallest vertical gap, in scan pixels, that produces blank lines.
                        float NewMinYSpaceFac = FI.MinYSpaceFac / Char_HeightPxl * TextHeight_Spc;
                        // One text line expressed in scan pixels: a 16-pixel line at a ratio of
                        // 0.288 gives 55.
                        int LineHeightCalc = (int)(TextHeight_Spc / Char_HeightPxl * LineHeightScale);

                        txt = "";
                        WIwrit = 0;
                        LPos = WI[WIwrit].LineNo;
                        VPos = WI[0].MaxY;

                        if (!(FI.CollapseY))
                        {   // Fill begin of file with world Y empty lines
                            MinY = WI[0].MinY;
                            // Adds one blank line per started LineHeightCalc of top space: MinY
                            // 120 with LineHeightCalc 55 adds three (120, 65, 10).
                            if (MinY > NewMinYSpaceFac)
                            {
                                while (MinY > 0)
                                {
                                    txt = txt + CHAR_CRLF;
                                    MinY = MinY - LineHeightCalc;
                                }
                            }
                        }
                        while (WIwrit < n)
                        {
                            MinX = gMAXLONG;
                            MinY = gMAXLONG;
                            MaxX = gMINLONG;
                            MaxY = gMINLONG;

                            remCharsWidth = 0;
                            remCharsHeight = 0;

                            // Runs when this word starts a new OCR line; VPos holds the bottom of
                            // the first word of the previous line.
                            if (WIwrit > 0 && WI[WIwrit - 1].LineNo != WI[WIwrit].LineNo)
                            {   // LineWrap add LineCRs

                                remTxtLinePos = WI[WIwrit].MinY - VPos;
                                if (remTxtLinePos > NewMinYSpaceFac)
                                {   // Create empty lines
                                    if (FI.CollapseY)
                                    {
                                        txt = txt + CHAR_CRLF;
                                    }
                                    else {
                                        // One blank line per full LineHeightCalc of gap: a gap of
                                        // 120 with LineHeightCalc 55 adds two, besides the break
                                        // that ends every line.
                                        while (remTxtLinePos > LineHeightCalc)
                                        {   // Create empty lines
                                            txt = txt + CHAR_CRLF;
                                            remTxtLinePos = remTxtLinePos - LineHeightCalc;
                                        }
                                    }
                                }
                                LPos = WI[WIwrit].LineNo;
                                VPos = WI[WIwrit].MaxY;

                            }

                            remText = "";
                            remLinePos = 0;
                            // Appends every word that shares the current OCR line into remText.
                            while (WIwrit < n)
                            {
                                if (WI[WIwrit].LineNo != LPos)
                                    break;

                                if (WIwrit > 0)
                                    CR_Prev = (WI[WIwrit - 1].LineNo == LPos);
                                else
                                    CR_Prev = false;

                                // Within a line the default is one space and the gap runs from the
                                // previous word's right edge; the first word's gap is its distance
                                // from the left edge, with no default space.
                                if (CR_Prev)
                                {
                                    gapX = WI[WIwrit].MinX - WI[WIwrit - 1].MaxX;
                                    spaceCount = 1;
                                }
                                else
                                {
                                    gapX = WI[WIwrit].MinX ;
                                    spaceCount = 0;
                                }

                                if (gapX > NewMinXSpaceFac * (WI[WIwrit].MaxY - WI[WIwrit].MinY + 1))
                                {   // Fill with spaces if gap is larger than character
                                    // Target screen position is MinX times the ratio less the
                                    // word's A spacing; p is how many spaces fit between the
                                    // current line width and that target, e.g. target 200, current
                                    // 150 and 8-pixel spaces give 6. If the text already reaches
                                    // the target the default stays.
                                    remTxtLinePos = (int)((WI[WIwrit].MinX * Char_WidthPxl) - WI[WIwrit].abc.abcfA);

                                    if (remTxtLinePos > remLinePos && GetTextExtentExPointA(charhdc, SpaceS, SpaceS.Length, remTxtLinePos - remLinePos, ref p, IntPtr.Zero, ref size) != 0 && p > 0)
                                        spaceCount = p;
                                }
                                string Blank = new string(CHAR_SPACE, spaceCount);
                                remText += Blank + WI[WIwrit].Text;

                                if (GetTextExtentPoint32A(charhdc, remText, remText.Length, ref size) != 0)
                                {
                                    // remLinePos is the pixel width of the line so far, the
                                    // starting point for the next word's padding; the line box
                                    // only grows when this measurement succeeds.
                                    remLinePos = size.cx;

                                    if (MinX > WI[WIwrit].MinX)
                                        MinX = WI[WIwrit].MinX;
                                    if (MinY > WI[WIwrit].MinY)
                                        MinY = WI[WIwrit].MinY;
     
                                    if (MaxX < WI[WIwrit].MaxX)
                                        MaxX = WI[WIwrit].MaxX;
                                    if (MaxY < WI[WIwrit].MaxY)
                                        MaxY = WI[WIwrit].MaxY;

                                    remCharsWidth = MaxX;
                                    remCharsHeight = MaxY - MinY;
                                    lineWordCount++;

                                    if (excludeWord)
                                        lineExcludedCount++;
                                }

                                WIwrit++;
                                excludeWord = false;
                            }
                            
                            LI = new LINEINFO[n + 1];
                            // countLI starts at 0 and is incremented first, so lines are stored
                            // from index 1.
                            countLI ++;
                            LI[countLI].Left = MinX;
                            LI[countLI].Top = MinY;
                            LI[countLI].Right = MaxX;
                            LI[countLI].Bottom = MaxY;
                            LI[countLI].width = remCharsWidth;
                            LI[countLI].height = remCharsHeight;
                            LI[countLI].nwidth = size.cx;
                            LI[countLI].nheight = size.cy;

                            LI[countLI].widthTwips = pcBmp.ToTwips(remCharsWidth);
                            LI[countLI].heightTwips = pcBmp.ToTwips(remCharsHeight);
                            LI[countLI].nwidthTwips = pcDoc.ToTwips(size.cx);
                            LI[countLI].nheightTwips = pcDoc.ToTwips(size.cy);

                            LI[countLI].Text = remText;

                            // When more than 20% of the words counted in lineWordCount were also
                            // counted in lineExcludedCount, the line is marked excluded and skipped
                            // by the page-width check.
                            float badPercent = (float)lineExcludedCount / lineWordCount * 100;
                            if (badPercent > 20)
                            {  
                                LI[countLI].excludeLine = true;

                            }
                            else
                            {
                                LI[countLI].excludeLine = false;
                                if (MaxLineWidthTwips < LI[countLI].nwidthTwips)
                                {
                                    MaxLineWidthTwips = LI[countLI].nwidthTwips;
                                    // Page width over the widest line so far: a 12500-twip line on
                                    // an 11906-twip page gives about 0.95; a factor of 0.75 or less
                                    // is not taken and sets pxlHOrient to 0.
                                    float W_ScaleFactor = (float)PageWidthTwips / LI[countLI].nwidthTwips;
                                    if (W_ScaleFactor > 0.75)
                                    {
                                        pxlHOrient = W_ScaleFactor;
                                    }
                                    else
                                    {
                                        pxlHOrient = 0;
                                    }
                                    
                                }
                            }
                            txt += remText + CHAR_CRLF;
                            LPos++;
                            // next line
                            lineExcludedCount = 0;
                            lineWordCount = 0;

                        }  // Finish line while

                        // At least one line was written and each ends in CRLF, so the final break
                        // is always present and removed.
                        if (txt.Substring(txt.Length - 2, 2) == CHAR_CRLF)  // trailine line Feed
                            txt = txt.Substring(0, txt.Length - 2);

                        // Below 0.99 the pass repeats with ScaleX set to the fit factor; the font
                        // drops a point only when FontScale is already positive, so the first
                        // retry only rescales and every later one also shrinks. If the widest line
                        // gave no factor, pxlHOrient is 0 and the next pass falls back to plain text.
                        if (pxlHOrient < 0.99f)
                        { // Check for line width to exceed page width and retry formatting with smaller font
                            ScaleX = pxlHOrient;
                            if (FontScale > 0 && (charFont.Size - 1) > 0)
                            {
                                SetFont((int)(charFont.Size - 1), FontStyle.Regular);
                                FontScale = 0;
                            }
                            txt = "";   // Blank Start
                            FontScale = FontScale + 1;
                        }
                        else
                            break;

                    }
                    else
                    {
                        plainText = true;
                        break;
                    }
                }
                else
                {
                    plainText = true;
                    break;
                }
            
            }

            // Raw characters in order, each line marker turned into CRLF, with no spacing
            // reconstruction.
            if (plainText)
            {
                txt = "";
                for (j = 0; j <= Results.Hdr.NumItems - 1; j++)
                {
                    ch = (char)Results.Item[j].OCRCha;
                    if (ch == TOK_CHARLINE)
                        txt += CHAR_CRLF;
                    else
                        txt = txt + ch;
                }
            }
            // Releases the GDI font and device context; charFont stays usable for FormatText to
            // read afterwards.
            CloseFont();

            return txt;
        }

        /// <summary>
        /// Frm must be set first; the Graphics it creates supplies docDpiX and docDpiY and the
        /// device context into which a GDI copy of charFont is selected.
        /// </summary>
        public void InitFont()
        {
            charg = Frm.CreateGraphics();
            charg.PageUnit = GraphicsUnit.Pixel;

            docDpiX = (int)charg.DpiX;                      // number of pixels per logical inch along the screen width, not account for the local monitor pixels
            docDpiY = (int)charg.DpiY; 
            charhdc = charg.GetHdc();

            charfontSize = FontSize;
            if (charFont != null)
                charFont.Dispose();
            charFont = new Font(FontName, FontSize, FontStyle.Regular);
            charoldfnt = SelectObject(charhdc, charFont.ToHfont());

        }

        public void CloseFont()
        {
            // Selecting the old font back returns the handle made by InitFont or SetFont, which
            // can be deleted once it is no longer selected.
            DeleteObject(SelectObject(charhdc, charoldfnt));
            charg.ReleaseHdc(charhdc);
            charg.Dispose();
        }

        /// <summary>
        /// Only valid while the context from InitFont is open; the previously selected handle that
        /// SelectObject returns is deleted, so only the newest font stays alive.
        /// </summary>
        public void SetFont(int fontSize, FontStyle fStyle = FontStyle.Regular)
        {
            if (fontSize != charfontSize)
            {
                charFont.Dispose();
                charFont = new Font(FontName, fontSize, fStyle);
                DeleteObject(SelectObject(charhdc, charFont.ToHfont()));
            }
            charfontSize = fontSize;
        }

        /// <summary>
        /// Returns 0 when the box height lies within half of AvgLineHeight either side and the code
        /// is strictly between 47 and 123 but not one listed in the switch, and 1 otherwise;
        /// AvgLineHeight 40 accepts heights 20 to 60.
        /// </summary>
        public int isBadChar(int AvgLineHeight, int ItemNo)
        {
            int badChar = 1;
            
            int offSet = (int) (AvgLineHeight * .5f);
            if (Results.Item[ItemNo].YDim >= AvgLineHeight - offSet &&
                Results.Item[ItemNo].YDim <= AvgLineHeight + offSet &&
                (Results.Item[ItemNo].OCRCha > 47 && Results.Item[ItemNo].OCRCha < 123))
            {
                switch (Results.Item[ItemNo].OCRCha)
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
                        {
                            badChar = 0;
                        }
                        break;
                }
            }
            return badChar;
        }

        public float TextWidth(string txt)
        {
            using (Graphics g = Frm.CreateGraphics())
            {
                g.PageUnit = GraphicsUnit.Pixel;
                // Pixels measured with charFont itself, not with the GDI handle selected into charhdc.
                return g.MeasureString(txt, charFont, -1, StringFormat.GenericTypographic).Width;
            }
        }

        public float TextHeight(string txt)
        {
            using (Graphics g = Frm.CreateGraphics())
            {
                g.PageUnit = GraphicsUnit.Pixel;
                // The height of charFont's line for the string, in pixels.
                return g.MeasureString(txt, charFont, -1, StringFormat.GenericTypographic).Height;
            }
        }
        
    }
}
