/* Stand-in for wininet.dll on Linux: InternetConnectionCheck's InternetGetConnectedState answers
   from the machine's network interfaces whether one besides loopback is up. Built by the
   program's build into libwininet.so beside the executable, where Mono finds it. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *interfaces, *actual;
    int conectado = 0;
    (void)reserved;
    *description = 0;
    if (getifaddrs(&interfaces) != 0)
        return 0;
    for (actual = interfaces; actual != NULL; actual = actual->ifa_next)
        if ((actual->ifa_flags & IFF_UP) && (actual->ifa_flags & IFF_RUNNING) && !(actual->ifa_flags & IFF_LOOPBACK))
            conectado = 1;
    freeifaddrs(interfaces);
    return conectado;
}
