/*
 * Stand-in for the native renderer .\bin\Interface.dll that InterfaceLoad binds to. The real
 * library cannot be had here; this one only exports Render so that the call runs, and says so.
 */
#include <stdio.h>

void Render(void)
{
    printf("Interface stand-in: Render called, nothing is drawn\n");
    fflush(stdout);
}
