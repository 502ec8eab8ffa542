/* Stand-in for the Windows taskbar, not part of TaskbarPet: off Windows there is no Explorer and no
 * user32.dll, so this libuser32.so answers PetForm's FindWindow and GetWindowRect. The taskbar it
 * reports is 40 pixels high along the bottom of the X display, whose size comes from libX11. */
#include <dlfcn.h>
#include <stddef.h>
#include <string.h>

typedef struct
{
    int Left, Top, Right, Bottom;
} RECT;

#define TASKBAR_HANDLE ((void *)1)
#define TASKBAR_HEIGHT 40

void *FindWindow(const char *className, const char *windowName)
{
    (void)windowName;
    return className != NULL && strcmp(className, "Shell_TrayWnd") == 0 ? TASKBAR_HANDLE : NULL;
}

int GetWindowRect(void *handle, RECT *rect)
{
    static void *display;
    static int (*displayWidth)(void *, int);
    static int (*displayHeight)(void *, int);
    if (handle != TASKBAR_HANDLE)
        return 0;
    if (display == NULL)
    {
        void *x11 = dlopen("libX11.so.6", RTLD_LAZY);
        void *(*openDisplay)(const char *) = x11 ? (void *(*)(const char *))dlsym(x11, "XOpenDisplay") : NULL;
        displayWidth = x11 ? (int (*)(void *, int))dlsym(x11, "XDisplayWidth") : NULL;
        displayHeight = x11 ? (int (*)(void *, int))dlsym(x11, "XDisplayHeight") : NULL;
        if (openDisplay == NULL || displayWidth == NULL || displayHeight == NULL)
            return 0;
        display = openDisplay(NULL);
        if (display == NULL)
            return 0;
    }
    rect->Left = 0;
    rect->Right = displayWidth(display, 0);
    rect->Bottom = displayHeight(display, 0);
    rect->Top = rect->Bottom - TASKBAR_HEIGHT;
    return 1;
}
