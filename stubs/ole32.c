/*
 * Stand-in for ole32.dll's COM class registry (Windows), so that Mono's CoCreateInstance for a
 * [ComImport] class reaches a class factory registered in this process. Only the two calls that
 * are used: CoRegisterClassObject keeps an IClassFactory for a CLSID, CoCreateInstance asks it
 * for a new object, or answers REGDB_E_CLASSNOTREG for a CLSID that nobody registered.
 */
#include <stdint.h>
#include <string.h>

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;

typedef struct IClassFactory IClassFactory;
typedef struct
{
    int32_t (*QueryInterface)(void *self, const GUID *riid, void **ppv);
    uint32_t (*AddRef)(void *self);
    uint32_t (*Release)(void *self);
    int32_t (*CreateInstance)(IClassFactory *self, void *outer, const GUID *riid, void **ppv);
    int32_t (*LockServer)(IClassFactory *self, int32_t lock);
} IClassFactoryVtbl;
struct IClassFactory { IClassFactoryVtbl *lpVtbl; };

#define MAX_CLASSES 64
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)

static const GUID IID_IClassFactory = { 0x00000001, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static struct { GUID clsid; IClassFactory *factory; } classes[MAX_CLASSES];
static int classCount;

int32_t CoRegisterClassObject(const GUID *clsid, IClassFactory *unknown, uint32_t context, uint32_t flags, uint32_t *cookie)
{
    IClassFactory *factory;
    int32_t hr;

    if (classCount == MAX_CLASSES)
        return E_OUTOFMEMORY;
    hr = unknown->lpVtbl->QueryInterface(unknown, &IID_IClassFactory, (void **)&factory);
    if (hr < 0)
        return hr;
    classes[classCount].clsid = *clsid;
    classes[classCount].factory = factory;
    *cookie = ++classCount;
    return 0;
}

int32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *riid, void **ppv)
{
    /* the newest registration of a CLSID wins */
    for (int i = classCount - 1; i >= 0; i--)
        if (memcmp(&classes[i].clsid, clsid, sizeof(GUID)) == 0)
            return classes[i].factory->lpVtbl->CreateInstance(classes[i].factory, outer, riid, ppv);
    *ppv = NULL;
    return REGDB_E_CLASSNOTREG;
}
