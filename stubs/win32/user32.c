/*
 * Stand-in for Windows' user32.dll: a tree of windows in this process, with user32's own names for the
 * calls that the add-in (EnumChildWindows, GetClassNameW, GetWindowTextW) and the Office stand-in
 * (CreateWindowExW, SetWindowTextW, DestroyWindow) make. Strings are UTF-16, as Windows has them.
 * Handles are small numbers, as Windows' are.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_WINDOWS 4096
#define MAX_TEXT 256
#define FIRST_HANDLE 0x10010

typedef uint16_t WCHAR;
typedef intptr_t HWND;
typedef int (*WNDENUMPROC)(HWND hwnd, intptr_t lParam);

struct window {
    int alive;
    HWND parent;
    WCHAR className[MAX_TEXT];
    WCHAR text[MAX_TEXT];
};

static struct window windows[MAX_WINDOWS];
static int count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static struct window *find(HWND hwnd)
{
    intptr_t i = hwnd - FIRST_HANDLE;
    return (i >= 0 && i < count && windows[i].alive) ? &windows[i] : NULL;
}

static void copyText(WCHAR *to, const WCHAR *from)
{
    int n = 0;
    while (from != NULL && from[n] != 0 && n < MAX_TEXT - 1) {
        to[n] = from[n];
        n++;
    }
    to[n] = 0;
}

static int readText(const WCHAR *from, WCHAR *to, int max)
{
    int n = 0;
    if (max <= 0)
        return 0;
    while (from[n] != 0 && n < max - 1) {
        to[n] = from[n];
        n++;
    }
    to[n] = 0;
    return n;
}

HWND CreateWindowExW(uint32_t exStyle, const WCHAR *className, const WCHAR *windowName, uint32_t style,
                     int x, int y, int width, int height, HWND parent, void *menu, void *instance, void *param)
{
    HWND hwnd = 0;
    pthread_mutex_lock(&lock);
    if (count < MAX_WINDOWS && (parent == 0 || find(parent) != NULL)) {
        struct window *w = &windows[count];
        w->alive = 1;
        w->parent = parent;
        copyText(w->className, className);
        copyText(w->text, windowName);
        hwnd = FIRST_HANDLE + count++;
    }
    pthread_mutex_unlock(&lock);
    return hwnd;
}

int SetWindowTextW(HWND hwnd, const WCHAR *text)
{
    pthread_mutex_lock(&lock);
    struct window *w = find(hwnd);
    if (w != NULL)
        copyText(w->text, text);
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

static void destroy(HWND hwnd)
{
    windows[hwnd - FIRST_HANDLE].alive = 0;
    for (int i = 0; i < count; i++)
        if (windows[i].alive && windows[i].parent == hwnd)
            destroy(FIRST_HANDLE + i);
}

int DestroyWindow(HWND hwnd)
{
    pthread_mutex_lock(&lock);
    struct window *w = find(hwnd);
    if (w != NULL)
        destroy(hwnd);
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

/* children of parent and their descendants, depth first; a zero parent gives the top-level windows only */
static int collect(HWND parent, int deep, HWND *out, int n)
{
    for (int i = 0; i < count; i++) {
        if (windows[i].alive && windows[i].parent == parent) {
            out[n++] = FIRST_HANDLE + i;
            if (deep)
                n = collect(FIRST_HANDLE + i, deep, out, n);
        }
    }
    return n;
}

int EnumChildWindows(HWND parent, WNDENUMPROC callback, intptr_t lParam)
{
    HWND *found = malloc(sizeof(HWND) * MAX_WINDOWS);
    pthread_mutex_lock(&lock);
    int n = (parent == 0 || find(parent) != NULL) ? collect(parent, parent != 0, found, 0) : 0;
    pthread_mutex_unlock(&lock);
    /* the callbacks run unlocked: they call back in, and another thread may change the tree meanwhile */
    for (int i = 0; i < n && callback(found[i], lParam); i++)
        ;
    free(found);
    return 0;
}

static int getText(HWND hwnd, int className, WCHAR *buffer, int max)
{
    int n = 0;
    pthread_mutex_lock(&lock);
    struct window *w = find(hwnd);
    if (w != NULL)
        n = readText(className ? w->className : w->text, buffer, max);
    pthread_mutex_unlock(&lock);
    return n;
}

int GetClassNameW(HWND hwnd, WCHAR *buffer, int max)
{
    return getText(hwnd, 1, buffer, max);
}

int GetWindowTextW(HWND hwnd, WCHAR *buffer, int max)
{
    return getText(hwnd, 0, buffer, max);
}
