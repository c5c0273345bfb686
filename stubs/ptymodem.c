/* Stand-in for a serial port's modem lines, loaded with LD_PRELOAD. A pseudo-terminal has no
   modem lines, so Mono's SerialPort fails to open one (ENOTTY from TIOCMGET). Only where the
   real ioctl fails with ENOTTY, TIOCMGET answers "no lines set" and TIOCMSET, TIOCMBIS and
   TIOCMBIC are accepted; every other call is the real ioctl's. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == 0)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY)
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
            return 0;
        }
        if (request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
            return 0;
    }
    return result;
}
