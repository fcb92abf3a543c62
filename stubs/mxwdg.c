/* Stand-in for the device (not the real hardware): the vendor watchdog library mxwdg.dll, built
 * as libmxwdg.dll.so. It drives the same watchdog as "UCS1:" in libcoredll.dll.so; the time is
 * given in seconds. */
#include "device.h"

int32_t mxwdg_open(uint32_t seconds)
{
    dev_wdg_start(seconds * 1000);
    return (int32_t)dev_handle_new(K_WDG);
}

int32_t mxwdg_refresh(int32_t fd)
{
    return dev_wdg_refresh() ? 0 : -1;
}

void mxwdg_close(int32_t fd)
{
    dev_wdg_stop();
    dev_handle_free((uint32_t)fd);
}
