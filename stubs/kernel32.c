/* Stand-in for kernel32.dll, which cannot be had here: only LoadLibraryEx, which
 * Core calls to load picdb.dll from the folder that it found. It loads the
 * library with dlopen, so that DllImport("picdb.dll") then finds it by its soname. */
#include <dlfcn.h>

void *LoadLibraryEx(const char *fileName, void *file, int flags)
{
    (void)file;
    (void)flags;
    return dlopen(fileName, RTLD_NOW | RTLD_GLOBAL);
}
