/*
 * Stand-in for the Recycle Bin functions of Windows' shell32.dll, over the freedesktop Trash:
 * $XDG_DATA_HOME/Trash (else ~/.local/share/Trash), its files/ and info/ folders. As in Windows'
 * headers, SHQUERYRBINFO is packed in a 32-bit process and naturally aligned (24 bytes) in a 64-bit one.
 */
#define _XOPEN_SOURCE 700
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <sys/stat.h>

#ifndef __LP64__
#pragma pack(push, 1)
#endif
typedef struct { int32_t cbSize; int64_t i64Size; int64_t i64NumItems; } SHQUERYBININFO;
#ifndef __LP64__
#pragma pack(pop)
#endif
#define E_INVALIDARG ((int)0x80070057)

static __thread int64_t total;

static void trash_folder(char *out, size_t size, const char *sub)
{
    const char *xdg = getenv("XDG_DATA_HOME");
    if (xdg && *xdg) snprintf(out, size, "%s/Trash/%s", xdg, sub);
    else snprintf(out, size, "%s/.local/share/Trash/%s", getenv("HOME") ? getenv("HOME") : "", sub);
}

static int add_size(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    if (flag == FTW_F) total += st->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    if (ftw->level > 0) remove(path);
    return 0;
}

/* The size and item count of the whole Trash; the root path is not looked at. A cbSize other than
 * the structure's size is refused, and nothing is written. */
int SHQueryRecycleBin(const char *root, SHQUERYBININFO *info)
{
    if (info->cbSize != (int32_t)sizeof *info) return E_INVALIDARG;
    char files[4096];
    trash_folder(files, sizeof files, "files");
    int64_t items = 0;
    DIR *d = opendir(files);
    if (d) {
        struct dirent *e;
        while ((e = readdir(d)) != NULL)
            if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) items++;
        closedir(d);
    }
    total = 0;
    nftw(files, add_size, 16, FTW_PHYS);
    info->i64Size = total;
    info->i64NumItems = items;
    return 0;
}

int SHEmptyRecycleBin(void *hwnd, const char *root, unsigned int flags)
{
    char folder[4096];
    trash_folder(folder, sizeof folder, "files");
    nftw(folder, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    trash_folder(folder, sizeof folder, "info");
    nftw(folder, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    return 0;
}
