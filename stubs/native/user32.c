/*
 * Stand-in for the window functions of Windows' user32.dll, over X11. A Mono form's Handle is its
 * X client window, the first child of the window that carries the title; a message posted to it is
 * a ClientMessage of type "_SWF_PostMessageAtom" holding {hwnd, msg, wParam, lParam}, which Mono
 * delivers to the form's WndProc.
 */
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>

static int has_title(Display *d, Window w, const char *title)
{
    char *name = NULL;
    int match = XFetchName(d, w, &name) && name && !strcmp(name, title);
    if (name) XFree(name);
    return match;
}

static Window find(Display *d, Window w, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int n = 0;
    if (!XQueryTree(d, w, &root, &parent, &children, &n)) return 0;
    if (has_title(d, w, title))
        found = n > 0 ? children[0] : w;
    for (unsigned int i = 0; !found && i < n; i++)
        found = find(d, children[i], title);
    if (children) XFree(children);
    return found;
}

/* The class name is not looked at. */
void *FindWindow(const char *class_name, const char *title)
{
    Display *d = XOpenDisplay(NULL);
    if (!d || !title) { if (d) XCloseDisplay(d); return NULL; }
    Window w = find(d, DefaultRootWindow(d), title);
    XCloseDisplay(d);
    return (void *)w;
}

int PostMessage(void *hwnd, int msg, int wParam, int lParam)
{
    Display *d = XOpenDisplay(NULL);
    if (!d || !hwnd) { if (d) XCloseDisplay(d); return 0; }
    XEvent e;
    memset(&e, 0, sizeof e);
    e.xclient.type = ClientMessage;
    e.xclient.window = (Window)hwnd;
    e.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
    e.xclient.format = 32;
    e.xclient.data.l[0] = (long)hwnd;
    e.xclient.data.l[1] = msg;
    e.xclient.data.l[2] = wParam;
    e.xclient.data.l[3] = lParam;
    Status sent = XSendEvent(d, (Window)hwnd, False, NoEventMask, &e);
    XSync(d, False);
    XCloseDisplay(d);
    return sent != 0;
}
