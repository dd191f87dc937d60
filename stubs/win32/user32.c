// Stand-in for user32.dll: window calls on the X11 window behind a handle (Mono's window handles are X11 window ids).
#include <X11/Xlib.h>
#include <pthread.h>

typedef struct { int left, top, right, bottom; } RECT;

static Display *rect_display;
static pthread_mutex_t rect_lock = PTHREAD_MUTEX_INITIALIZER;

static int rect_quiet(Display *d, XErrorEvent *e) { return 0; }

/* Outer bounds, in screen coordinates, of the top-level window holding hWnd (the child of the root that
   contains it: the window manager's frame, or the window itself without one). 0 when hWnd is no window. */
int GetWindowRect(Window hWnd, RECT *rect)
{
    Window w = hWnd, root, parent, *children;
    unsigned int n;
    XWindowAttributes a;
    int ok = 0;
    pthread_mutex_lock(&rect_lock);
    if (rect_display || (rect_display = XOpenDisplay(NULL)))
    {
        XErrorHandler old = XSetErrorHandler(rect_quiet);
        while (XQueryTree(rect_display, w, &root, &parent, &children, &n))
        {
            if (children) XFree(children);
            if (parent == root) { ok = 1; break; }
            w = parent;
        }
        if (ok && (ok = XGetWindowAttributes(rect_display, w, &a)))
        {
            rect->left = a.x;
            rect->top = a.y;
            rect->right = a.x + a.width + 2 * a.border_width;
            rect->bottom = a.y + a.height + 2 * a.border_width;
        }
        XSync(rect_display, False);
        XSetErrorHandler(old);
    }
    pthread_mutex_unlock(&rect_lock);
    return ok;
}
