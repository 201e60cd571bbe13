/* Stand-in for the few user32.dll functions SyncServicesControl calls, see README: Mono has no
 * user32 on Linux. Built as libuser32.so beside the program, which Mono loads for "user32.dll".
 *   GetLastInputInfo: time of the last keyboard or mouse input on the X display (its
 *                     screen-saver idle time), on the monotonic millisecond clock that
 *                     Environment.TickCount uses under Mono.
 *   GetDesktopWindow: the X root window.
 *   SetForegroundWindow: raises the X window. */
#include <stdint.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;

static Display *display(void)
{
	static Display *d;
	if (!d)
		d = XOpenDisplay(NULL);
	return d;
}

int GetLastInputInfo(LASTINPUTINFO *plii)
{
	Display *d = display();
	static XScreenSaverInfo *info;
	struct timespec ts;
	if (!d || !plii)
		return 0;
	if (!info)
		info = XScreenSaverAllocInfo();
	if (!info || !XScreenSaverQueryInfo(d, DefaultRootWindow(d), info))
		return 0;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	uint64_t now = (uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
	plii->dwTime = (uint32_t)(now - info->idle);
	return 1;
}

int GetDesktopWindow(void)
{
	Display *d = display();
	return d ? (int)DefaultRootWindow(d) : 0;
}

int SetForegroundWindow(intptr_t hwnd)
{
	Display *d = display();
	if (!d || !hwnd)
		return 0;
	XRaiseWindow(d, (Window)hwnd);
	XFlush(d);
	return 1;
}
