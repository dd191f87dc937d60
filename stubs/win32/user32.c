/* Stand-in for user32.dll: ShowWindow, SetForegroundWindow and GetWindowRect on the X11 window behind a handle (Mono's handles are X11 windows). */
#include <X11/Xlib.h>

/* A handle of no window gives an X error: it is ignored instead of ending the process. */
static int ignore_error(Display *d, XErrorEvent *e)
{
	return 0;
}

static Display *open_display(void)
{
	static Display *display;
	if (!display) {
		display = XOpenDisplay(NULL);
		XSetErrorHandler(ignore_error);
	}
	return display;
}

/* SW_HIDE (0) unmaps the window; every other command maps and raises it. */
int ShowWindow(void *hwnd, int cmd)
{
	Display *d = open_display();
	if (!d || !hwnd)
		return 0;
	if (cmd == 0)
		XUnmapWindow(d, (Window)hwnd);
	else
		XMapRaised(d, (Window)hwnd);
	XFlush(d);
	return 1;
}

int SetForegroundWindow(void *hwnd)
{
	Display *d = open_display();
	if (!d || !hwnd)
		return 0;
	XRaiseWindow(d, (Window)hwnd);
	XSetInputFocus(d, (Window)hwnd, RevertToParent, CurrentTime);
	XFlush(d);
	return 1;
}

#include <pthread.h>

typedef struct { int left, top, right, bottom; } RECT;

/* Its own connection and lock: WindowRegionMonitor calls it on timer threads. */
static Display *rect_display;
static pthread_mutex_t rect_lock = PTHREAD_MUTEX_INITIALIZER;

/* Outer bounds, in screen coordinates, of the top-level window holding hWnd (the child of the root that
   contains it: the window manager's frame, or the window itself without one). 0 when hWnd is no window. */
int GetWindowRect(Window hWnd, RECT *rect)
{
	Window w = hWnd, root, parent, *children;
	unsigned int n;
	XWindowAttributes a;
	int ok = 0;
	pthread_mutex_lock(&rect_lock);
	if (rect_display || (rect_display = XOpenDisplay(NULL))) {
		XErrorHandler old = XSetErrorHandler(ignore_error);
		while (XQueryTree(rect_display, w, &root, &parent, &children, &n)) {
			if (children)
				XFree(children);
			if (parent == root) {
				ok = 1;
				break;
			}
			w = parent;
		}
		if (ok && (ok = XGetWindowAttributes(rect_display, w, &a))) {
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
