/* Stand-in for GetForegroundWindow of the Windows user32.dll, which Mono does not have:
   returns the X11 window that has the input focus on the display that DISPLAY names.
   Build: gcc -shared -fPIC -o libuser32.so user32.c -lX11 */
#include <X11/Xlib.h>

void *GetForegroundWindow(void)
{
	static Display *display;
	Window focus = None;
	int revert;

	if (!display && !(display = XOpenDisplay(NULL)))
		return 0;
	XGetInputFocus(display, &focus, &revert);
	return (void *)focus;
}
