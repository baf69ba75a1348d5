/* Stand-in for a real serial line's modem-control lines: LD_PRELOAD shim that lets the modem-line ioctls
   (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) succeed on a pseudo-terminal, which refuses them. Mono's SerialPort sets
   DTR/RTS with them when it opens the stand-in panel's pty (stubs/panel). A UART's serial settings (TIOCGSERIAL,
   TIOCSSERIAL), which Mono uses for a baud rate termios does not list (the Natron tool's 96000, the GPRS viewer's
   250000), read as a 16550's and are accepted. Every other call goes to the real ioctl.
   Build: gcc -shared -fPIC -o stubs/ptyshim/ptyshim.so stubs/ptyshim/ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r != 0 && (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC)) {
        if (req == TIOCMGET)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;
        return 0;
    }
    if (r != 0 && (req == TIOCGSERIAL || req == TIOCSSERIAL)) {
        if (req == TIOCGSERIAL) {
            memset(arg, 0, sizeof(struct serial_struct));
            ((struct serial_struct *)arg)->type = PORT_16550A;
            ((struct serial_struct *)arg)->baud_base = 115200;
        }
        return 0;
    }
    return r;
}
