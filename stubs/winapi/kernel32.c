/*
 * Stand-in for kernel32.dll, for runs on Linux under Mono only (built with gcc by the build when
 * not on Windows). Holds the kernel32 calls that DalnoTro.KillSwitchSdk (LoadLibrary) and
 * DalnoTro.OpenVPNNetworkSdk (IsWow64Process2, GetCurrentProcess) import; the dllmap in
 * DalnoTro.KillSwitchSdk.dll.config and DalnoTro.OpenVPNNetworkSdk.dll.config sends their
 * kernel32.dll imports here. On Windows the real kernel32 is used.
 */
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <string.h>
#include <sys/utsname.h>
#include "utf16.h"

#define ERROR_INVALID_HANDLE 6
#define ERROR_MOD_NOT_FOUND 126

#define IMAGE_FILE_MACHINE_UNKNOWN 0x0000
#define IMAGE_FILE_MACHINE_I386 0x014c
#define IMAGE_FILE_MACHINE_ARMNT 0x01c4
#define IMAGE_FILE_MACHINE_AMD64 0x8664
#define IMAGE_FILE_MACHINE_ARM64 0xAA64

#define CURRENT_PROCESS ((void *)(intptr_t)-1)

/* Loads a shared library by path; a Windows path's backslashes become slashes. Mono passes
 * errno on as the last Win32 error. */
void *LoadLibraryW(const uint16_t *fileName)
{
    char *path = utf16_to_utf8(fileName);
    void *module = NULL;

    if (path != NULL) {
        for (char *c = path; *c; c++)
            if (*c == '\\')
                *c = '/';
        module = dlopen(path, RTLD_NOW);
        free(path);
    }

    if (module == NULL)
        errno = ERROR_MOD_NOT_FOUND;
    return module;
}

/* The pseudo handle Windows returns for the calling process. */
void *GetCurrentProcess(void)
{
    return CURRENT_PROCESS;
}

static uint16_t machine_of_kernel(void)
{
    struct utsname name;
    if (uname(&name) != 0)
        return IMAGE_FILE_MACHINE_UNKNOWN;
    if (strcmp(name.machine, "x86_64") == 0)
        return IMAGE_FILE_MACHINE_AMD64;
    if (strcmp(name.machine, "aarch64") == 0 || strcmp(name.machine, "arm64") == 0)
        return IMAGE_FILE_MACHINE_ARM64;
    if (strncmp(name.machine, "arm", 3) == 0)
        return IMAGE_FILE_MACHINE_ARMNT;
    if (name.machine[0] == 'i' && strcmp(name.machine + 2, "86") == 0)
        return IMAGE_FILE_MACHINE_I386;
    return IMAGE_FILE_MACHINE_UNKNOWN;
}

static uint16_t machine_of_process(void)
{
#if defined(__x86_64__)
    return IMAGE_FILE_MACHINE_AMD64;
#elif defined(__aarch64__)
    return IMAGE_FILE_MACHINE_ARM64;
#elif defined(__arm__)
    return IMAGE_FILE_MACHINE_ARMNT;
#elif defined(__i386__)
    return IMAGE_FILE_MACHINE_I386;
#else
    return IMAGE_FILE_MACHINE_UNKNOWN;
#endif
}

/* Answers for the calling process only: the native machine is the kernel's, the process machine
 * is UNKNOWN unless the process runs under another architecture than the kernel's. */
int IsWow64Process2(void *process, uint16_t *processMachine, uint16_t *nativeMachine)
{
    if (process != CURRENT_PROCESS) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }

    uint16_t native = machine_of_kernel();
    uint16_t own = machine_of_process();
    *nativeMachine = native;
    *processMachine = own == native ? IMAGE_FILE_MACHINE_UNKNOWN : own;
    return 1;
}
