/* Stand-in for user32.dll: ShowWindow and SetForegroundWindow on the X11 window behind a handle (Mono's handles are X11 windows). */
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
