/* Stand-in for the Windows kernel32 functions that the program calls (the Windows API is the host's, which this
   machine lacks), done with Linux's own means: the performance counter from the monotonic clock, INI files read
   and written for real, LoadLibrary/GetProcAddress/FreeLibrary through dlopen/dlsym/dlclose, SetDllDirectory
   keeping the path that LoadLibrary then also searches.
   Strings come as UTF-8 (Mono's marshalling of ANSI strings). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <ctype.h>

#define API __attribute__((visibility("default")))

API int QueryPerformanceFrequency(int64_t *frequency) { *frequency = 1000000000LL; return 1; }

API int QueryPerformanceCounter(int64_t *count)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    *count = (int64_t)t.tv_sec * 1000000000LL + t.tv_nsec;
    return 1;
}

/* ---- INI files: one line each; "[section]" opens a section, "key=value" an entry; names compare without case ---- */

typedef struct { char **lines; int count; } ini_t;

static void ini_read(const char *path, ini_t *ini)
{
    ini->lines = NULL; ini->count = 0;
    FILE *f = fopen(path, "r");
    if (!f) return;
    char *line = NULL; size_t cap = 0; ssize_t n;
    while ((n = getline(&line, &cap, f)) >= 0) {
        while (n > 0 && (line[n - 1] == '\n' || line[n - 1] == '\r')) line[--n] = 0;
        ini->lines = realloc(ini->lines, sizeof(char *) * (ini->count + 1));
        ini->lines[ini->count++] = strdup(line);
    }
    free(line);
    fclose(f);
}

static int ini_write(const char *path, ini_t *ini)
{
    FILE *f = fopen(path, "w");
    if (!f) return 0;
    for (int i = 0; i < ini->count; i++) fprintf(f, "%s\r\n", ini->lines[i]);
    return fclose(f) == 0;
}

static void ini_free(ini_t *ini)
{
    for (int i = 0; i < ini->count; i++) free(ini->lines[i]);
    free(ini->lines);
}

static const char *trim_start(const char *s) { while (*s == ' ' || *s == '\t') s++; return s; }

/* The section name of a "[name]" line (into buf), or 0 if the line is no section header. */
static int section_of(const char *line, char *buf, size_t size)
{
    line = trim_start(line);
    if (*line != '[') return 0;
    const char *end = strchr(line, ']');
    if (!end) return 0;
    size_t n = (size_t)(end - line - 1);
    if (n >= size) n = size - 1;
    memcpy(buf, line + 1, n); buf[n] = 0;
    return 1;
}

/* The key of a "key=value" line (into buf, trimmed) and a pointer to its value, or NULL. */
static const char *entry_of(const char *line, char *buf, size_t size)
{
    line = trim_start(line);
    if (*line == ';' || *line == '[') return NULL;
    const char *eq = strchr(line, '=');
    if (!eq) return NULL;
    size_t n = (size_t)(eq - line);
    while (n > 0 && (line[n - 1] == ' ' || line[n - 1] == '\t')) n--;
    if (n >= size) n = size - 1;
    memcpy(buf, line, n); buf[n] = 0;
    return trim_start(eq + 1);
}

/* Index range [*first, *end) of the lines of a section (after its header); the header's index, or -1. */
static int find_section(ini_t *ini, const char *section, int *first, int *end)
{
    char name[1024];
    int header = -1;
    for (int i = 0; i < ini->count; i++) {
        if (section_of(ini->lines[i], name, sizeof name)) {
            if (header >= 0) { *end = i; return header; }
            if (strcasecmp(name, section) == 0) { header = i; *first = i + 1; }
        }
    }
    if (header >= 0) *end = ini->count;
    return header;
}

static void ini_remove(ini_t *ini, int from, int to)
{
    for (int i = from; i < to; i++) free(ini->lines[i]);
    memmove(ini->lines + from, ini->lines + to, sizeof(char *) * (ini->count - to));
    ini->count -= to - from;
}

static void ini_insert(ini_t *ini, int at, char *line)
{
    ini->lines = realloc(ini->lines, sizeof(char *) * (ini->count + 1));
    memmove(ini->lines + at + 1, ini->lines + at, sizeof(char *) * (ini->count - at));
    ini->lines[at] = line;
    ini->count++;
}

/* Copies a list of NUL-terminated strings (items) into buffer, ending with a second NUL; the count of characters
   copied without the final NUL, or size - 2 when the list was cut, as Windows does. */
