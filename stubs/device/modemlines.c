/* A stand-in for the modem control lines (DTR/RTS/CTS...) of a real serial port, used here because the
 * device stand-in is a pseudo-terminal, which has none, and Mono's SerialPort fails setting DTR/RTS on it.
 * LD_PRELOAD it: ioctl TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC that fail with EINVAL/ENOTTY succeed instead. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int saved = errno, rc = real(fd, req, arg);
    if (rc == -1 && (errno == EINVAL || errno == ENOTTY) &&
        (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC) && isatty(fd)) {
        if (req == TIOCMGET && arg)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        errno = saved;
        return 0;
    }
    return rc;
}
