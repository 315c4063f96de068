/* Stand-in for ST's STDFUFiles.dll from the STM32 DFU pack, a Windows DLL that can't be had here:
   the six functions HexToDFUHelper calls. An image is read from an Intel HEX file and written into
   a DfuSe file as UM0391 lays it out. Every function returns 0x12340000 on success. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NO_ERROR 0x12340000u
#define FAILED (NO_ERROR + 1)

typedef struct { unsigned address, size; unsigned char *data; } element;
typedef struct { unsigned char alternate; unsigned named; char name[255]; unsigned count; element *elements; } image;
typedef struct { FILE *file; unsigned vid, pid, bcd, targets; size_t length; unsigned char *bytes; } dfufile;

static void put(dfufile *d, const void *p, size_t n)
{
    d->bytes = realloc(d->bytes, d->length + n);
    memcpy(d->bytes + d->length, p, n);
    d->length += n;
}

static void put32(dfufile *d, unsigned v)
{
    unsigned char b[4] = { v, v >> 8, v >> 16, v >> 24 };
    put(d, b, 4);
}

static int hexbyte(const char *s)
{
    char t[3] = { s[0], s[1], 0 };
    return isxdigit((unsigned char)t[0]) && isxdigit((unsigned char)t[1]) ? (int)strtol(t, NULL, 16) : -1;
}

unsigned STDFUFILES_DestroyImage(image **phImage)
{
    unsigned i;
    if (!phImage || !*phImage)
        return FAILED;
    for (i = 0; i < (*phImage)->count; i++)
        free((*phImage)->elements[i].data);
    free((*phImage)->elements);
    free(*phImage);
    *phImage = NULL;
    return NO_ERROR;
}

/* Reads records 00 (data), 01 (end of file), 02 and 04 (segment and linear base address); each run
   of contiguous addresses becomes one element. */
unsigned STDFUFILES_ImageFromFile(const char *path, image **phImage, unsigned char alternate)
{
    char line[600];
    unsigned char b[256 + 5];
    unsigned base = 0;
    FILE *f = path && phImage ? fopen(path, "r") : NULL;
    image *img;

    if (!f)
        return FAILED;
    img = calloc(1, sizeof *img);
    img->alternate = alternate;
    while (fgets(line, sizeof line, f))
    {
        size_t len = strcspn(line, "\r\n"), n, i;
        unsigned char sum = 0;
        int v = 0;

        if (len == 0)
            continue;
        n = (len - 1) / 2;
        for (i = 0; i < n && i < sizeof b && (v = hexbyte(line + 1 + 2 * i)) >= 0; i++)
            sum += b[i] = (unsigned char)v;
        if (line[0] != ':' || len % 2 == 0 || n < 5 || v < 0 || b[0] + 5u != n || sum != 0)
        {
            fclose(f);
            STDFUFILES_DestroyImage(&img);
            return FAILED;
        }
        if (b[3] == 1)
            break;
        if (b[3] == 2 || b[3] == 4)
            base = (b[4] << 8 | b[5]) << (b[3] == 2 ? 4 : 16);
        else if (b[3] == 0)
        {
            unsigned address = base + (b[1] << 8 | b[2]);
            element *e = img->count ? &img->elements[img->count - 1] : NULL;
            if (!e || e->address + e->size != address)
            {
                img->elements = realloc(img->elements, ++img->count * sizeof *e);
                e = &img->elements[img->count - 1];
                e->address = address;
                e->size = 0;
                e->data = NULL;
            }
            e->data = realloc(e->data, e->size + b[0]);
            memcpy(e->data + e->size, b + 4, b[0]);
            e->size += b[0];
        }
    }
    fclose(f);
    *phImage = img;
    return NO_ERROR;
}

unsigned STDFUFILES_SetImageName(image *hImage, const char *name)
{
    if (!hImage || !name)
        return FAILED;
    strncpy(hImage->name, name, sizeof hImage->name - 1);
    hImage->named = 1;
    return NO_ERROR;
}

unsigned STDFUFILES_CreateNewDFUFile(const char *path, dfufile **phFile, unsigned vid, unsigned pid, unsigned bcd)
{
    FILE *f = path && phFile ? fopen(path, "wb") : NULL;

    if (!f)
        return FAILED;
    *phFile = calloc(1, sizeof **phFile);
    (*phFile)->file = f;
    (*phFile)->vid = vid;
    (*phFile)->pid = pid;
    (*phFile)->bcd = bcd;
    /* The prefix's image size and target count are filled in when the file is closed. */
    put(*phFile, "DfuSe\1\0\0\0\0\0", 11);
    return NO_ERROR;
}

unsigned STDFUFILES_AppendImageToDFUFile(dfufile *hFile, image *hImage)
{
    unsigned i, size = 0;

    if (!hFile || !hImage)
        return FAILED;
    for (i = 0; i < hImage->count; i++)
        size += 8 + hImage->elements[i].size;
    put(hFile, "Target", 6);
    put(hFile, &hImage->alternate, 1);
    put32(hFile, hImage->named);
    put(hFile, hImage->name, sizeof hImage->name);
    put32(hFile, size);
    put32(hFile, hImage->count);
    for (i = 0; i < hImage->count; i++)
    {
        put32(hFile, hImage->elements[i].address);
        put32(hFile, hImage->elements[i].size);
        put(hFile, hImage->elements[i].data, hImage->elements[i].size);
    }
    hFile->targets++;
    return NO_ERROR;
}

/* Writes the suffix, whose CRC-32 (no final xor) covers every byte before it, then the file. */
unsigned STDFUFILES_CloseDFUFile(dfufile *hFile)
{
    unsigned crc = 0xFFFFFFFFu, i, k, ok;

    if (!hFile)
        return FAILED;
    unsigned char prefix[] = { hFile->length, hFile->length >> 8, hFile->length >> 16, hFile->length >> 24, hFile->targets };
    unsigned char suffix[] = { hFile->bcd, hFile->bcd >> 8, hFile->pid, hFile->pid >> 8, hFile->vid, hFile->vid >> 8, 0x1A, 0x01, 'U', 'F', 'D', 16 };
    memcpy(hFile->bytes + 6, prefix, sizeof prefix);
    put(hFile, suffix, sizeof suffix);
    for (i = 0; i < hFile->length; i++)
        for (crc ^= hFile->bytes[i], k = 0; k < 8; k++)
            crc = crc >> 1 ^ (0xEDB88320u & -(crc & 1));
    put32(hFile, crc);
    ok = fwrite(hFile->bytes, 1, hFile->length, hFile->file) == hFile->length;
    ok = fclose(hFile->file) == 0 && ok;
    free(hFile->bytes);
    free(hFile);
    return ok ? NO_ERROR : FAILED;
}
