/*
 * Stand-in for Windows' advapi32 LogonUser and kernel32 CloseHandle on this machine (the site's
 * WinAPIs reaches it as libadvapi32.so and libkernel32.so). It accepts the name and password pairs of an accounts file (the path in
 * SPI_SIGNIN_ACCOUNTS, one "name:password" a line) for local, non-root accounts of this machine,
 * and hands back the account's uid as the token: Mono's WindowsIdentity(token) is that account.
 * The domain must be this machine (".", its host name, or none).
 */
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

static int local_domain(const char *domain)
{
    char host[256] = "";
    if (domain == NULL || *domain == '\0' || strcmp(domain, ".") == 0)
        return 1;
    gethostname(host, sizeof(host) - 1);
    return strncasecmp(domain, host, strlen(domain)) == 0 && (host[strlen(domain)] == '\0' || host[strlen(domain)] == '.');
}

int LogonUserA(const char *user, const char *domain, const char *password, int type, int provider, intptr_t *token)
{
    char name[256], line[512];
    const char *at = strchr(user, '@');
    const char *path = getenv("SPI_SIGNIN_ACCOUNTS");
    FILE *accounts;
    struct passwd *pw;
    int found = 0;

    /* user@domain: the domain comes with the name. */
    snprintf(name, sizeof(name), "%.*s", at ? (int)(at - user) : (int)strlen(user), user);
    if (!local_domain(at ? at + 1 : domain) || path == NULL || (accounts = fopen(path, "r")) == NULL) {
        errno = EACCES;
        return 0;
    }
    while (!found && fgets(line, sizeof(line), accounts)) {
        char *sep = strchr(line, ':');
        line[strcspn(line, "\r\n")] = '\0';
        if (sep != NULL && line[0] != '#') {
            *sep = '\0';
            found = strcmp(line, name) == 0 && strcmp(sep + 1, password ? password : "") == 0;
        }
    }
    fclose(accounts);
    pw = found ? getpwnam(name) : NULL;
    if (pw == NULL || pw->pw_uid == 0) {
        errno = EACCES;
        return 0;
    }
    *token = (intptr_t)pw->pw_uid;
    return 1;
}

/* The token is a uid: there is no handle to release. */
int CloseHandle(intptr_t handle)
{
    return 1;
}
