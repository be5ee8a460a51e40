/* Stand-in for Windows' kernel32.dll: the four loader calls that DllInvoke imports,
   over the Linux dynamic loader. Built by stubs.targets as kernel32.dll.so. */
#include <dlfcn.h>

static int lastError;

void *LoadLibrary(const char *path)
{
    void *lib = dlopen(path, RTLD_NOW);
    if (!lib) lastError = 126; /* ERROR_MOD_NOT_FOUND */
    return lib;
}

void *GetProcAddress(void *lib, const char *funcName)
{
    void *proc = lib ? dlsym(lib, funcName) : 0;
    if (!proc) lastError = 127; /* ERROR_PROC_NOT_FOUND */
    return proc;
}

int FreeLibrary(void *lib)
{
    if (!lib || dlclose(lib) != 0)
    {
        lastError = 6; /* ERROR_INVALID_HANDLE */
        return 0;
    }
    return 1;
}

int GetLastError(void)
{
    return lastError;
}
