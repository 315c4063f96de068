/* Stand-in for ST's STDFUFiles.dll from the STM32 DFU pack, a Windows DLL that can't be had here:
   the six functions HexToDFUHelper calls. An image is read from an Intel HEX file and written into
   a DfuSe file as UM0391 lays it out. Every function returns 0x12340000 on success. */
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

unsigned STDFUFILES_DestroyImage(image **phImage)
{
    if (!*phImage)
        return FAILED;
    while ((*phImage)->count)
        free((*phImage)->elements[--(*phImage)->count].data);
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
    unsigned char b[261];
    unsigned base = 0, n, sum;
    FILE *f = fopen(path, "r");
    image *img = calloc(1, sizeof *img);

    img->alternate = alternate;
    while (f && fgets(line, sizeof line, f))
    {
        size_t len = strcspn(line, "\r\n");
        if (len == 0)
            continue;
        for (n = 0, sum = 0; n < sizeof b && 2 * n + 1 < len && sscanf(line + 1 + 2 * n, "%2hhx", &b[n]) == 1; n++)
            sum += b[n];
        if (line[0] != ':' || 2 * n + 1 != len || n < 5 || b[0] + 5u != n || sum % 256)
        {
            /* not a valid record: the image is not read */
            fclose(f);
            f = NULL;
            break;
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
                e = memset(&img->elements[img->count - 1], 0, sizeof *e);
                e->address = address;
            }
            e->data = realloc(e->data, e->size + b[0]);
            memcpy(e->data + e->size, b + 4, b[0]);
            e->size += b[0];
        }
    }
    if (f)
        fclose(f);
    else
        STDFUFILES_DestroyImage(&img);
    *phImage = img;
    return img ? NO_ERROR : FAILED;
}

unsigned STDFUFILES_SetImageName(image *hImage, const char *name)
{
    if (!hImage)
        return FAILED;
    strncpy(hImage->name, name, sizeof hImage->name - 1);
    hImage->named = 1;
    return NO_ERROR;
}

unsigned STDFUFILES_CreateNewDFUFile(const char *path, dfufile **phFile, unsigned vid, unsigned pid, unsigned bcd)
{
    FILE *f = fopen(path, "wb");

    if (!f)
        return FAILED;
    *phFile = calloc(1, sizeof **phFile);
    **phFile = (dfufile){ f, vid, pid, bcd };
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
