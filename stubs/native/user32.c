/*
 * Stand-in for the window functions of Windows' user32.dll, over X11. A Mono form's Handle is its
 * X client window, the first child of the window that carries the title; a message posted to it is
 * a ClientMessage of type "_SWF_PostMessageAtom" holding {hwnd, msg, wParam, lParam}, which Mono
 * delivers to the form's WndProc. LoadCursorFromFile makes an X cursor (through Xcursor) that
 * Mono's Cursor(IntPtr) puts on a control's window.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xcursor/Xcursor.h>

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

static Display *cursor_display;

static unsigned int le(const unsigned char *p, int bytes)
{
    unsigned int v = 0;
    while (bytes--) v = v << 8 | p[bytes];
    return v;
}

/* Reads the file's first image: a DIB of 1, 4, 8, 24 or 32 bits a pixel, then its AND mask. */
static XcursorImage *read_cursor(const unsigned char *f, long size)
{
    if (size < 22 || le(f, 2) != 0 || le(f + 2, 2) != 2 || le(f + 4, 2) == 0) return NULL;
    unsigned int hot_x = le(f + 10, 2), hot_y = le(f + 12, 2), at = le(f + 18, 4);
    if (at > size - 40 || le(f + at, 4) < 40) return NULL;
    const unsigned char *h = f + at;
    int w = (int)le(h + 4, 4), rows = (int)le(h + 8, 4) / 2, bpp = le(h + 14, 2), colours = le(h + 32, 4);
    if (w <= 0 || w > 256 || rows <= 0 || rows > 256 || le(h + 16, 4) != 0 ||
        (bpp != 1 && bpp != 4 && bpp != 8 && bpp != 24 && bpp != 32)) return NULL;
    if (bpp > 8) colours = 0; else if (colours == 0 || colours > 1 << bpp) colours = 1 << bpp;
    long stride = (w * bpp + 31) / 32 * 4, mask_stride = (w + 31) / 32 * 4;
    long palette_at = at + (long)le(h, 4), bits_at = palette_at + 4 * colours;
    if (bits_at + (stride + mask_stride) * rows > size) return NULL;
    const unsigned char *palette = f + palette_at, *bits = f + bits_at, *mask = bits + stride * rows;
    int has_alpha = 0;
    for (int y = 0; bpp == 32 && y < rows; y++)
        for (int x = 0; x < w; x++) has_alpha |= bits[y * stride + x * 4 + 3];

    XcursorImage *image = XcursorImageCreate(w, rows);
    if (!image) return NULL;
    image->xhot = hot_x < (unsigned int)w ? hot_x : 0;
    image->yhot = hot_y < (unsigned int)rows ? hot_y : 0;
    for (int y = 0; y < rows; y++) {
        const unsigned char *row = bits + (rows - 1 - y) * stride, *mrow = mask + (rows - 1 - y) * mask_stride;
        for (int x = 0; x < w; x++) {
            const unsigned char *bgr;
            if (bpp <= 8) {
                int index = (row[x * bpp / 8] >> (8 - bpp - x * bpp % 8)) & ((1 << bpp) - 1);
                bgr = palette + 4 * (index < colours ? index : 0);
            } else
                bgr = row + x * bpp / 8;
            unsigned int a = has_alpha ? bgr[3] : (mrow[x / 8] >> (7 - x % 8) & 1) ? 0 : 255;
            image->pixels[y * w + x] = a << 24 | (bgr[2] * a / 255) << 16 | (bgr[1] * a / 255) << 8 | bgr[0] * a / 255;
        }
    }
    return image;
}

/*
 * Makes an X cursor of a Windows cursor file (.cur); the path is UTF-16, as the import is Unicode.
 * The cursor lives on a display connection that stays open. Where the AND mask would invert the
 * screen, the pixel is transparent. A file that is not a cursor gives NULL.
 */
void *LoadCursorFromFile(const unsigned short *name)
{
    char path[4096];
    size_t n = 0;
    for (; name && *name && n + 4 < sizeof path; name++) {
        unsigned int c = *name;
        if (c >= 0xD800 && c < 0xDC00 && name[1] >= 0xDC00 && name[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++name - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) path[n++] = c;
        else if (c < 0x800) { path[n++] = 0xC0 | c >> 6; path[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { path[n++] = 0xE0 | c >> 12; path[n++] = 0x80 | (c >> 6 & 0x3F); path[n++] = 0x80 | (c & 0x3F); }
        else { path[n++] = 0xF0 | c >> 18; path[n++] = 0x80 | (c >> 12 & 0x3F); path[n++] = 0x80 | (c >> 6 & 0x3F); path[n++] = 0x80 | (c & 0x3F); }
    }
    path[n] = 0;

    FILE *file = fopen(path, "rb");
    if (!file) return NULL;
    unsigned char *f = malloc(1 << 20);
    long size = f ? (long)fread(f, 1, 1 << 20, file) : 0;
    fclose(file);
    XcursorImage *image = f ? read_cursor(f, size) : NULL;
    free(f);
    if (!image) return NULL;
    if (!cursor_display) cursor_display = XOpenDisplay(NULL);
    Cursor cursor = cursor_display ? XcursorImageLoadCursor(cursor_display, image) : 0;
    if (cursor) XFlush(cursor_display);
    XcursorImageDestroy(image);
    return (void *)cursor;
}
