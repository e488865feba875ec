/* Stand-in for Windows' user32.dll under Mono, which finds it as libuser32.so beside the
   assemblies that import "user32.dll". Only the imported functions are here. No Win32 windows
   exist under Mono, so there is never an active window and no window can be reparented. */
#include <stddef.h>

/* DatePickerControl, UpDownControl: the host's active window, here none. */
void *GetActiveWindow(void) { return NULL; }

/* PlannerPropertyPage: NULL reports that the child could not be reparented. */
void *SetParent(void *child, void *parent) { (void)child; (void)parent; return NULL; }
