/* Stand-in for a real serial port's modem lines: an LD_PRELOAD library for Mono's SerialPort on a
 * pseudo-terminal. A pty has no DTR/RTS lines, so the modem-line ioctls (TIOCMGET, TIOCMSET, TIOCMBIS,
 * TIOCMBIC) fail with ENOTTY or EINVAL and Mono's SerialPort.Open() throws. This ioctl lets those four
 * succeed (TIOCMGET reports DSR/CTS/CD up); every other call goes to the real ioctl unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        errno = 0;
        return 0;
    }
    return rc;
}
