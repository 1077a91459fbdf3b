/* Stands in for the two Windows calls that the message box button captions make (MessageBoxButtonCaption in 002,
   007 and 031): kernel32's LoadLibrary of User32.dll and user32's LoadString of its button captions (string ids
   800-810, the English table). Built as libkernel32.so and libuser32.so, the names Mono looks for. */
#include <string.h>
#include <strings.h>

static const char *const captions[] = { "OK", "Cancel", "&Abort", "&Retry", "&Ignore", "&Yes", "&No", "&Close", "Help", "&Try Again", "&Continue" };
static const char user32[] = "user32";

/* A handle for User32.dll (by name or path); other libraries are not there. */
const void *LoadLibrary(const char *fileName)
{
    const char *name = fileName ? fileName + strlen(fileName) : NULL;
    while (name && name > fileName && name[-1] != '\\' && name[-1] != '/') name--;
    return name && strncasecmp(name, user32, strlen(user32)) == 0 ? user32 : NULL;
}

/* Copies the string of the id from User32.dll's table into the buffer (cut to its size); returns its length, 0 when none. */
int LoadString(const void *instance, unsigned id, char *buffer, int bufferMax)
{
    if (instance != user32 || id < 800 || id > 810 || bufferMax <= 0) return 0;
    strncpy(buffer, captions[id - 800], bufferMax - 1);
    buffer[bufferMax - 1] = 0;
    return (int)strlen(buffer);
}
