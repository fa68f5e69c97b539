/* Stand-in for a serial device's modem control lines (DTR, RTS) on the stand-in meter's
 * pseudo-terminal. Loaded with LD_PRELOAD, it wraps ioctl: when TIOCMGET, TIOCMSET, TIOCMBIS
 * or TIOCMBIC fails with ENOTTY, as a pseudo-terminal answers, it reports success (no lines set
 * for TIOCMGET), so that Mono's SerialPort.Open() gets through. Every other call is unchanged.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
