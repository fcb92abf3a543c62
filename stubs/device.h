/* Stand-in for the device (not the real hardware): what libcoredll.dll.so, libmxdev.dll.so and
 * libmxwdg.dll.so share. The device keeps its state in a text file, one "key value" line each
 * ($MXDEV_STATE, or mxdev.state in the working folder), and prints what a person would see or
 * hear as "[device] ..." lines on standard error. */
#ifndef DEVICE_H
#define DEVICE_H

#include <stdint.h>

/* CTL_CODE(0, function, 0, 0), as in 020_selmeria/src/mxdevice.cs */
#define CTL(f) ((uint32_t)(f) << 2)
#define IOCTL_LCM_CLEAR          CTL(1)
#define IOCTL_LCM_GOTO_X         CTL(4)
#define IOCTL_LCM_GOTO_Y         CTL(5)
#define IOCTL_LCM_BACKLIGHT_ON   CTL(6)
#define IOCTL_LCM_BACKLIGHT_OFF  CTL(7)
#define IOCTL_KEYPAD_GET_MENU_STATE CTL(41) /* 41 ... 44: menu, select, down, up (da66x.LCM) */
#define IOCTL_LCM_GOTO_XY        CTL(45)
#define IOCTL_RTC_SET            CTL(0x2A)
#define IOCTL_RTC_GET            CTL(0x2B)
#define IOCTL_GET_DIN            CTL(0x50)
#define IOCTL_GET_DOUT           CTL(0x51)
#define IOCTL_SET_DOUT           CTL(0x52)
#define IOCTL_GET_DIN_ALL        CTL(0x53)
#define IOCTL_SET_DEBUG_LED      CTL(0x60)
#define IOCTL_GET_DEBUG_LED      CTL(0x61)
#define IOCTL_SET_LED            CTL(0x62)
#define IOCTL_GET_LED            CTL(0x63)
#define IOCTL_SIGNAL_LED         CTL(0x64)
#define IOCTL_GPIO_BEEP_ON       CTL(0x6A)
#define IOCTL_GPIO_SET_IO        CTL(0x70)
#define IOCTL_GPIO_SET           CTL(0x71)
#define IOCTL_GPIO_GET           CTL(0x72)
#define IOCTL_GET_MODE           CTL(0x80)
#define IOCTL_SET_MODE           CTL(0x81)
#define IOCTL_START_WDG          CTL(0xA4)
#define IOCTL_STOP_WDG           CTL(0xA5)
#define IOCTL_REFRESH_WDG        CTL(0xA6)
#define IOCTL_BUZZER_ON          CTL(0xA7)
#define IOCTL_BUZZER_OFF         CTL(0xA8)
#define IOCTL_SERVICE_CONTROL    ((0x104u << 16) | (7u << 2))
#define SELMERIA_SET_OP_MODE     0x442
#define SELMERIA_GET_OP_MODE     0x443

enum kind { K_NONE, K_UCS, K_NTP, K_PIO, K_DIO, K_LED, K_GIO, K_RTC, K_LCM, K_COM, K_MODE, K_WDG,
            K_MODEM, K_EVENT, K_QUEUE };

/* The state file: dev_get gives a malloc'ed copy of the rest of the key's line, or NULL;
 * dev_put replaces the line (NULL removes it). */
char *dev_get(const char *key);
void dev_put(const char *key, const char *value);
long dev_num(const char *key, long def);
void dev_set_num(const char *key, long value);
char *dev_state_text(void);
void dev_say(const char *fmt, ...);

uint32_t dev_handle_new(int kind);
void dev_handle_free(uint32_t h);

void dev_wdg_start(uint32_t ms);
int dev_wdg_refresh(void);
void dev_wdg_stop(void);

int dev_uart_get(int port);            /* -1 for a port outside 1 ... 16 */
int dev_uart_set(int port, int mode);  /* 0, or -1 for a bad port or mode */

#endif
