/*
 * Stand-in for dibapi.dll (Windows): BitmapToDIB copies a bitmap into a packed DIB, a
 * BITMAPINFOHEADER followed by 32-bit bottom-up pixel rows, and hands back a small integer handle
 * (the caller passes it on as an int); DestroyDIB frees it; GlobalLock gives the engine the DIB's
 * memory, as a Windows engine locks the HGLOBAL it is given. Under Mono the HBITMAP that
 * Bitmap.GetHbitmap() returns is a libgdiplus bitmap, read here through libgdiplus.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    uint32_t biSize;
    int32_t biWidth, biHeight;
    uint16_t biPlanes, biBitCount;
    uint32_t biCompression, biSizeImage;
    int32_t biXPelsPerMeter, biYPelsPerMeter;
    uint32_t biClrUsed, biClrImportant;
} BITMAPINFOHEADER;

/* libgdiplus's BitmapData goes on past GDI+'s fields (palette, properties, resolution, ...) */
typedef struct { uint32_t Width, Height; int32_t Stride; int32_t PixelFormat; void *Scan0; uintptr_t Reserved; char rest[256]; } BitmapData;

typedef struct { int32_t X, Y, Width, Height; } GpRect;

int GdipGetImageWidth(void *image, uint32_t *width);
int GdipGetImageHeight(void *image, uint32_t *height);
int GdipBitmapLockBits(void *bitmap, const GpRect *rect, uint32_t flags, int32_t format, BitmapData *data);
int GdipBitmapUnlockBits(void *bitmap, BitmapData *data);

#define ImageLockModeRead 1
#define PixelFormat32bppARGB 0x0026200A
#define MAX_DIBS 256

static unsigned char *dibs[MAX_DIBS];

void *BitmapToDIB(void *hBitmap, void *hPalette)
{
    BitmapData data;
    BITMAPINFOHEADER *header;
    GpRect rect = { 0, 0, 0, 0 };
    int slot;

    for (slot = 0; slot < MAX_DIBS && dibs[slot] != NULL; slot++)
        ;
    GdipGetImageWidth(hBitmap, (uint32_t *)&rect.Width);
    GdipGetImageHeight(hBitmap, (uint32_t *)&rect.Height);
    if (slot == MAX_DIBS || GdipBitmapLockBits(hBitmap, &rect, ImageLockModeRead, PixelFormat32bppARGB, &data) != 0)
        return NULL;

    dibs[slot] = calloc(1, sizeof(BITMAPINFOHEADER) + (size_t)data.Width * data.Height * 4);
    header = (BITMAPINFOHEADER *)dibs[slot];
    header->biSize = sizeof(BITMAPINFOHEADER);
    header->biWidth = data.Width;
    header->biHeight = data.Height;
    header->biPlanes = 1;
    header->biBitCount = 32;
    header->biSizeImage = data.Width * data.Height * 4;
    for (uint32_t y = 0; y < data.Height; y++)
        memcpy(dibs[slot] + sizeof(BITMAPINFOHEADER) + (size_t)(data.Height - 1 - y) * data.Width * 4,
               (unsigned char *)data.Scan0 + (size_t)y * data.Stride, (size_t)data.Width * 4);
    GdipBitmapUnlockBits(hBitmap, &data);
    return (void *)(intptr_t)(slot + 1);
}

void DestroyDIB(void *hDIB)
{
    intptr_t slot = (intptr_t)hDIB - 1;
    if (slot >= 0 && slot < MAX_DIBS)
    {
        free(dibs[slot]);
        dibs[slot] = NULL;
    }
}

void *GlobalLock(void *hMem)
{
    intptr_t slot = (intptr_t)hMem - 1;
    return (slot >= 0 && slot < MAX_DIBS) ? dibs[slot] : NULL;
}
