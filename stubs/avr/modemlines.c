/* Stand-in for the AVR's serial line (LD_PRELOAD library): a pseudo-terminal has no modem-control
 * lines, so TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC fail there with ENOTTY. When the device
 * refuses one of them, it is answered from a value kept here, as a line's control signals would be.
 * Every other call goes on to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == 0 || errno != ENOTTY)
        return result;
    switch (request) {
    case TIOCMGET: *(int *)arg = lines; break;
    case TIOCMSET: lines = *(int *)arg; break;
    case TIOCMBIS: lines |= *(int *)arg; break;
    case TIOCMBIC: lines &= ~*(int *)arg; break;
    default: return result;
    }
    errno = 0;
    return 0;
}
