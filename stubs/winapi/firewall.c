/*
 * Stand-in for DalnoTro.Firewall.dll, the kill switch's native bridge to the Windows Filtering
 * Platform, for runs on Linux under Mono only (built with gcc by the build when not on Windows,
 * into a file named DalnoTro.Firewall.dll beside DalnoTro.KillSwitchSdk.dll). It filters no
 * packet: it keeps the blocked state in memory and gives the return codes KillSwitchManager
 * checks (0 done, 901 already in that state). On Windows the real library is used.
 *
 * For tests of the error paths: a nonzero number in the environment variable
 * DALNOTRO_FIREWALL_FAIL_CODE makes BlockNonVpnTraffic and StopBlockingTraffic return it and
 * leave the state as it is.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include "utf16.h"

#define RET_SAMESTATUS 901

typedef void (*logger_t)(const char *message);

static pthread_mutex_t state_lock = PTHREAD_MUTEX_INITIALIZER;
static logger_t logger;
static int blocked;

static void log_line(const char *message)
{
    if (logger != NULL)
        logger(message);
}

static int fail_code(void)
{
    const char *value = getenv("DALNOTRO_FIREWALL_FAIL_CODE");
    return value != NULL ? atoi(value) : 0;
}

/* The identities (GUID, name, description per provider) and adapter names are what the real
 * library registers its filters under; the stand-in keeps only the logger. */
void Initialize(void *fwGuid, const uint16_t *fwName, const uint16_t *fwDesc,
                void *ksGuid, const uint16_t *ksName, const uint16_t *ksDesc, const uint16_t *ifaceDesc,
                void *ikevGuid, const uint16_t *ikevName, const uint16_t *ikevDesc, const uint16_t *ikevIfaceDesc,
                void *tunnelGuid, const uint16_t *tunnelName, const uint16_t *tunnelDesc, const uint16_t *tunnelIfaceName,
                void *allAdaptersGuid, const uint16_t *allAdaptersName, const uint16_t *allAdaptersDesc,
                void *noAdaptersGuid, const uint16_t *noAdaptersName, const uint16_t *noAdaptersDesc,
                logger_t log)
{
    pthread_mutex_lock(&state_lock);
    logger = log;
    log_line("Firewall stand-in initialized (no packet filtering on this platform).");
    pthread_mutex_unlock(&state_lock);
}

int IsNonVpnTrafficBlocked(void)
{
    pthread_mutex_lock(&state_lock);
    int result = blocked;
    pthread_mutex_unlock(&state_lock);
    return result;
}

int BlockNonVpnTraffic(const uint16_t **apps, int count, int allowedPort, int isLanAccessEnabled)
{
    int code = fail_code();
    if (code != 0)
        return code;

    pthread_mutex_lock(&state_lock);
    if (blocked) {
        pthread_mutex_unlock(&state_lock);
        return RET_SAMESTATUS;
    }
    blocked = 1;

    char line[512];
    snprintf(line, sizeof line, "Non-VPN traffic blocked; LAN access %s, port %d allowed.",
             isLanAccessEnabled ? "allowed" : "blocked", allowedPort);
    log_line(line);
    for (int i = 0; i < count; i++) {
        char *app = utf16_to_utf8(apps[i]);
        snprintf(line, sizeof line, "Excepted program: %s", app != NULL ? app : "");
        log_line(line);
        free(app);
    }
    pthread_mutex_unlock(&state_lock);
    return 0;
}

void ReBlockNonVpnTraffic(void)
{
    pthread_mutex_lock(&state_lock);
    if (blocked)
        log_line("Non-VPN traffic block re-applied.");
    pthread_mutex_unlock(&state_lock);
}

int StopBlockingTraffic(void)
{
    int code = fail_code();
    if (code != 0)
        return code;

    pthread_mutex_lock(&state_lock);
    blocked = 0;
    log_line("Non-VPN traffic unblocked.");
    pthread_mutex_unlock(&state_lock);
    return 0;
}
