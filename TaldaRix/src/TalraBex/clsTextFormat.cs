/*
 * Turns a flat string of recognised characters, each with a pixel box and font data, into words,
 * line fragments, paragraphs and lines, and then back into a reordered string for a plain-text or
 * RTF formatter. FormatTextPlain and FormatTextRtf run one fixed pipeline: parse the records into
 * arrays, sort fragments top to bottom, group them into paragraphs and into lines, order each
 * line's fragments left to right, measure line heights, and re-serialise the lines into gTextOut.
 * Every stage reads and writes the shared instance arrays. Slot 0 of each array is never used, and
 * each *Last field holds the highest filled index, so the stages must run in that order on one
 * instance. Separate public helpers can build padded page text from the same lines once heights
 * are known.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace TalraBex
{
    class clsTextFormat
    {
        /// <summary>
        /// Separates the fields inside one record. The parser reads them as character, left, top,
        /// right, bottom, font height, font attributes and font number, in that order.
        /// </summary>
        public const char TOK_CHARPARAM = (char)0x01; // both <char><TOK_CHARPARAM><charX><Y><width><height><fontHgt><fontAttribs>
        /// <summary>
        /// A record whose first character is this marker closes the current line fragment; the
        /// serialiser also writes one, carrying the line's box, after each line.
        /// </summary>
        public const char TOK_CHARLINE = (char)0x02;  // and <TOK_CHARLINE> will appear in string
        /// <summary>
        /// Separates records in both the input and the output string.
        /// </summary>
        public const char CHAR_CR = (char)0x0D;
        /// <summary>
        /// A space record closes the current word, and in the output it carries the word's box.
        /// </summary>
        public const char CHAR_SPACE = (char)0x20;
        public const string CHAR_CRLF = "\r\n";
        /// <summary>
        /// Minimum vertical overlap, as a percentage of the shorter fragment's height, for two
        /// fragments to share a line.
        /// </summary>
        public const int MinOverlapPct = 40;
        /// <summary>
        /// If the next line's bottom lies less than this many times the current line's height below
        /// the current bottom, the lines count as closely spaced and that distance becomes a height
        /// estimate.
        /// </summary>
        public const float LineHeightMult = 1.9f;

        /// <summary>
        /// Parsed characters, filled from index 1; charObjsLast is the highest filled index.
        /// </summary>
        private CHARSTRCT[] charObjs;
        private int charObjsLast;

        /// <summary>
        /// Words built from characters; until the final trim, wordObjsLast points at the word still
        /// being filled.
        /// </summary>
        private WORDSTRCT[] wordObjs;
        private int wordObjsLast;
        private int wordObjsMax;

        /// <summary>
        /// Line fragments, which are runs of words ended by a line marker, filled from index 1.
        /// </summary>
        private LINEFRAGSTRCT[] lineFragObjs;
        private int lineFragObjsLast;
        private int lineFragObjsMax;

        /// <summary>
        /// Lines made by joining fragments that overlap vertically.
        /// </summary>
        private LINESTRCT[] lineObjs;
        private int lineObjsLast;
        private int lineObjsMax;

        /// <summary>
        /// Paragraphs, public so callers can read the grouping; slot 0 is unused and
        /// paragraphObjsLast is the count.
        /// </summary>
        public PARAGRAPHSTRCT[] paragraphObjs;
        public int paragraphObjsLast;
        private int paragraphObjsMax;

        /// <summary>
        /// Mean of the lines' BestHeight values, which include the spacing between lines;
        /// LinesGetBlankLinesBelow divides by it.
        /// </summary>
        private int AvgLineHeight = 0; // with padding
        private float AvgLineHeight_StdDev = 0f;

        /// <summary>
        /// Mean of inclusive pixel heights, bottom minus top plus one; this is the value handed to
        /// the formatters.
        /// </summary>
        private int AvgLineHeightNoPadding = 0; // without padding
        private float AvgLineHeightNoPadding_StdDev = 0f;

        /// <summary>
        /// Working output: after LinesGet_TOCRRESULTS it holds the re-serialised records, and
        /// LinesGetPageText replaces it with page text.
        /// </summary>
        private string gTextOut;
        /// <summary>
        /// Form whose Font PadWord measures text with; set at the start of each FormatText call.
        /// </summary>
        private Form gFrm;


        /// <summary>
        /// Plain  
        /// </summary>
        /// <param name="frm"></param>
        /// <param name="chars"></param>
        /// <param name="XPelsPerInch"></param>
        /// <returns></returns>
        public string FormatTextPlain(Form frm, string chars, int XPelsPerInch)
        {
            gFrm = frm;
            // Cleared so that empty input returns an empty string.
            gTextOut = "";
            if (CharsWordsAndLineFragsLoad(chars))
            {
                // Top-down order is needed first, because paragraph grouping scans fragments in
                // index order and chains each paragraph downward.
                LineFragsSortTopToBottom();
                // Paragraphs and lines are built from the same fragments but set separate flags,
                // so both groupings can be made from one pass of sorted fragments.
                LineFragsToParagraphs();
                // Lines are created in the order of their seed fragments, so the output lists
                // lines from top to bottom by seed.
                LineFragsMergeIntoLines();
                LineFragsSortInLinesLeftToRight();
                // Needs the finished lines; only the no-padding average is passed to the
                // formatter.
                LinesGetAvgHeight();

                // Rebuilds gTextOut from the lines, and the plain formatter then consumes that
                // string.
                LinesGet_TOCRRESULTS();
                clsTextFormatPlain clsPlainFormatText = new clsTextFormatPlain();

                gTextOut = clsPlainFormatText.FormatText(frm, gTextOut, XPelsPerInch, AvgLineHeightNoPadding);
            }
            return gTextOut;
        }

        /// <summary>
        /// RTF
        /// </summary>
        /// <param name="frm"></param>
        /// <param name="chars"></param>
        /// <param name="Bmp"></param>
        /// <returns></returns>
        public string FormatTextRtf(Form frm, string chars, Bitmap Bmp, bool collapseMargins = false)
        {
            
            gFrm = frm;
            gTextOut = "";
            // Same pipeline as FormatTextPlain; only the final formatter differs.
            if (CharsWordsAndLineFragsLoad(chars))
            {
                LineFragsSortTopToBottom();
                LineFragsToParagraphs();
                LineFragsMergeIntoLines();
                LineFragsSortInLinesLeftToRight();
                LinesGetAvgHeight();

                LinesGet_TOCRRESULTS();

                // The RTF formatter also receives the bitmap and the collapseMargins flag.
                gTextOut = new clsTextFormatRtf().FormatText(frm, gTextOut, Bmp, AvgLineHeightNoPadding, collapseMargins);
            }
            return gTextOut;
        }

        /// <summary>
        /// Parses the record string into charObjs, wordObjs and lineFragObjs, and returns false
        /// only for an empty string. The first record is a count, and each array gets count + 1
        /// slots so that indices can start at 1. A word is attached to the current fragment only
        /// when a space record closes it. A new fragment slot is opened only when a line marker
        /// follows a fragment that holds words. Characters with no closing space, and words with no
        /// closing marker, therefore never reach the stored fragments.
        /// </summary>
        bool CharsWordsAndLineFragsLoad(string chars)
        {
            bool CharsWordsAndLineFragsLoad = false;

            // Empty input leaves every array as the previous call left it and returns false.
            if (chars != "")
            {
                // A trailing CR yields an empty last record, which the Sary[0] check below skips.
                string[] StrArray = chars.Split(CHAR_CR);

                // nOKWordCount counts characters in the open word and nOKLineFragCount counts
                // words in the open fragment. They gate the space and line-marker cases, so an
                // empty word or fragment is never closed.
                int nOKWordCount = 0;
                int nOKLineFragCount = 0;

                charObjs = null;
                charObjsLast = 0;

                wordObjs = null;
                wordObjsLast = 0;
                wordObjsMax = 0;

                lineFragObjs = null;
                lineFragObjsLast = 0;
                lineFragObjsMax = 0;

                foreach (string str in StrArray)
                {
                    string[] Sary;
                    CHARSTRCT curCharObj;
                    WORDSTRCT tmp_WordObj;
                    LINEFRAGSTRCT tmpLineFragObj;

                    if (charObjs == null)
                    {
                        // Handles the first record only; Convert.ToInt32 throws FormatException if
                        // that record is not a number. The count sizes all three arrays.
                        int numArys = Convert.ToInt32(str) + 1;
                        charObjs = new CHARSTRCT[numArys];

                        wordObjsMax = numArys;
                        wordObjs = new WORDSTRCT[wordObjsMax];
                        // Slot 0 is skipped, and word 1 and fragment 1 are opened with empty lists
                        // ready for the first character.
                        wordObjsLast++;
                        wordObjs[wordObjsLast].Index = wordObjsLast;
                        wordObjs[wordObjsLast].CharObjsList = new charStrctList();

                        lineFragObjsMax = numArys;
                        lineFragObjs = new LINEFRAGSTRCT[lineFragObjsMax];
                        lineFragObjsLast++;
                        lineFragObjs[lineFragObjsLast].Index = lineFragObjsLast;
                        lineFragObjs[lineFragObjsLast].WordObjsList = new wordStrctList();
                    }
                    else
                    {
                        // Sary[0] starts with the character itself, and Sary[1] to Sary[7] hold
                        // the numeric fields.
                        Sary = str.Split(TOK_CHARPARAM);

                        if (Sary[0] != "")
                        {
                            char c = Sary[0][0];

                            switch (c)
                            {
                                // Closes the open word: the fragment's box grows to include it,
                                // the word is appended to the fragment, and the next word slot is
                                // opened. Example: a fragment box with left 10, top 5, right 60,
                                // bottom 25 and a word with left 70, top 3, right 100, bottom 24
                                // give left 10, top 3, right 100, bottom 25.
                                case CHAR_SPACE: // space, times new roman space char is intercepted on ocr call
                                    if (nOKWordCount > 0)
                                    {
                                        tmp_WordObj = wordObjs[wordObjsLast];
                                        tmpLineFragObj = lineFragObjs[lineFragObjsLast];

                                        // The fragment's first word sets its box outright, so the
                                        // word is not compared with the zero defaults.
                                        if (tmpLineFragObj.WordCount == 0)
                                        {
                                            tmpLineFragObj.Rect.nLeft = tmp_WordObj.Rect.nLeft;
                                            tmpLineFragObj.Rect.nTop = tmp_WordObj.Rect.nTop;
                                            tmpLineFragObj.Rect.nRight = tmp_WordObj.Rect.nRight;
                                            tmpLineFragObj.Rect.nBottom = tmp_WordObj.Rect.nBottom;
                                        }
                                        else
                                        {

                                            // min left
                                            if (tmp_WordObj.Rect.nLeft < tmpLineFragObj.Rect.nLeft)
                                            {
                                                tmpLineFragObj.Rect.nLeft = tmp_WordObj.Rect.nLeft;
                                            }

                                            // min top
                                            if (tmp_WordObj.Rect.nTop < tmpLineFragObj.Rect.nTop)
                                            {
                                                tmpLineFragObj.Rect.nTop = tmp_WordObj.Rect.nTop;
                                            }

                                            // max right
                                            if (tmp_WordObj.Rect.nRight > tmpLineFragObj.Rect.nRight)
                                            {
                                                tmpLineFragObj.Rect.nRight = tmp_WordObj.Rect.nRight;
                                            }

                                            // max bottom
                                            if (tmp_WordObj.Rect.nBottom > tmpLineFragObj.Rect.nBottom)
                                            {
                                                tmpLineFragObj.Rect.nBottom = tmp_WordObj.Rect.nBottom;
                                            }

                                        }

                                        tmpLineFragObj.WordCount += 1;
                                        nOKLineFragCount += 1;

                                        // Fragment text gets a space after every word, so it
                                        // always ends with one.
                                        tmpLineFragObj.Text += tmp_WordObj.Text + CHAR_SPACE;

                                        // Insert a WordObj to the WordObjs collection - add node to end of linked list
                                        tmpLineFragObj.WordObjsList.AddLast(tmp_WordObj);

                                        tmpLineFragObj.Width = (tmpLineFragObj.Rect.nRight - tmpLineFragObj.Rect.nLeft);
                                        tmpLineFragObj.Height = (tmpLineFragObj.Rect.nBottom - tmpLineFragObj.Rect.nTop);

                                        // Writes the updated fragment back into its slot.
                                        lineFragObjs[lineFragObjsLast] = tmpLineFragObj;

                                        wordObjsLast += 1;
                                        wordObjs[wordObjsLast].Index = wordObjsLast;
                                        wordObjs[wordObjsLast].CharObjsList = new charStrctList();
                                        // Resetting the character count means a second space in a
                                        // row closes nothing.
                                        nOKWordCount = 0;

                                    }
                                    break;
                                // Opens the next fragment. The word slot is not advanced, so a
                                // word that already has characters keeps receiving them and is
                                // closed by the next space.
                                case TOK_CHARLINE: // end of line marker
                                    if (nOKLineFragCount > 0)
                                    {
                                        lineFragObjsLast += 1;
                                        lineFragObjs[lineFragObjsLast].Index = lineFragObjsLast;
                                        lineFragObjs[lineFragObjsLast].WordObjsList = new wordStrctList();
                                        nOKWordCount = 0;
                                        nOKLineFragCount = 0;
                                    }
                                    break;
                                default:
                                    {
                                        // Takes the next character slot before validating; a
                                        // rejected character gives the slot back.
                                        charObjsLast += 1;
                                        curCharObj = charObjs[charObjsLast];
                                        curCharObj.index = charObjsLast;
                                        curCharObj.chr = Sary[0][0];
                                        curCharObj.Rect.nLeft = Convert.ToInt32(Sary[1]);
                                        curCharObj.Rect.nTop = Convert.ToInt32(Sary[2]);
                                        curCharObj.Rect.nRight = Convert.ToInt32(Sary[3]);
                                        curCharObj.Rect.nBottom = Convert.ToInt32(Sary[4]);
                                        // Fields 5, 6 and 7 are read as font height, font
                                        // attributes and font number.
                                        curCharObj.FontHeight = Convert.ToInt32(Sary[5]);
                                        curCharObj.FontAttribs = Convert.ToInt32(Sary[6]);
                                        curCharObj.FontNumber = Convert.ToInt32(Sary[7]);

                                        // Width is right minus left and height is bottom minus
                                        // top. A box with left 8 and right 5 has width -3 and is
                                        // rejected below, as is any negative right or bottom edge.
                                        curCharObj.Width = (curCharObj.Rect.nRight - curCharObj.Rect.nLeft);

                                        curCharObj.Height = (curCharObj.Rect.nBottom - curCharObj.Rect.nTop);

                                        // Make sure the char has valid width, height, right and bottom
                                        //       If not, then skip to the next char
                                        if ((curCharObj.Width < 0) ||
                                            (curCharObj.Height < 0) ||
                                            (curCharObj.Rect.nRight < 0) ||
                                            (curCharObj.Rect.nBottom < 0))
                                        {
                                            // replace the bad CharObject
                                            charObjsLast = charObjsLast - 1;
                                            // On rejection the counter is rolled back and the
                                            // character joins no word.
                                            continue;
                                        }
                                        else
                                        {
                                            tmp_WordObj = wordObjs[wordObjsLast];

                                            // The first character of a word sets the word's box
                                            // outright.
                                            if (tmp_WordObj.CharCount == 0)
                                            {
                                                tmp_WordObj.Rect.nLeft = curCharObj.Rect.nLeft;
                                                tmp_WordObj.Rect.nTop = curCharObj.Rect.nTop;
                                                tmp_WordObj.Rect.nRight = curCharObj.Rect.nRight;
                                                tmp_WordObj.Rect.nBottom = curCharObj.Rect.nBottom;
                                            }
                                            else
                                            {
                                                // min left
                                                if (curCharObj.Rect.nLeft < tmp_WordObj.Rect.nLeft)
                                                {
                                                    tmp_WordObj.Rect.nLeft = curCharObj.Rect.nLeft;
                                                }

                                                // min top
                                                if (curCharObj.Rect.nTop < tmp_WordObj.Rect.nTop)
                                                {
                                                    tmp_WordObj.Rect.nTop = curCharObj.Rect.nTop;
                                                }

                                                // max right
                                                if (curCharObj.Rect.nRight > tmp_WordObj.Rect.nRight)
                                                {
                                                    tmp_WordObj.Rect.nRight = curCharObj.Rect.nRight;
                                                }

                                                // max bottom
                                                if (curCharObj.Rect.nBottom > tmp_WordObj.Rect.nBottom)
                                                {
                                                    tmp_WordObj.Rect.nBottom = curCharObj.Rect.nBottom;
                                                }

                                            }
                                            tmp_WordObj.CharCount += 1;
                                            nOKWordCount += 1;
                                            tmp_WordObj.Text += Sary[0][0];

                                            // Insert a CharObj to the CharObjs collection - add node to end of linked list
                                            tmp_WordObj.CharObjsList.AddLast(curCharObj);

                                            tmp_WordObj.Width = (tmp_WordObj.Rect.nRight - tmp_WordObj.Rect.nLeft);
                                            tmp_WordObj.Height = (tmp_WordObj.Rect.nBottom - tmp_WordObj.Rect.nTop);

                                            // Both updated entries are written back to their
                                            // slots.
                                            wordObjs[wordObjsLast] = tmp_WordObj;
                                            charObjs[charObjsLast] = curCharObj;
                                            continue;
                                        }
                                    }
                            }
                        }
                    }
                }

                // Trims charObjs to the highest filled index plus one.
                Array.Resize(ref charObjs, charObjsLast + 1);

                // Drops the word slot opened after the last space, together with any characters it
                // held.
                wordObjsLast -= 1;
                wordObjsMax = wordObjsLast + 1;
                Array.Resize(ref wordObjs, wordObjsMax);

                // Drops the fragment slot opened after the last line marker; a fragment with words
                // but no marker after it is dropped here too.
                lineFragObjsLast -= 1;
                lineFragObjsMax = lineFragObjsLast + 1;
                Array.Resize(ref lineFragObjs, lineFragObjsMax);

                CharsWordsAndLineFragsLoad = true;
            }
            return CharsWordsAndLineFragsLoad;
        }

        /// <summary>
        /// Exchange sort on nTop over indices 1 to lineFragObjsLast, smallest top first; fragments
        /// with equal tops may change their relative order. Example: tops 30, 10, 20 become 10, 20,
        /// 30.
        /// </summary>
        void LineFragsSortTopToBottom()
        {
            // Sort topmost to bottomost
            for (int AI1 = 1; AI1 <= lineFragObjsLast; AI1++)
            {
                for (int AI2 = AI1 + 1; AI2 <= lineFragObjsLast; AI2++)
                {
                    if (lineFragObjs[AI1].Rect.nTop > lineFragObjs[AI2].Rect.nTop)
                    {
                        LINEFRAGSTRCT temp = lineFragObjs[AI1];
                        lineFragObjs[AI1] = lineFragObjs[AI2];
                        lineFragObjs[AI2] = temp;
                    }
                }
            }

        }
      
       
        /// <summary>
        /// Groups fragments into paragraphs. Each fragment not yet in a paragraph seeds a new one.
        /// Every other unassigned fragment is then tested against the paragraph's horizontal span
        /// and against the vertical position of the fragment added most recently. With fragments
        /// sorted top-down, each paragraph therefore grows downward one fragment at a time. A
        /// paragraph's text separates its fragments with CR.
        /// </summary>
        void LineFragsToParagraphs()
        {
            paragraphObjsLast = 0;
            // There is at most one paragraph per fragment, so the array gets that many slots plus
            // the unused slot 0.
            paragraphObjsMax = lineFragObjsLast;
            paragraphObjs = new PARAGRAPHSTRCT[paragraphObjsMax + 1];

            for (int LFIndex = 1; LFIndex <= lineFragObjsLast; LFIndex++)
            {
                int sLineFragIndex;
                int curLeft;
                int curRight;
                int curTop;
                int curBottom;
                int curHeight;
                int sLeft;
                int sRight;
                int sTop;
                int sBottom;
                int sHeight;

                LINEFRAGSTRCT sLineFragObj = lineFragObjs[LFIndex];

                if (sLineFragObj.HasParagraph != 1)
                {
                    paragraphObjsLast += 1;
                    // Marks the seed in the array itself, so the inner scan and later outer passes
                    // skip it, then rereads it.
                    lineFragObjs[LFIndex].HasParagraph = 1;
                    lineFragObjs[LFIndex].ParagraphIndex = paragraphObjsLast;
                    sLineFragObj = lineFragObjs[LFIndex];

                    LINEFRAGSTRCT curLineFragObj;

                    PARAGRAPHSTRCT para = paragraphObjs[paragraphObjsLast];
                    para.Index = paragraphObjsLast;
                    para.LineFragObjsList = new lineFragStrctList();
                    para.LineFragObjsList.AddLast(sLineFragObj);
                    // The seed's text is followed by CR only; each later fragment adds CR and a
                    // space.
                    para.Text += sLineFragObj.Text + CHAR_CR;
                    para.LineFragCount = 1;
                    para.Rect = sLineFragObj.Rect;
                    para.Width = sLineFragObj.Width;
                    para.Height = sLineFragObj.Height;

                    // sLeft and sRight track the whole paragraph's span, while sTop, sBottom and
                    // sHeight track only the fragment added last.
                    sLeft = para.Rect.nLeft;
                    sRight = para.Rect.nRight;
                    sTop = para.Rect.nTop;
                    sBottom = para.Rect.nBottom;
                    sHeight = para.Height;

                    for (sLineFragIndex = 1; sLineFragIndex <= lineFragObjsLast; sLineFragIndex++)
                    {
                        if ((sLineFragIndex != LFIndex))
                        {
                            curLineFragObj = lineFragObjs[sLineFragIndex];
                            if (curLineFragObj.HasParagraph != 1)
                            {

                                curLeft = curLineFragObj.Rect.nLeft;
                                curRight = curLineFragObj.Rect.nRight;
                                curTop = curLineFragObj.Rect.nTop;
                                curBottom = curLineFragObj.Rect.nBottom;
                                curHeight = curLineFragObj.Height;


                                // Requires horizontal overlap with the paragraph span; edges that
                                // only touch also count.
                                if ((curRight >= sLeft) && (curLeft <= sRight))
                                {
                                    int CheckRect = 0;
                                    float tmp = 0.0f;
                                    // The lower box must start less than three quarters of the
                                    // upper box's height below the upper box's bottom. Example: an
                                    // upper bottom of 100 with height 20 gives a limit of 115; a
                                    // candidate with top 110 passes and one with top 120 fails.
                                    if (sTop < curTop)
                                    {
                                        tmp = sBottom + (sHeight * 0.75f);
                                        if (tmp > curTop)
                                        {
                                            CheckRect = 1;
                                        }
                                    }
                                    else
                                    {
                                        tmp = curBottom + (curHeight * 0.75f);
                                        if (tmp > sTop)
                                        {
                                            CheckRect = 1;
                                        }
                                    }

                                    if (CheckRect == 1)
                                    {
                                        // The candidate box is the paragraph grown left, right and
                                        // down; its top is never moved up.
                                        RECTSTRCT tmpRect = para.Rect;

                                        if (curLineFragObj.Rect.nLeft < para.Rect.nLeft)
                                        {
                                            tmpRect.nLeft = curLineFragObj.Rect.nLeft;
                                        }

                                        if (curLineFragObj.Rect.nRight > para.Rect.nRight)
                                        {
                                            tmpRect.nRight = curLineFragObj.Rect.nRight;
                                        }

                                        if (curLineFragObj.Rect.nBottom > para.Rect.nBottom)
                                        {
                                            tmpRect.nBottom = curLineFragObj.Rect.nBottom;
                                        }

                                        // Refuses the join if the grown box would overlap a
                                        // fragment outside this paragraph that starts higher up.
                                        if (!ParagraphWillMerge(paragraphObjsLast, tmpRect))
                                        {
                                            para.LineFragObjsList.AddLast(curLineFragObj);
                                            curLineFragObj.HasParagraph = 1;
                                            curLineFragObj.ParagraphIndex = paragraphObjsLast;
                                            para.Text += curLineFragObj.Text + CHAR_CR + CHAR_SPACE;
                                            para.LineFragCount += 1;

                                            para.Rect = tmpRect;

                                            para.Height = para.Rect.nBottom - para.Rect.nTop;
                                            para.Width = para.Rect.nRight - para.Rect.nLeft;

                                            // The vertical reference moves to the fragment just
                                            // added, so the next candidate is measured from it.
                                            sTop = curLineFragObj.Rect.nTop;
                                            sBottom = curLineFragObj.Rect.nBottom;
                                            sHeight = curLineFragObj.Height;

                                            sLeft = para.Rect.nLeft;
                                            sRight = para.Rect.nRight;
                                        }
                                    }
                                }
                                // Stores the candidate back, including its paragraph fields if it
                                // joined.
                                lineFragObjs[sLineFragIndex] = curLineFragObj;
                            }
                        }
                    }
                    lineFragObjs[LFIndex] = sLineFragObj;
                    paragraphObjs[paragraphObjsLast] = para;

                } //if (sLineFragObj.HasParagraph != 1)
            }

            // Trims the array to the paragraphs actually made.
            paragraphObjsMax = paragraphObjsLast + 1;
            Array.Resize(ref paragraphObjs, paragraphObjsMax);
        }
        /// <summary>
        /// Checks whether a proposed paragraph box collides with fragments that belong elsewhere.
        /// It converts the box, and each fragment whose ParagraphIndex differs from pIndex, into
        /// Rectangles. It returns true at the first such fragment whose top is above the box's top
        /// and that overlaps the box; Rectangle.IntersectsWith needs a positive-area overlap, so
        /// shared edges do not count. Unassigned fragments still hold index 0, which no paragraph
        /// uses, so they are tested too, including the candidate itself.
        /// </summary>
        public bool ParagraphWillMerge(int pIndex, RECTSTRCT sRectStrct)
        {
            int i;
            bool ParagraphWillMerge = false;
            Rectangle newRect = new Rectangle(sRectStrct.nLeft,
                sRectStrct.nTop, sRectStrct.nRight - sRectStrct.nLeft,
                sRectStrct.nBottom - sRectStrct.nTop);


            for (i = 1; i <= lineFragObjsLast; i++)
            {
                if (lineFragObjs[i].ParagraphIndex != pIndex)
                {
                    Rectangle tmpRect = new Rectangle(lineFragObjs[i].Rect.nLeft,
                        lineFragObjs[i].Rect.nTop,
                        lineFragObjs[i].Rect.nRight - lineFragObjs[i].Rect.nLeft,
                        lineFragObjs[i].Rect.nBottom - lineFragObjs[i].Rect.nTop);

                    if (tmpRect.Top < newRect.Top)
                    {
                        if (tmpRect.IntersectsWith(newRect))
                        {
                            ParagraphWillMerge = true;
                            break;
                        }
                    }
                }
            }
            return ParagraphWillMerge;
        }


        /// <summary>
        /// Groups fragments into lines. Each unassigned fragment seeds a line. Every other
        /// unassigned fragment joins if it overlaps the line's current vertical band enough and
        /// overlaps no fragment already in the line horizontally. The band grows with each join, so
        /// later candidates are measured against the combined box.
        /// </summary>
        void LineFragsMergeIntoLines()
        {

            lineObjsLast = 0;
            // There is at most one line per fragment.
            lineObjsMax = lineFragObjsLast;
            lineObjs = new LINESTRCT[lineObjsMax + 1];

            for (int LFIndex = 1; LFIndex <= lineFragObjsLast; LFIndex++)
            {
                int sLineFragIndex;
                int curTop;
                int curBottom;
                int curHeight;
                int sTop;
                int sBottom;
                int sHeight;

                LINEFRAGSTRCT sLineFragObj = lineFragObjs[LFIndex];

                if (sLineFragObj.HasLine != 1)
                {
                    // The inner scan skips the seed by its index, so this flag only has to reach
                    // the array, after the scan, before the next outer pass.
                    sLineFragObj.HasLine = 1;

                    lineObjsLast += 1;

                    LINEFRAGSTRCT curLineFragObj;

                    LINESTRCT line = lineObjs[lineObjsLast];
                    line.Index = lineObjsLast;

                    line.LineFragObjsList = new lineFragStrctList();
                    line.LineFragObjsList.AddLast(sLineFragObj);

                    // Provisional text; LineFragsSortInLinesLeftToRight rebuilds it in
                    // left-to-right order.
                    line.Text += sLineFragObj.Text + CHAR_SPACE;

                    line.LineFragCount = 1;

                    line.Rect = sLineFragObj.Rect;
                    line.Width = sLineFragObj.Width;
                    line.Height = sLineFragObj.Height;

                    sTop = line.Rect.nTop;
                    sBottom = line.Rect.nBottom;
                    sHeight = line.Height;

                    for (sLineFragIndex = 1; sLineFragIndex <= lineFragObjsLast; sLineFragIndex++)
                    {
                        if ((sLineFragIndex != LFIndex))
                        {
                            curLineFragObj = lineFragObjs[sLineFragIndex];

                            if (curLineFragObj.HasLine != 1)
                            {
                                curTop = curLineFragObj.Rect.nTop;
                                curBottom = curLineFragObj.Rect.nBottom;
                                curHeight = curLineFragObj.Height;

                                // Any vertical overlap, including touching edges, makes the
                                // fragment a candidate.
                                if ((curBottom >= sTop) && (curTop <= sBottom))
                                {
                                    int CheckRect = 0;
                                    float tmp = 0.0f;
                                    float pct = 0.0f;

                                    // A box that strictly contains the other vertically, at both
                                    // ends, always qualifies.
                                    if (((sTop < curTop) && (sBottom > curBottom)) ||
                                        ((curTop < sTop) && (curBottom > sBottom)))
                                    {
                                        CheckRect = 1;
                                    }
                                    else
                                    {
                                        // The shorter of the two heights is the base for the
                                        // overlap percentage.
                                        if (sHeight > curLineFragObj.Height)
                                        {
                                            curHeight = curLineFragObj.Height;
                                        }
                                        else
                                        {
                                            curHeight = sHeight;
                                        }


                                        // Overlap runs from the upper box's bottom to the lower
                                        // box's top. Example: a line with top 100 and bottom 120
                                        // and a fragment with top 110 and bottom 135 give a
                                        // shorter height of 20 and an overlap of 10, which is 50
                                        // percent, so the fragment joins; with top 113 the overlap
                                        // is 35 percent and it stays out.
                                        if (sTop < curTop)
                                        {
                                            tmp = sBottom - curTop;
                                            pct = tmp / curHeight * 100.0f;
                                            if (pct >= MinOverlapPct)
                                            {
                                                CheckRect = 1;
                                            }
                                        }
                                        else
                                        {
                                            tmp = curBottom - sTop;
                                            pct = tmp / curHeight * 100.0f;
                                            if (pct >= MinOverlapPct)
                                            {
                                                CheckRect = 1;
                                            }
                                        }
                                    }

                                    if (CheckRect == 1)
                                    {
                                        // Fragments in one line must not overlap horizontally.
                                        if (LineFragNoneOnTop(line, curLineFragObj))
                                        {
                                            line.LineFragObjsList.AddLast(curLineFragObj);

                                            curLineFragObj.HasLine = 1;

                                            line.Text += curLineFragObj.Text + CHAR_SPACE;
                                            line.LineFragCount += 1;

                                            // Grows the line box to the union of the line and the
                                            // new fragment.
                                            if (curLineFragObj.Rect.nLeft < line.Rect.nLeft)
                                            {
                                                line.Rect.nLeft = curLineFragObj.Rect.nLeft;
                                            }

                                            if (curLineFragObj.Rect.nRight > line.Rect.nRight)
                                            {
                                                line.Rect.nRight = curLineFragObj.Rect.nRight;
                                            }

                                            if (curLineFragObj.Rect.nTop < line.Rect.nTop)
                                            {
                                                line.Rect.nTop = curLineFragObj.Rect.nTop;
                                            }

                                            if (curLineFragObj.Rect.nBottom > line.Rect.nBottom)
                                            {
                                                line.Rect.nBottom = curLineFragObj.Rect.nBottom;
                                            }

                                            line.Height = (line.Rect.nBottom - line.Rect.nTop);
                                            line.Width = (line.Rect.nRight - line.Rect.nLeft);

                                            // Later candidates are compared against the grown
                                            // band.
                                            sTop = line.Rect.nTop;
                                            sBottom = line.Rect.nBottom;
                                            sHeight = line.Height;
                                        }
                                        else
                                        {
                                            CheckRect = 0;
                                        }
                                    }
                                }
                                // Stores the candidate so later passes see its HasLine flag.
                                lineFragObjs[sLineFragIndex] = curLineFragObj;
                            }
                        }
                    }

                    lineFragObjs[LFIndex] = sLineFragObj;
                    lineObjs[lineObjsLast] = line;

                } //if (sLineFragObj.HasLine != 1)
            }
            // Trims the array to the lines actually made.
            lineObjsMax = lineObjsLast + 1;
            Array.Resize(ref lineObjs, lineObjsMax);

        }

        /// <summary>
        /// Returns false as soon as the fragment shares horizontal extent with any fragment already
        /// on the line; boxes that only touch at an edge do not count. An empty list returns true.
        /// </summary>
        bool LineFragNoneOnTop(LINESTRCT lineObj, LINEFRAGSTRCT lineFrag)
        {
            bool LineFragNoneOnTop = true;
            LINEFRAGSTRCT checkFrag;
            lineFragStrctListNode CurNode = lineObj.LineFragObjsList.First();

            while (CurNode != null)
            {
                checkFrag = CurNode.Data;
                if ((lineFrag.Rect.nRight <= checkFrag.Rect.nLeft) ||
                    (checkFrag.Rect.nRight <= lineFrag.Rect.nLeft))
                {
                    LineFragNoneOnTop = true;
                }
                else
                {
                    LineFragNoneOnTop = false;
                    break;
                }
                CurNode = CurNode.Next;
            }
            return LineFragNoneOnTop;
        }


        /// <summary>
        /// Rebuilds each line's fragment list and text in ascending nLeft order. The fragments are
        /// copied into a temporary array sized by LineFragCount and exchange-sorted on their left
        /// edge. They are then appended to a new list, with a space after each fragment's text.
        /// </summary>
        void LineFragsSortInLinesLeftToRight()
        {

            for (int lIndex = 1; lIndex <= lineObjsLast; lIndex++)
            {
                int loop1;
                int loop2;

                LINEFRAGSTRCT tmpfrag;
                LINEFRAGSTRCT[] tmpFrags;
                LINESTRCT line = lineObjs[lIndex];
                line.Text = "";

                // LineFragCount must equal the list length for the copy loop to stay inside this
                // array.
                tmpFrags = new LINEFRAGSTRCT[line.LineFragCount];

                loop1 = 0;
                lineFragStrctListNode CurNode = lineObjs[lIndex].LineFragObjsList.First();
                while (CurNode != null)
                {
                    tmpFrags[loop1] = CurNode.Data;
                    loop1++;
                    CurNode = CurNode.Next;
                }

                lineFragStrctList newStrctList = new lineFragStrctList();
                loop1 = 0;
                while (loop1 < line.LineFragCount)
                {
                    for (loop2 = loop1 + 1; loop2 < line.LineFragCount; loop2++)
                    {
                        if (tmpFrags[loop2].Rect.nLeft < tmpFrags[loop1].Rect.nLeft)
                        {
                            tmpfrag = tmpFrags[loop1];
                            tmpFrags[loop1] = tmpFrags[loop2];
                            tmpFrags[loop2] = tmpfrag;
                        }
                    }
                    loop1++;
                }

                loop1 = 0;
                while (loop1 < line.LineFragCount)
                {
                    newStrctList.AddLast(tmpFrags[loop1]);
                    line.Text += tmpFrags[loop1].Text + CHAR_SPACE;
                    loop1++;
                }
                line.LineFragObjsList = newStrctList;
                lineObjs[lIndex] = line;

            }

        }

        /// <summary>
        /// Serialises the lines back into the record format the parser reads, now ordered line by
        /// line and left to right. Each character becomes one record. Each word is followed by a
        /// space record that carries the word's box, and each line ends with a TOK_CHARLINE record
        /// that carries the line's box; these marker records have zero font fields. The total
        /// record count goes in front as the first record, and the result replaces gTextOut.
        /// </summary>
        public void LinesGet_TOCRRESULTS()
        {
            int CharCount = 0;

            System.Text.StringBuilder TextOut = new System.Text.StringBuilder();

            for (int LL = 1; LL <= lineObjsLast; LL++)
            {
                CHARSTRCT charObjX;
                WORDSTRCT wordObjX;
                LINEFRAGSTRCT lineFragObjX;

                LINESTRCT lineObj = lineObjs[LL];

                lineFragStrctListNode LFN_CurNode = lineObj.LineFragObjsList.First();
                while (LFN_CurNode != null)
                {
                    lineFragObjX = LFN_CurNode.Data;

                    wordStrctListNode WN_CurNode = lineFragObjX.WordObjsList.First();
                    while (WN_CurNode != null)
                    {
                        wordObjX = WN_CurNode.Data;

                        charStrctListNode CN_CurNode = wordObjX.CharObjsList.First();
                        while (CN_CurNode != null)
                        {
                            charObjX = CN_CurNode.Data;

                            CharCount += 1; // adds 1 for character
                            // Fields are written as character, left, top, right, bottom, font
                            // number, font height, font attributes.
                            TextOut.AppendFormat("{0}" + TOK_CHARPARAM + "{1}" + TOK_CHARPARAM + "{2}" + TOK_CHARPARAM +
                                "{3}" + TOK_CHARPARAM + "{4}" + TOK_CHARPARAM + "{5}" + TOK_CHARPARAM +
                                "{6}" + TOK_CHARPARAM + "{7}" + CHAR_CR,
                                charObjX.chr,
                                charObjX.Rect.nLeft,
                                charObjX.Rect.nTop,
                                charObjX.Rect.nRight,
                                charObjX.Rect.nBottom,
                                charObjX.FontNumber,
                                charObjX.FontHeight,
                                charObjX.FontAttribs);

                            CN_CurNode = CN_CurNode.Next;
                        }
                        CharCount += 1; // adds 1 for the space that ends the word, with the word's box
                        TextOut.AppendFormat("{0}" + TOK_CHARPARAM + "{1}" + TOK_CHARPARAM + "{2}" + TOK_CHARPARAM + "{3}" + TOK_CHARPARAM + "{4}" + TOK_CHARPARAM + "0" + TOK_CHARPARAM + "0" + TOK_CHARPARAM + "0" + CHAR_CR,
                            CHAR_SPACE, wordObjX.Rect.nLeft, wordObjX.Rect.nTop, wordObjX.Rect.nRight, wordObjX.Rect.nBottom);

                        WN_CurNode = WN_CurNode.Next;
                    } //while

                    LFN_CurNode = LFN_CurNode.Next;
                } //while

                CharCount += 1; // adds 1 for TOK_CHARLINE, with the line's box
                TextOut.AppendFormat("{0}" + TOK_CHARPARAM + "{1}" + TOK_CHARPARAM + "{2}" + TOK_CHARPARAM + "{3}" + TOK_CHARPARAM + "{4}" + TOK_CHARPARAM + "0" + TOK_CHARPARAM + "0" + TOK_CHARPARAM + "0" + CHAR_CR,
                    TOK_CHARLINE, lineObj.Rect.nLeft, lineObj.Rect.nTop, lineObj.Rect.nRight, lineObj.Rect.nBottom);


                lineObjs[LL] = lineObj;
            }

            // Example: one line holding one two-letter word gives 2 + 1 + 1 = 4 records, so the
            // string starts with 4 and a CR.
            TextOut.Insert(0, CharCount.ToString() + CHAR_CR);

            gTextOut = TextOut.ToString();
        }


        /// <summary>
        /// Estimates line heights in two ways. The no-padding value is each line's inclusive
        /// height. BestHeight also includes spacing: when the next line's bottom lies less than
        /// LineHeightMult times the current height below the current bottom, that distance becomes
        /// the next line's BestHeight. If the current line has no BestHeight yet, it gets the
        /// larger of that distance and its own height. Averages and population standard deviations
        /// of both lists are then stored.
        /// </summary>
        public void LinesGetAvgHeight()
        {
            int CurLineIndex;
            int NextLineIndex;
            int curBottom = 0;
            float hDiff = 0.0f;
            float hCheck = 0.0f;

            List<double> dblSeqHeightAry = new List<double>();
            List<double> dblSeqHeightAryNoPadding = new List<double>();

            for (CurLineIndex = 1; CurLineIndex <= lineObjsLast; CurLineIndex++)
            {
                // Next Line is the line below the CurrentLine
                NextLineIndex = CurLineIndex + 1;

                // Adding 1 counts both edge rows: top 10 and bottom 29 give 20.
                dblSeqHeightAryNoPadding.Add(lineObjs[CurLineIndex].Rect.nBottom - lineObjs[CurLineIndex].Rect.nTop + 1);

                if ((NextLineIndex <= lineObjsLast))
                {
                    // Example: a current height of 20 gives a limit of 38. A next bottom 30 below
                    // makes 30 the height estimate for both lines, while 50 below goes to the else
                    // branch.
                    hDiff = lineObjs[NextLineIndex].Rect.nBottom - lineObjs[CurLineIndex].Rect.nBottom;

                    hCheck = lineObjs[CurLineIndex].Height * LineHeightMult;


                    if (hDiff < hCheck)
                    {

                        lineObjs[NextLineIndex].BestHeight = (int)hDiff;
                        if (lineObjs[CurLineIndex].BestHeight == 0)
                        {
                            if (lineObjs[CurLineIndex].Height < hDiff)
                            {
                                lineObjs[CurLineIndex].BestHeight = (int)hDiff;
                            }
                            else
                            {
                                lineObjs[CurLineIndex].BestHeight = lineObjs[CurLineIndex].Height;
                            }
                        }
                    }
                    else if (lineObjs[CurLineIndex].BestHeight == 0)
                    {
                        // For a widely spaced line with no BestHeight yet, the previous line's
                        // BestHeight is reused when their heights differ by less than 20 percent
                        // of this line's height. Heights 20 and 18 differ by 10 percent and
                        // qualify; otherwise the line's own height is used.
                        if (CurLineIndex > 1)
                        {
                            float dif = lineObjs[CurLineIndex].Height - lineObjs[CurLineIndex - 1].Height;
                            dif = Math.Abs(dif);

                            dif = dif / lineObjs[CurLineIndex].Height;
                            dif = dif * 100.0f;

                            if (dif < 20)
                            {
                                lineObjs[CurLineIndex].BestHeight = lineObjs[CurLineIndex - 1].BestHeight;
                            }
                            else
                            {
                                lineObjs[CurLineIndex].BestHeight = lineObjs[CurLineIndex].Height;
                            }
                        }
                        else
                        {
                            lineObjs[CurLineIndex].BestHeight = lineObjs[CurLineIndex].Height;
                        }
                    }
                }

                // The last line has no next line, so its BestHeight is whatever the previous
                // iteration set, or 0.
                dblSeqHeightAry.Add(lineObjs[CurLineIndex].BestHeight);

                if (curBottom < lineObjs[CurLineIndex].Rect.nBottom)
                {
                    curBottom = lineObjs[CurLineIndex].Rect.nBottom;
                }
            }

            // After the loop CurLineIndex is lineObjsLast + 1, so this holds whenever there is at
            // least one line. With no lines the averages would divide by zero, so they are set to
            // 0 instead.
            if (CurLineIndex > 1)
            {
                AvgLineHeight = (int)getAverage(dblSeqHeightAry);
                AvgLineHeight_StdDev = (float)getStandardDeviation(dblSeqHeightAry);
                AvgLineHeightNoPadding = (int)getAverage(dblSeqHeightAryNoPadding);
                AvgLineHeightNoPadding_StdDev = (float)getStandardDeviation(dblSeqHeightAryNoPadding);
            }
            else
            {
                AvgLineHeight = 0;
                AvgLineHeight_StdDev = 0;
                AvgLineHeightNoPadding = 0;
                AvgLineHeightNoPadding_StdDev = 0;
            }
        }

        /// <summary>
        /// Counts the blank lines between each line and the next by dividing the gap, from the
        /// current bottom to the next top, by AvgLineHeight and rounding. Math.Round without a mode
        /// rounds halves to even: a gap of 45 over an average of 30 is 1.5 and gives 2, while 15
        /// over 30 is 0.5 and gives 0. Nothing runs until LinesGetAvgHeight has set a positive
        /// average, and the last line keeps 0.
        /// </summary>
        public void LinesGetBlankLinesBelow()
        {
            int CurLineIndex;
            int NextLineIndex;
            int tmpHeight;
            float tmpBlankLinesBelow = 0.0f;

            if (AvgLineHeight > 0)
            {
                for (CurLineIndex = 1; CurLineIndex <= lineObjsLast; CurLineIndex++)
                {
                    lineObjs[CurLineIndex].NumBlankLinesBelow = 0;

                    // Next Line is the line below the CurrentLine
                    NextLineIndex = CurLineIndex + 1;

                    if ((NextLineIndex <= lineObjsLast))
                    {
                        // Lines that overlap give a negative gap and so a zero or negative count,
                        // which LinesGetPageText treats as no blank lines.
                        tmpHeight = (lineObjs[NextLineIndex].Rect.nTop - lineObjs[CurLineIndex].Rect.nBottom);
                        tmpBlankLinesBelow = (float)tmpHeight / AvgLineHeight;

                        tmpBlankLinesBelow = (float)Math.Round(tmpBlankLinesBelow, 0);

                        lineObjs[CurLineIndex].NumBlankLinesBelow = (int)tmpBlankLinesBelow;
                    }
                }
            }
        }



        /// <summary>
        /// Rebuilds each line's text by walking its fragments and words in list order and passing
        /// each word to PadWord, which prepends spaces so the word starts near its left pixel edge.
        /// cursorPos restarts at 0 for each line and carries the measured width already emitted on
        /// it.
        /// </summary>
        public void LinesAddSpaces()
        {
            for (int LL = 1; LL <= lineObjsLast; LL++)
            {
                WORDSTRCT wordObj;
                LINESTRCT lineObj;

                wordStrctListNode WNCurNode;
                lineFragStrctListNode LFNCurNode;

                int cursorPos = 0;

                lineObj = lineObjs[LL];
                lineObj.Text = "";

                LFNCurNode = lineObj.LineFragObjsList.First();
                while (LFNCurNode != null)
                {
                    LINEFRAGSTRCT lfObj = LFNCurNode.Data;

                    WNCurNode = lfObj.WordObjsList.First();
                    while (WNCurNode != null)
                    {
                        wordObj = WNCurNode.Data;

                        // An empty word adds nothing and leaves cursorPos unchanged.
                        string tmp = PadWord(ref cursorPos, wordObj.Text, wordObj.Rect);
                        lineObj.Text += tmp;

                        WNCurNode = WNCurNode.Next;
                    } //while
                    
                    LFNCurNode = LFNCurNode.Next;
                } //while

                lineObjs[LL] = lineObj;
            }

        }

        /// <summary>
        /// Returns the word with leading spaces and advances cursorPos by the measured width of
        /// what it returns. startPos is the distance from the cursor to the word's left edge.
        /// Padding is added only when the word, measured in gFrm's font, is narrower than its box
        /// width plus that distance. Spaces are then added one at a time until the run is at least
        /// startPos wide, so padding always adds at least one space. gFrm must be set before this
        /// is called.
        /// </summary>
        public string PadWord(ref int cursorPos, string wordText, RECTSTRCT rect)
        {
            string ret = "";

            if (wordText != "")
            {
                string tmpStr;
                int tmpWidth;
                int startPos;
                Size TextSize;

                startPos = (rect.nLeft - cursorPos);

                tmpWidth = rect.nRight - rect.nLeft;
                TextSize = TextRenderer.MeasureText(wordText, gFrm.Font);

                // Example: cursor 0 and a box from left 50 to right 80, with a measured width of
                // 25, give startPos 50; since 25 is less than 80, spaces are added until their
                // width reaches 50.
                if ((TextSize.Width < (tmpWidth + startPos)))
                {
                    tmpStr = CHAR_SPACE.ToString();
                    Size tmpSize = TextRenderer.MeasureText(tmpStr, gFrm.Font);

                    while (tmpSize.Width < startPos)
                    {
                        tmpStr += CHAR_SPACE;
                        tmpSize = TextRenderer.MeasureText(tmpStr, gFrm.Font);

                    }

                    ret = tmpStr + wordText;
                    cursorPos += (tmpSize.Width + TextSize.Width);
                }
                else
                {
                    ret = wordText;
                    cursorPos += TextSize.Width;
                }
            }
            return ret;
        }

        /// <summary>
        /// Joins every line's text with CRLF and adds one extra CRLF per counted blank line,
        /// replacing gTextOut. It uses whatever Text and NumBlankLinesBelow values earlier steps
        /// left on the lines.
        /// </summary>
        public void LinesGetPageText()
        {
            int blanks;
            gTextOut = "";
            for (int AA = 1; AA <= lineObjsLast; AA++)
            {
                gTextOut += lineObjs[AA].Text + CHAR_CRLF;

                for (blanks = 1; blanks <= lineObjs[AA].NumBlankLinesBelow; blanks++)
                {
                    gTextOut += CHAR_CRLF;
                }
            } //for
        }

        /// <summary>
        /// Population standard deviation, as the square root of the mean of the squares minus the
        /// squared mean. Example: values 10 and 20 give a mean of 15 and a mean of squares of 250,
        /// so 250 minus 225 is 25 and the result is 5. An empty list gives NaN.
        /// </summary>
        double getStandardDeviation(List<double> doubleList)
        {
            double average = getAverage(doubleList);
            double sumOfSquares = 0.0;

            foreach (double value in doubleList)
            {
                sumOfSquares += value * value;
            }

            double averageOfSquares = sumOfSquares / doubleList.Count;
            return Math.Sqrt(averageOfSquares - (average * average));
        }

        /// <summary>
        /// Arithmetic mean; an empty list gives NaN from 0.0 divided by 0.
        /// </summary>
        double getAverage(List<double> doubleList)
        {
            double total = 0.0;

            foreach (double value in doubleList)
            {
                total += value;
            }
            return total / doubleList.Count;

        }


        /// <summary>
        /// True when target lies within range of reference, both ends included: reference 100 with
        /// range 5 accepts 95 through 105.
        /// </summary>
        bool inRange(float target, float reference, float range)
        {
            bool inRange = false;

            if (target <= (reference + range) &&
                target >= (reference - range))
            {
                inRange = true;
            }

            return inRange;
        }

        /// <summary>
        /// Like inRange, but the tolerance is a percentage of reference: 10 percent of 100 accepts
        /// 90 through 110.
        /// </summary>
        bool inRangePct(float target, float reference, float percentRange)
        {
            bool inRange = false;
            float range;

            range = (percentRange / 100.0f) * reference;

            if (target <= (reference + range) &&
                target >= (reference - range))
            {
                inRange = true;
            }

            return inRange;
        }



    } // end of class
}// end of namespace