static int copy_list(char *buffer, int size, char **items, int count)
{
    if (size <= 0) return 0;
    int pos = 0;
    for (int i = 0; i < count; i++) {
        int n = (int)strlen(items[i]);
        if (pos + n + 2 > size) {
            int room = size - 2 - pos;
            if (room > 0) { memcpy(buffer + pos, items[i], room); pos += room; }
            if (size >= 2) { buffer[size - 2] = 0; buffer[size - 1] = 0; return size - 2; }
            buffer[0] = 0; return 0;
        }
        memcpy(buffer + pos, items[i], n + 1);
        pos += n + 1;
    }
    buffer[pos] = 0;
    if (pos == 0 && size > 1) buffer[1] = 0;
    return pos;
}

API int64_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (!section || !path) return 0;
    ini_t ini; ini_read(path, &ini);
    int first = 0, end = 0;
    int header = find_section(&ini, section, &first, &end);
    char name[1024];
    if (!key) {                                   /* a null key deletes the whole section */
        if (header >= 0) ini_remove(&ini, header, end);
    } else {
        int found = -1;
        if (header >= 0)
            for (int i = first; i < end; i++)
                if (entry_of(ini.lines[i], name, sizeof name) && strcasecmp(name, key) == 0) { found = i; break; }
        if (!value) {                             /* a null value deletes the key */
            if (found >= 0) ini_remove(&ini, found, found + 1);
        } else {
            char *line = malloc(strlen(key) + strlen(value) + 2);
            sprintf(line, "%s=%s", key, value);
            if (found >= 0) { free(ini.lines[found]); ini.lines[found] = line; }
            else {
                if (header < 0) {
                    char *h = malloc(strlen(section) + 3);
                    sprintf(h, "[%s]", section);
                    ini_insert(&ini, ini.count, h);
                    end = ini.count;
                }
                while (end > 0 && header >= 0 && end > first && trim_start(ini.lines[end - 1])[0] == 0) end--;
                ini_insert(&ini, end, line);
            }
        }
    }
    int ok = ini_write(path, &ini);
    ini_free(&ini);
    return ok;
}

API int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size,
                                const char *path)
{
    ini_t ini; ini_read(path ? path : "", &ini);
    char name[1024];
    int result;
    ini_t list = { NULL, 0 };
    if (!section) {                               /* all section names */
        for (int i = 0; i < ini.count; i++)
            if (section_of(ini.lines[i], name, sizeof name))
                ini_insert(&list, list.count, strdup(name));
        result = copy_list(buffer, size, list.lines, list.count);
    } else {
        int first = 0, end = 0;
        int header = find_section(&ini, section, &first, &end);
        if (!key) {                               /* all key names of the section */
            if (header >= 0)
                for (int i = first; i < end; i++)
                    if (entry_of(ini.lines[i], name, sizeof name))
                        ini_insert(&list, list.count, strdup(name));
            result = copy_list(buffer, size, list.lines, list.count);
        } else {
            const char *value = def ? def : "";
            if (header >= 0)
                for (int i = first; i < end; i++) {
                    const char *v = entry_of(ini.lines[i], name, sizeof name);
                    if (v && strcasecmp(name, key) == 0) { value = v; break; }
                }
            int n = (int)strlen(value);
            if (size <= 0) result = 0;
            else {
                if (n > size - 1) n = size - 1;
                memcpy(buffer, value, n); buffer[n] = 0;
                result = n;
            }
        }
    }
    ini_free(&list);
    ini_free(&ini);
    return result;
}

API int GetPrivateProfileSection(const char *section, char *buffer, int size, const char *path)
{
    ini_t ini; ini_read(path ? path : "", &ini);
    char name[1024];
    ini_t list = { NULL, 0 };
    int first = 0, end = 0;
    if (section && find_section(&ini, section, &first, &end) >= 0)
        for (int i = first; i < end; i++)
            if (entry_of(ini.lines[i], name, sizeof name))
                ini_insert(&list, list.count, strdup(trim_start(ini.lines[i])));
    int result = copy_list(buffer, size, list.lines, list.count);
    ini_free(&list);
    ini_free(&ini);
    return result;
}

/* ---- libraries ---- */

static char dll_directory[4096];

API int SetDllDirectory(const char *path)
{
    if (!path) dll_directory[0] = 0;
    else { strncpy(dll_directory, path, sizeof dll_directory - 1); dll_directory[sizeof dll_directory - 1] = 0; }
    return 1;
}

API void *LoadLibrary(const char *name)
{
    if (!name) return NULL;
    void *h = dlopen(name, RTLD_LAZY);
    if (!h && dll_directory[0] && !strchr(name, '/')) {
        char path[8192];
        snprintf(path, sizeof path, "%s/%s", dll_directory, name);
        h = dlopen(path, RTLD_LAZY);
    }
    return h;
}

API void *GetProcAddress(void *module, const char *name) { return module && name ? dlsym(module, name) : NULL; }

API int FreeLibrary(void *module) { return module && dlclose(module) == 0; }
