/*
 * Stands in for Windows' httpapi.dll (the HTTP Server API), which these machines lack: built with
 * gcc into libhttpapi.so, which Mono loads for "httpapi.dll". Only HttpInitialize and
 * HttpTerminate are here. They check the version (1.0 or 2.0), the flags (server 1, config 2) and
 * that nothing is passed as reserved, and count the initializations of each flag; each answers 0,
 * or ERROR_INVALID_PARAMETER for what it refuses.
 */
#include <stddef.h>

#define NO_ERROR 0
#define ERROR_INVALID_PARAMETER 87
#define HTTP_INITIALIZE_SERVER 1
#define HTTP_INITIALIZE_CONFIG 2

typedef struct
{
    unsigned short HttpApiMajorVersion;
    unsigned short HttpApiMinorVersion;
} HTTPAPI_VERSION;

static int initialized[2];

static int valid_flags(unsigned int flags)
{
    return flags != 0 && (flags & ~(HTTP_INITIALIZE_SERVER | HTTP_INITIALIZE_CONFIG)) == 0;
}

unsigned int HttpInitialize(HTTPAPI_VERSION version, unsigned int flags, void *reserved)
{
    if (version.HttpApiMinorVersion != 0 || (version.HttpApiMajorVersion != 1 && version.HttpApiMajorVersion != 2)
        || !valid_flags(flags) || reserved != NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    for (int i = 0; i < 2; i++)
    {
        if (flags & (1u << i))
        {
            initialized[i]++;
        }
    }
    return NO_ERROR;
}

unsigned int HttpTerminate(unsigned int flags, void *reserved)
{
    if (!valid_flags(flags) || reserved != NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    for (int i = 0; i < 2; i++)
    {
        if ((flags & (1u << i)) && initialized[i] == 0)
        {
            return ERROR_INVALID_PARAMETER;
        }
    }
    for (int i = 0; i < 2; i++)
    {
        if (flags & (1u << i))
        {
            initialized[i]--;
        }
    }
    return NO_ERROR;
}
