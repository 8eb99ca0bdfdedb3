/*
 * Stand-in for the parts of Windows' kernel32.dll that ePerformance imports, doing the Linux
 * equivalent: memory status from /proc/meminfo, process snapshots over /proc. Linux can't trim
 * another process's working set, so SetProcessWorkingSetSize reports success.
 */
#include <ctype.h>
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

typedef struct { uint32_t dwLength, dwMemoryLoad, dwTotalPhys, dwAvailPhys, dwTotalPageFile,
                 dwAvailPageFile, dwTotalVirtual, dwAvailVirtual; } MEMORY_INFO;
typedef struct { uint32_t dwLength, dwMemoryLoad; uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile,
                 ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual; } MEMORYSTATUSEX;
typedef struct { uint32_t dwSize, cntUsage, th32ProcessID; void *th32DefaultHeapID; uint32_t th32ModuleID,
                 cntThreads, th32ParentProcessID; int32_t pcPriClassBase; uint32_t dwFlags; char szExeFile[]; } PROCESSENTRY32;

/* Handles: 1..MAX_HANDLES index a table; a snapshot holds its pids, a process handle its pid. */
#define MAX_HANDLES 4096
typedef struct { int used; int count; int next; uint32_t *pids; } handle_t;
static handle_t handles[MAX_HANDLES + 1];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void *new_handle(uint32_t *pids, int count)
{
    pthread_mutex_lock(&lock);
    for (intptr_t i = 1; i <= MAX_HANDLES; i++)
        if (!handles[i].used) {
            handles[i].used = 1; handles[i].count = count; handles[i].next = 0; handles[i].pids = pids;
            pthread_mutex_unlock(&lock);
            return (void *)i;
        }
    pthread_mutex_unlock(&lock);
    free(pids);
    return NULL;
}

static handle_t *get_handle(void *h)
{
    intptr_t i = (intptr_t)h;
    return (i >= 1 && i <= MAX_HANDLES && handles[i].used) ? &handles[i] : NULL;
}

static void read_meminfo(uint64_t *total, uint64_t *avail, uint64_t *swap_total, uint64_t *swap_free)
{
    char name[64]; unsigned long long kb;
    *total = *avail = *swap_total = *swap_free = 0;
    FILE *f = fopen("/proc/meminfo", "r");
    if (!f) return;
    while (fscanf(f, "%63s %llu kB\n", name, &kb) == 2) {
        if (!strcmp(name, "MemTotal:")) *total = kb * 1024;
        else if (!strcmp(name, "MemAvailable:")) *avail = kb * 1024;
        else if (!strcmp(name, "SwapTotal:")) *swap_total = kb * 1024;
        else if (!strcmp(name, "SwapFree:")) *swap_free = kb * 1024;
    }
    fclose(f);
}

int GlobalMemoryStatusEx(MEMORYSTATUSEX *m)
{
    uint64_t total, avail, swap_total, swap_free;
    read_meminfo(&total, &avail, &swap_total, &swap_free);
    if (total == 0) return 0;
    m->dwMemoryLoad = (uint32_t)((total - avail) * 100 / total);
    m->ullTotalPhys = total;
    m->ullAvailPhys = avail;
    m->ullTotalPageFile = total + swap_total;
    m->ullAvailPageFile = avail + swap_free;
    m->ullTotalVirtual = (uint64_t)1 << 47;
    m->ullAvailVirtual = m->ullTotalVirtual;
    m->ullAvailExtendedVirtual = 0;
    return 1;
}

