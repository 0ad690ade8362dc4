/* Stand-in for Windows' shlwapi.dll, built as libshlwapi.so, which Mono loads for DllImport("shlwapi.dll"):
   SHCreateStreamOnFile, which DvdBurner calls to hand the ISO image that mkisofs made to the burner, opens the
   file for reading as a COM IStream (Read, Seek and Stat; the other members answer E_NOTIMPL). */
#define _FILE_OFFSET_BITS 64
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((int32_t)0x80004001)
#define E_FAIL ((int32_t)0x80004005)
#define STG_E_FILENOTFOUND ((int32_t)0x80030002)

typedef struct { uint32_t low, high; } FileTime;
typedef struct
{
    uint16_t *name;
    uint32_t type;
    int64_t size;
    FileTime mtime, ctime, atime;
    uint32_t mode, locks;
    uint8_t clsid[16];
    uint32_t stateBits, reserved;
} StatStg;

typedef struct FileStream FileStream;
typedef struct { void *members[14]; } StreamVtbl;
struct FileStream { const StreamVtbl *vtbl; int refs; FILE *file; };

static int32_t QueryInterface(FileStream *s, const void *iid, void **out) { *out = s; s->refs++; return S_OK; }
static uint32_t AddRef(FileStream *s) { return ++s->refs; }

static uint32_t Release(FileStream *s)
{
    int refs = --s->refs;
    if (refs == 0)
    {
        fclose(s->file);
        free(s);
    }
    return refs;
}

static int32_t Read(FileStream *s, void *buffer, uint32_t count, uint32_t *read)
{
    size_t n = fread(buffer, 1, count, s->file);
    if (read) *read = (uint32_t)n;
    return n < count ? S_FALSE : S_OK;
}

static int32_t Seek(FileStream *s, int64_t move, uint32_t origin, uint64_t *position)
{
    if (fseeko(s->file, move, origin == 0 ? SEEK_SET : origin == 1 ? SEEK_CUR : SEEK_END) != 0) return E_FAIL;
    if (position) *position = (uint64_t)ftello(s->file);
    return S_OK;
}

static int32_t Stat(FileStream *s, StatStg *stat, uint32_t flag)
{
    struct stat st;
    if (fstat(fileno(s->file), &st) != 0) return E_FAIL;
    memset(stat, 0, sizeof *stat);
    stat->type = 2; /* STGTY_STREAM */
    stat->size = st.st_size;
    return S_OK;
}

static int32_t NotImplemented(void) { return E_NOTIMPL; }

/* IUnknown, then ISequentialStream's Read and Write, then IStream's Seek, SetSize, CopyTo, Commit, Revert,
   LockRegion, UnlockRegion, Stat and Clone. */
static const StreamVtbl streamVtbl = { {
    QueryInterface, AddRef, Release, Read, NotImplemented, Seek, NotImplemented, NotImplemented,
    NotImplemented, NotImplemented, NotImplemented, NotImplemented, Stat, NotImplemented } };

int32_t SHCreateStreamOnFile(const uint16_t *path, uint32_t mode, FileStream **stream)
{
    /* The UTF-16 path as UTF-8. */
    char name[4096];
    size_t n = 0;
    for (; *path && n < sizeof name - 4; path++)
    {
        uint32_t c = *path;
        if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++path - 0xDC00);
        }
        if (c < 0x80) name[n++] = (char)c;
        else if (c < 0x800) { name[n++] = (char)(0xC0 | c >> 6); name[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { name[n++] = (char)(0xE0 | c >> 12); name[n++] = (char)(0x80 | (c >> 6 & 0x3F)); name[n++] = (char)(0x80 | (c & 0x3F)); }
        else { name[n++] = (char)(0xF0 | c >> 18); name[n++] = (char)(0x80 | (c >> 12 & 0x3F)); name[n++] = (char)(0x80 | (c >> 6 & 0x3F)); name[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    name[n] = 0;

    FILE *file = fopen(name, "rb");
    if (!file) return STG_E_FILENOTFOUND;
    FileStream *s = calloc(1, sizeof *s);
    s->vtbl = &streamVtbl;
    s->refs = 1;
    s->file = file;
    *stream = s;
    return S_OK;
}
