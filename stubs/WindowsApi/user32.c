/* Stand-in for the Windows user32 functions that the program calls (the Windows API is the host's, which this
   machine lacks). The window-manager calls answer as a Windows desktop with no other program would: no foreground
   window of another process, messages to unknown windows refused, a broadcast reaches nobody; registered window
   messages are numbered as Windows numbers them (0xC000 up, the same number for the same name). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define API __attribute__((visibility("default")))
#define HWND_BROADCAST ((intptr_t)0xffff)

static char **registered;
static int registered_count;

API int RegisterWindowMessage(const char *name)
{
    if (!name || !*name) return 0;
    for (int i = 0; i < registered_count; i++)
        if (strcasecmp(registered[i], name) == 0) return 0xC000 + i;
    if (registered_count >= 0x4000) return 0;
    registered = realloc(registered, sizeof(char *) * (registered_count + 1));
    registered[registered_count] = strdup(name);
    return 0xC000 + registered_count++;
}

API int PostMessage(intptr_t window, int message, intptr_t wparam, intptr_t lparam)
{
    (void)message; (void)wparam; (void)lparam;
    return window == HWND_BROADCAST;
}

API intptr_t GetForegroundWindow(void) { return 0; }

API int GetWindowThreadProcessId(intptr_t window, int *process)
{
    (void)window;
    if (process) *process = 0;
    return 0;
}

API int ShowWindow(intptr_t window, int command) { (void)window; (void)command; return 0; }

API int SetForegroundWindow(intptr_t window) { (void)window; return 0; }

typedef struct { uint32_t size; uint32_t time; } last_input_info;

/* No input reaches this desktop: the last input is the moment the library was loaded, in GetTickCount's
   milliseconds (monotonic clock). */
static uint32_t tick_count(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint32_t)((uint64_t)t.tv_sec * 1000 + t.tv_nsec / 1000000);
}

static uint32_t loaded_at;
__attribute__((constructor)) static void on_load(void) { loaded_at = tick_count(); }

API int GetLastInputInfo(last_input_info *info)
{
    if (!info || info->size != sizeof *info) return 0;
    info->time = loaded_at;
    return 1;
}