/* The 32-bit figures saturate at 4 GB - 1, as on Windows. */
void GlobalMemoryStatus(MEMORY_INFO *m)
{
    MEMORYSTATUSEX x;
    if (!GlobalMemoryStatusEx(&x)) return;
#define CAP(v) ((v) > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t)(v))
    m->dwLength = sizeof(MEMORY_INFO);
    m->dwMemoryLoad = x.dwMemoryLoad;
    m->dwTotalPhys = CAP(x.ullTotalPhys);
    m->dwAvailPhys = CAP(x.ullAvailPhys);
    m->dwTotalPageFile = CAP(x.ullTotalPageFile);
    m->dwAvailPageFile = CAP(x.ullAvailPageFile);
    m->dwTotalVirtual = CAP(x.ullTotalVirtual);
    m->dwAvailVirtual = CAP(x.ullAvailVirtual);
}

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t pid)
{
    DIR *d = opendir("/proc");
    if (!d) return NULL;
    int count = 0, cap = 256;
    uint32_t *pids = malloc(cap * sizeof(uint32_t));
    struct dirent *e;
    while ((e = readdir(d)) != NULL) {
        if (!isdigit((unsigned char)e->d_name[0])) continue;
        if (count == cap) pids = realloc(pids, (cap *= 2) * sizeof(uint32_t));
        pids[count++] = (uint32_t)strtoul(e->d_name, NULL, 10);
    }
    closedir(d);
    return new_handle(pids, count);
}

static int fill_entry(uint32_t pid, PROCESSENTRY32 *p)
{
    char path[64], line[256], name[256] = "";
    uint32_t ppid = 0, threads = 0;
    snprintf(path, sizeof path, "/proc/%u/status", pid);
    FILE *f = fopen(path, "r");
    if (f) {
        while (fgets(line, sizeof line, f)) {
            if (!strncmp(line, "Name:", 5)) sscanf(line + 5, " %255[^\n]", name);
            else if (!strncmp(line, "PPid:", 5)) ppid = (uint32_t)strtoul(line + 5, NULL, 10);
            else if (!strncmp(line, "Threads:", 8)) threads = (uint32_t)strtoul(line + 8, NULL, 10);
        }
        fclose(f);
    }
    p->cntUsage = 0; p->th32ProcessID = pid; p->th32DefaultHeapID = NULL; p->th32ModuleID = 0;
    p->cntThreads = threads; p->th32ParentProcessID = ppid; p->pcPriClassBase = 8; p->dwFlags = 0;
    size_t room = p->dwSize > sizeof(PROCESSENTRY32) ? p->dwSize - sizeof(PROCESSENTRY32) : 0;
    if (room >= 520) { /* a wide-character name */
        uint16_t *w = (uint16_t *)p->szExeFile; size_t i;
        for (i = 0; name[i] && i < 259; i++) w[i] = (unsigned char)name[i];
        w[i] = 0;
    } else if (room > 0) {
        strncpy(p->szExeFile, name, room - 1);
        p->szExeFile[room - 1] = 0;
    }
    return 1;
}

static int next_entry(void *snapshot, PROCESSENTRY32 *p, int first)
{
    handle_t *h = get_handle(snapshot);
    if (!h || !h->pids) return 0;
    if (first) h->next = 0;
    if (h->next >= h->count) return 0;
    return fill_entry(h->pids[h->next++], p);
}

int Process32First(void *snapshot, PROCESSENTRY32 *p) { return next_entry(snapshot, p, 1); }
int Process32Next(void *snapshot, PROCESSENTRY32 *p) { return next_entry(snapshot, p, 0); }

void *OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
    char path[64];
    snprintf(path, sizeof path, "/proc/%u", pid);
    DIR *d = opendir(path);
    if (!d) return NULL;
    closedir(d);
    return new_handle(NULL, (int)pid);
}

int CloseHandle(void *h)
{
    pthread_mutex_lock(&lock);
    handle_t *x = get_handle(h);
    if (x) { free(x->pids); x->pids = NULL; x->used = 0; }
    pthread_mutex_unlock(&lock);
    return x != NULL;
}

int SetProcessWorkingSetSize(void *process, int min, int max)
{
    return process == (void *)-1 || get_handle(process) != NULL;
}

void *GetCurrentProcess(void) { return (void *)-1; }

/* True for a 32-bit process on a 64-bit kernel. */
int IsWow64Process(void *process, int *wow64)
{
    struct utsname u;
    *wow64 = sizeof(void *) == 4 && uname(&u) == 0 && strstr(u.machine, "64") != NULL;
    return 1;
}
