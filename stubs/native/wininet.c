/*
 * Stand-in for the Internet cache functions of Windows' wininet.dll. The cache is a folder,
 * $XDG_CACHE_HOME/wininet (else ~/.cache/wininet), with Content, Cookies and History: each file one
 * entry, its local file the file itself, its URL its name ("Cookie:" and "Visited:" before the
 * name of a cookie and a history entry). Errors go out through errno, as GetLastError reads them.
 * The size argument comes back as the bytes an entry takes, whether it was copied or did not fit.
 */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define NORMAL_CACHE_ENTRY 0x1
#define COOKIE_CACHE_ENTRY 0x00100000
#define URLHISTORY_CACHE_ENTRY 0x00200000
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259

typedef struct { uint32_t lo, hi; } FILETIME;
typedef struct {
    int dwStructSize; char *lpszSourceUrlName; char *lpszLocalFileName; int CacheEntryType;
    int dwUseCount, dwHitRate, dwSizeLow, dwSizeHigh;
    FILETIME LastModifiedTime, ExpireTime, LastAccessTime, LastSyncTime;
    void *lpHeaderInfo; int dwHeaderInfoSize; char *lpszFileExtension; int dwExemptDelta;
} INTERNET_CACHE_ENTRY_INFO;

static const struct { const char *folder, *prefix; int type; } kinds[] = {
    { "Content", "", NORMAL_CACHE_ENTRY },
    { "Cookies", "Cookie:", COOKIE_CACHE_ENTRY },
    { "History", "Visited:", URLHISTORY_CACHE_ENTRY },
};

typedef struct { int count, next; char **urls; } enumeration;

static void cache_folder(char *out, size_t size, int kind)
{
    const char *xdg = getenv("XDG_CACHE_HOME");
    if (xdg && *xdg) snprintf(out, size, "%s/wininet/%s", xdg, kinds[kind].folder);
    else snprintf(out, size, "%s/.cache/wininet/%s", getenv("HOME") ? getenv("HOME") : "", kinds[kind].folder);
}

/* The kind and the local file of a URL; -1 when it names no entry. */
static int locate(const char *url, char *path, size_t size)
{
    int kind = 0;
    for (int k = 1; k < 3; k++)
        if (!strncasecmp(url, kinds[k].prefix, strlen(kinds[k].prefix))) kind = k;
    const char *name = url + strlen(kinds[kind].prefix);
    if (!*name || strchr(name, '/')) return -1;
    char folder[4096];
    cache_folder(folder, sizeof folder, kind);
    snprintf(path, size, "%s/%s", folder, name);
    struct stat st;
    return stat(path, &st) == 0 && S_ISREG(st.st_mode) ? kind : -1;
}

static void list_kind(enumeration *e, int kind)
{
    char folder[4096], path[8192];
    cache_folder(folder, sizeof folder, kind);
    DIR *d = opendir(folder);
    if (!d) return;
    struct dirent *de;
    while ((de = readdir(d)) != NULL) {
        struct stat st;
        snprintf(path, sizeof path, "%s/%s", folder, de->d_name);
        if (stat(path, &st) != 0 || !S_ISREG(st.st_mode)) continue;
        e->urls = realloc(e->urls, (e->count + 1) * sizeof(char *));
        e->urls[e->count] = malloc(strlen(kinds[kind].prefix) + strlen(de->d_name) + 1);
        strcpy(e->urls[e->count], kinds[kind].prefix);
        strcat(e->urls[e->count++], de->d_name);
    }
    closedir(d);
}

/* Fills the entry of url into buffer, or says the size needed. */
static int fill(const char *url, INTERNET_CACHE_ENTRY_INFO *info, int *size)
{
    char path[8192];
    int kind = locate(url, path, sizeof path);
    if (kind < 0) { errno = ERROR_FILE_NOT_FOUND; return 0; }
    int needed = (int)(sizeof(INTERNET_CACHE_ENTRY_INFO) + strlen(url) + 1 + strlen(path) + 1);
    if (!info || *size < needed) { *size = needed; errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    struct stat st;
    stat(path, &st);
    memset(info, 0, sizeof *info);
    info->dwStructSize = sizeof *info;
    info->lpszSourceUrlName = (char *)(info + 1);
    strcpy(info->lpszSourceUrlName, url);
    info->lpszLocalFileName = info->lpszSourceUrlName + strlen(url) + 1;
    strcpy(info->lpszLocalFileName, path);
    info->CacheEntryType = kinds[kind].type;
    info->dwSizeLow = (int)(st.st_size & 0xFFFFFFFF);
    info->dwSizeHigh = (int)((uint64_t)st.st_size >> 32);
    *size = needed;
    return 1;
}

static int next(enumeration *e, INTERNET_CACHE_ENTRY_INFO *info, int *size)
{
    while (e->next < e->count) {
        if (fill(e->urls[e->next], info, size)) { e->next++; return 1; }
        if (errno == ERROR_INSUFFICIENT_BUFFER) return 0;
        e->next++; /* removed since the search began */
    }
    errno = ERROR_NO_MORE_ITEMS;
    return 0;
}

int FindCloseUrlCache(void *handle)
{
    enumeration *e = handle;
    if (!e) return 0;
    for (int i = 0; i < e->count; i++) free(e->urls[i]);
    free(e->urls);
    free(e);
    return 1;
}

/* A null pattern enumerates content and cookies; "visited:" the history. */
void *FindFirstUrlCacheEntry(const char *pattern, INTERNET_CACHE_ENTRY_INFO *info, int *size)
{
    enumeration *e = calloc(1, sizeof *e);
    if (!pattern || !*pattern) { list_kind(e, 0); list_kind(e, 1); }
    else if (!strcasecmp(pattern, "visited:")) list_kind(e, 2);
    if (next(e, info, size)) return e;
    int error = errno;
    FindCloseUrlCache(e);
    errno = error;
    return NULL;
}

int FindNextUrlCacheEntry(void *handle, INTERNET_CACHE_ENTRY_INFO *info, int *size)
{
    if (!handle) { errno = ERROR_NO_MORE_ITEMS; return 0; }
    return next(handle, info, size);
}

int GetUrlCacheEntryInfo(const char *url, INTERNET_CACHE_ENTRY_INFO *info, int *size)
{
    return url ? fill(url, info, size) : 0;
}

int DeleteUrlCacheEntry(const char *url)
{
    char path[8192];
    if (!url || locate(url, path, sizeof path) < 0) { errno = ERROR_FILE_NOT_FOUND; return 0; }
    return remove(path) == 0;
}
