/* Stand-in for Windows shell32.dll: SHChangeNotify only reports that the shell was told to refresh. */
#include <stdio.h>

void SHChangeNotify(unsigned int wEventId, unsigned int uFlags, void *dwItem1, void *dwItem2)
{
    printf("SHChangeNotify: shell told to refresh (event 0x%08x, flags 0x%x)\n", wEventId, uFlags);
    fflush(stdout);
}
