/* Stand-in for the Windows service control manager (advapi32.dll), which this machine lacks.
 * Built as libadvapi32.so, it is what Mono loads for RestartDrvClass's DllImport("advapi32.dll").
 * The installed services are the names in the environment variable ADVAPI32_SERVICES, separated
 * by commas; each starts Running. Their states are kept in memory for the life of the process. */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define SERVICE_KERNEL_DRIVER 1
#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062

typedef struct {
    uint32_t dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
        dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

typedef struct {
    char name[257];
    SERVICE_STATUS status;
} service;

static service services[64];
static int count = -1;
static int manager; /* its address is the manager's handle */

void *OpenSCManagerW(const uint16_t *machine, const uint16_t *database, uint32_t access)
{
    const char *list = getenv("ADVAPI32_SERVICES");
    if (count < 0) {
        count = 0;
        while (list && *list && count < 64) {
            size_t n = strcspn(list, ",");
            if (n > 0 && n < sizeof services[0].name) {
                memcpy(services[count].name, list, n);
                services[count].status.dwServiceType = SERVICE_KERNEL_DRIVER;
                services[count++].status.dwCurrentState = SERVICE_RUNNING;
            }
            list += n;
            if (*list == ',')
                list++;
        }
    }
    return &manager;
}

/* Service names are ASCII here, so each UTF-16 unit is compared with one byte. */
service *OpenServiceW(void *scm, const uint16_t *name, uint32_t access)
{
    for (int i = 0; i < count; i++) {
        int j = 0;
        while (name[j] && name[j] == (unsigned char)services[i].name[j])
            j++;
        if (!name[j] && !services[i].name[j])
            return &services[i];
    }
    errno = ERROR_SERVICE_DOES_NOT_EXIST;
    return NULL;
}

int QueryServiceStatus(service *s, SERVICE_STATUS *status)
{
    *status = s->status;
    return 1;
}

/* Only the stop control is sent; it stops the service at once. */
int ControlService(service *s, uint32_t control, SERVICE_STATUS *status)
{
    if (s->status.dwCurrentState == SERVICE_STOPPED) {
        errno = ERROR_SERVICE_NOT_ACTIVE;
        return 0;
    }
    s->status.dwCurrentState = SERVICE_STOPPED;
    *status = s->status;
    return 1;
}

int StartServiceW(service *s, uint32_t argc, const uint16_t **argv)
{
    if (s->status.dwCurrentState != SERVICE_STOPPED) {
        errno = ERROR_SERVICE_ALREADY_RUNNING;
        return 0;
    }
    s->status.dwCurrentState = SERVICE_RUNNING;
    return 1;
}

int CloseServiceHandle(void *handle)
{
    return 1;
}
