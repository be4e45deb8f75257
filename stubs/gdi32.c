/*
 * Stand-in for the five gdi32.dll calls that clsTextFormatPlain and clsTextFormatRtf make to
 * measure text, DeleteObject also freeing the bitmap handle of clsOcrPuma (Windows). Under Mono an
 * HDC from Graphics.GetHdc() is libgdiplus's graphics and an HFONT from Font.ToHfont() is the
 * Font's own libgdiplus font, so the measuring is done with libgdiplus's GdipMeasureString,
 * trailing spaces counted. Strings arrive as UTF-8.
 */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>

typedef struct { float X, Y, Width, Height; } RectF;
typedef struct { int32_t cx, cy; } SIZE;
typedef struct { float abcfA, abcfB, abcfC; } ABCFLOAT;

int GdipDisposeImage(void *image);
int GdipCreateStringFormat(int32_t flags, int32_t language, void **format);
int GdipMeasureString(void *graphics, const uint16_t *string, int32_t length, void *font, const RectF *layoutRect,
                      void *format, RectF *boundingBox, int32_t *codepointsFitted, int32_t *linesFilled);

#define StringFormatFlagsMeasureTrailingSpaces 0x800
#define StringFormatFlagsNoWrap 0x1000
#define MAX_DCS 64

/* the font selected into each device context, and the font that SelectObject handed back last */
static struct { void *hdc; void *font; } selected[MAX_DCS];
static void *deselected;

static int slotOf(void *hdc)
{
    int free = -1;
    for (int i = 0; i < MAX_DCS; i++)
    {
        if (selected[i].hdc == hdc)
            return i;
        if (free < 0 && selected[i].hdc == NULL)
            free = i;
    }
    selected[free].hdc = hdc;
    return free;
}

void *SelectObject(void *hdc, void *hObject)
{
    int slot = slotOf(hdc);
    void *previous = selected[slot].font;
    selected[slot].font = hObject;
    if (hObject == NULL)
        selected[slot].hdc = NULL;
    deselected = previous;
    return previous;
}

/* a font, handed back by SelectObject, belongs to its managed Font, which frees it; any other
   object is a bitmap from Bitmap.GetHbitmap(), libgdiplus's own copy of the bitmap, freed here */
int32_t DeleteObject(void *hObject)
{
    if (hObject != NULL && hObject == deselected)
    {
        deselected = NULL;
        return 1;
    }
    return hObject != NULL && GdipDisposeImage(hObject) == 0;
}

/* measures the first count characters of a UTF-8 string in the font selected into hdc */
static int measure(void *hdc, const char *text, int count, SIZE *size)
{
    static void *format;
    uint16_t *wide = malloc(sizeof(uint16_t) * (count + 1));
    const unsigned char *s = (const unsigned char *)text;
    RectF layout = { 0, 0, 0, 0 }, box;
    int32_t fitted, lines, length = 0, status;

    while (length < count && *s)
    {
        uint32_t c = *s++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= 0xFF >> (extra ? extra + 2 : 0);
        for (; extra > 0 && (*s & 0xC0) == 0x80; extra--)
            c = (c << 6) | (*s++ & 0x3F);
        wide[length++] = (uint16_t)c;
    }
    if (format == NULL)
        GdipCreateStringFormat(StringFormatFlagsMeasureTrailingSpaces | StringFormatFlagsNoWrap, 0, &format);
    status = GdipMeasureString(hdc, wide, length, selected[slotOf(hdc)].font, &layout, format, &box, &fitted, &lines);
    free(wide);
    size->cx = (int32_t)lroundf(box.Width);
    size->cy = (int32_t)lroundf(box.Height);
    return status == 0;
}

int32_t GetTextExtentPoint32A(void *hdc, const char *lpString, int32_t c, SIZE *lpSize)
{
    return measure(hdc, lpString, c, lpSize);
}

/* A and C are 0: B is the whole width of each character */
int32_t GetCharABCWidthsFloatA(void *hdc, uint32_t iFirst, uint32_t iLast, ABCFLOAT *lpABC)
{
    for (uint32_t ch = iFirst; ch <= iLast; ch++, lpABC++)
    {
        /* the ANSI code point, as UTF-8 for measure() */
        char text[3] = { (char)(ch < 0x80 ? ch : 0xC0 | ch >> 6), (char)(ch < 0x80 ? 0 : 0x80 | (ch & 0x3F)), 0 };
        SIZE size;
        if (!measure(hdc, text, 1, &size))
            return 0;
        lpABC->abcfA = lpABC->abcfC = 0;
        lpABC->abcfB = (float)size.cx;
    }
    return 1;
}

/* how many leading characters fit in nMaxExtent, and the size of the whole string; lpDx is not filled */
int32_t GetTextExtentExPointA(void *hdc, const char *lpszString, int32_t cchString, int32_t nMaxExtent,
                              int32_t *lpnFit, int32_t *lpDx, SIZE *lpSize)
{
    int low = 0, high = cchString;
    SIZE part;

    while (low < high)
    {
        int middle = (low + high + 1) / 2;
        if (!measure(hdc, lpszString, middle, &part))
            return 0;
        if (part.cx <= nMaxExtent)
            low = middle;
        else
            high = middle - 1;
    }
    *lpnFit = low;
    return measure(hdc, lpszString, cchString, lpSize);
}
