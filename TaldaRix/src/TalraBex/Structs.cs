/*
 * Plain data records for text recognition at several levels: pixel, character, word, line
 * fragment, line and paragraph. The OBJECT structs describe image objects by colour, pixel size
 * and a RECTWORD box, and lines and fragments add average character sizes with standard
 * deviations; each holds a list of smaller items (pixels or characters). The STRCT structs
 * describe the recognised text at each level with a RECTSTRCT box and, except CHARSTRCT, a list of
 * its characters, words or line fragments.
 */
namespace TalraBex
{
    internal struct CHAROBJECT
    {
        public int Index;
        public int pColor; //    ' color
        public int ObjType; //      '  1-> use for is made up of a number of small objects
        public int IssueType; //      ' 0-> no issue, 1 -> fragmented too small, 2 -> 1/2 x15, 3-> too wide, 4->  half x 15
        public int hasLine; //     ' 0 = no, -1 = yes
        public int Width;
        public int Height;
        public RECTWORD Rect;
        public pixObjectList pixObjectsList;
    }

    internal struct CHARSTRCT
    {
        public int index;       // order number (zero based)
        public char chr;
        public int Width;
        public int Height;
        public RECTSTRCT Rect;
        public int hasLine; //     ' 0 = no, -1 = yes
        public int FontHeight;
        public int FontAttribs;
        public int FontNumber;
    }

    /// <summary>
    /// Same fields as LINEOBJECT plus the average inter-character space in pixels and its standard
    /// deviation.
    /// </summary>
    internal struct LINEFRAGOBJECT
    {
        public int Index;
        public int pColor;
        public int AvgCharWidth;
        public float AvgCharWidth_StdDev;
        public int AvgCharHeight;
        public float AvgCharHeight_StdDev;
        public float AvgCharSpacePix;
        public float AvgCharSpacePix_StdDev;
        public int Width;
        public int Height;
        public RECTWORD Rect;
        public charObjectList charObjectsList;
    }

    internal struct LINEFRAGSTRCT
    {
        public int Index;
        public string Text;
        public int WordCount;
        public int Width;
        public int Height;
        public int HasLine; //     ' 0 = no, -1 = yes
        public int HasParagraph;
        public int ParagraphIndex;
        public RECTSTRCT Rect;
        public wordStrctList WordObjsList;
    }

    internal struct LINEOBJECT
    {
        public int Index;
        public int pColor;
        public int AvgCharWidth;
        public float AvgCharWidth_StdDev;
        public int AvgCharHeight;
        public float AvgCharHeight_StdDev;
        public int Width;
        public int Height;
        public RECTWORD Rect;
        public charObjectList charObjectsList;
    }

    internal struct LINESTRCT
    {
        public int Index;
        public string Text;
        public int LineFragCount;
        public int Width;
        public int Height;
        public int BestHeight;
        public int NumBlankLinesBelow;
        public RECTSTRCT Rect;
        public lineFragStrctList LineFragObjsList;
    }

    /// <summary>
    /// Same fields as LINESTRCT except BestHeight and NumBlankLinesBelow; it lists its line
    /// fragments directly.
    /// </summary>
    internal struct PARAGRAPHSTRCT
    {
        public int Index;
        public string Text;
        public int LineFragCount;
        public int Width;
        public int Height;
        public RECTSTRCT Rect;
        public lineFragStrctList LineFragObjsList;
    }

    internal struct ocrLanguage
    {
        public string language;
        public short index;
    }

    /// <summary>
    /// One pixel of an image object: its coordinates plus two byte flags.
    /// </summary>
    internal struct PIXOBJECT
    {
        public int Index;
        public POINTAPIWORD pCoords;
        public byte InList;
        public byte Propagated;
    }

    internal struct POINTAPIWORD
    {
        public int X;
        public int Y;
    }

    internal struct RECTSTRCT
    {
        public int nLeft;
        public int nTop;
        public int nRight;
        public int nBottom;
    }

    /// <summary>
    /// Same four int edges as RECTSTRCT but a distinct type, so the two can't be assigned to each
    /// other directly; every OBJECT struct uses this one and every STRCT struct uses RECTSTRCT.
    /// </summary>
    internal struct RECTWORD
    {
        public int nLeft;
        public int nTop;
        public int nRight;
        public int nBottom;
    }

    internal struct WORDOBJECT
    {
        public int Index;
        public int pColor;
        public int Width;
        public int Height;
        public RECTWORD Rect;
        public charObjectList charObjectsList;
    }

    internal struct WORDSTRCT
    {
        public int Index;
        public string Text;
        public int CharCount;
        public int Width;
        public int Height;
        public int HasLine; //     ' 0 = no, -1 = yes
        public RECTSTRCT Rect;
        public charStrctList CharObjsList;
    }
}
