/* Stand-in for a real serial line's modem-control lines, loaded with LD_PRELOAD so that Mono's
 * SerialPort opens a pseudo-terminal (the inverter stand-in's pty). Mono sets DTR and RTS with
 * TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC, which a pty does not have: when one of those fails
 * with ENOTTY it is answered with success (and no line set); every other call goes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
