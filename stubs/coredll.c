/* Stand-in for the device (not the real hardware): the coredll.dll calls of the Windows CE image
 * that this repository's C# code makes, built as libcoredll.dll.so. It holds the devices opened
 * by name, the state file, the watchdog, events with their interrupts, and message queues. */
#define _GNU_SOURCE
#include "device.h"
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define INVALID_HANDLE ((void *)(intptr_t)-1)
#define HANDLE_BASE 0x100
#define MAX_HANDLES 256
#define INFINITE 0xFFFFFFFFu
#define WAIT_TIMEOUT 0x102
#define RESET_STATUS 1

/* ---- state file ---- */

static pthread_mutex_t state_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static const char *state_path(void)
{
    const char *p = getenv("MXDEV_STATE");
    return (p && *p) ? p : "mxdev.state";
}

char *dev_state_text(void)
{
    FILE *f = fopen(state_path(), "r");
    char *text = NULL;
    size_t size = 0;
    if (f) {
        FILE *out = open_memstream(&text, &size);
        int c;
        while ((c = fgetc(f)) != EOF)
            fputc(c, out);
        fclose(out);
        fclose(f);
        return text;
    }
    return strdup("");
}

/* Length of the line at s when it holds key, else 0; *value is where the value starts. */
static size_t line_of(const char *s, const char *key, const char **value)
{
    size_t len = strcspn(s, "\n"), kl = strlen(key);
    if (len >= kl && strncmp(s, key, kl) == 0 && (len == kl || s[kl] == ' ')) {
        *value = s + (len == kl ? kl : kl + 1);
        return len;
    }
    return 0;
}

static const char *next_line(const char *s)
{
    s += strcspn(s, "\n");
    return *s ? s + 1 : s;
}

char *dev_get(const char *key)
{
    char *result = NULL;
    pthread_mutex_lock(&state_lock);
    char *text = dev_state_text();
    for (const char *s = text; *s; s = next_line(s)) {
        const char *value;
        size_t len = line_of(s, key, &value);
        if (len) {
            result = strndup(value, len - (value - s));
            result[strcspn(result, "\r")] = 0;
            break;
        }
    }
    free(text);
    pthread_mutex_unlock(&state_lock);
    return result;
}

void dev_put(const char *key, const char *value)
{
    pthread_mutex_lock(&state_lock);
    char *text = dev_state_text(), *out = NULL;
    size_t size = 0;
    int done = 0;
    FILE *f = open_memstream(&out, &size);
    for (const char *s = text; *s; s = next_line(s)) {
        const char *v;
        size_t len = strcspn(s, "\n");
        if (line_of(s, key, &v)) {
            if (value && !done)
                fprintf(f, "%s %s\n", key, value);
            done = 1;
        } else if (len) {
            fprintf(f, "%.*s\n", (int)len, s);
        }
    }
    if (value && !done)
        fprintf(f, "%s %s\n", key, value);
    fclose(f);
    FILE *file = fopen(state_path(), "w");
    if (file) {
        fputs(out, file);
        fclose(file);
    }
    free(out);
    free(text);
    pthread_mutex_unlock(&state_lock);
}

long dev_num(const char *key, long def)
{
    char *v = dev_get(key);
    long n = (v && *v) ? strtol(v, NULL, 10) : def;
    free(v);
    return n;
}

void dev_set_num(const char *key, long value)
{
    char buf[32];
    snprintf(buf, sizeof buf, "%ld", value);
    dev_put(key, buf);
}

void dev_say(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    flockfile(stderr);
    fputs("[device] ", stderr);
    vfprintf(stderr, fmt, ap);
    fputc('\n', stderr);
    funlockfile(stderr);
    fflush(stderr);
    va_end(ap);
}

/* ---- handles ---- */

struct event {
    int manual, signaled;
    uint32_t intr;  /* the interrupt bound to it, 0 for none */
    int masked;     /* its interrupt was raised and InterruptDone has not come yet */
};

struct message {
    struct message *next;
    uint32_t len;
    unsigned char data[];
};

struct queue {
    struct queue *next;
    char *name;
    struct message *head, *tail;
};

struct handle {
    int kind, port, read;
    void *obj;
};

static struct handle handles[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;  /* an event set or a message written */
static struct queue *queues;

static struct handle *handle_of(void *h)
{
    uintptr_t i = (uintptr_t)h - HANDLE_BASE;
    return (i < MAX_HANDLES && handles[i].kind != K_NONE) ? &handles[i] : NULL;
}

static uint32_t handle_add(int kind, int port, void *obj)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++)
        if (handles[i].kind == K_NONE) {
            handles[i] = (struct handle){kind, port, 0, obj};
            pthread_mutex_unlock(&lock);
            return HANDLE_BASE + i;
        }
    pthread_mutex_unlock(&lock);
    return (uint32_t)-1;
}

uint32_t dev_handle_new(int kind)
{
    return handle_add(kind, 0, NULL);
}

void dev_handle_free(uint32_t h)
{
    pthread_mutex_lock(&lock);
    struct handle *d = handle_of((void *)(uintptr_t)h);
    if (d) {
        if (d->kind == K_EVENT)
            free(d->obj);
        d->kind = K_NONE;
    }
    pthread_mutex_unlock(&lock);
}

static int device_kind(const char *name, int *port)
{
    static const struct { const char *name; int kind; } names[] = {
        {"UCS1:", K_UCS}, {"NTP0:", K_NTP}, {"PIO1:", K_PIO}, {"DIO1:", K_DIO},
        {"\\\\.\\DIODev", K_DIO}, {"\\\\.\\LEDDev", K_LED}, {"GIO1:", K_GIO}, {"RTC1:", K_RTC},
        {"LCM1:", K_LCM}, {"\\\\.\\ModeDev", K_MODE}, {"\\\\.\\WDGDev", K_WDG}};
    int n = 0;
    for (size_t i = 0; i < sizeof names / sizeof names[0]; i++)
        if (strcmp(name, names[i].name) == 0)
            return names[i].kind;
    if ((sscanf(name, "COM%d:%n", port, &n) == 1 || sscanf(name, "\\\\.\\COM%d%n", port, &n) == 1)
        && n && name[n] == 0 && *port >= 1 && *port <= 16)
        return K_COM;
    return K_NONE;
}

void *CreateFileW(const char *name, uint32_t access, uint32_t share, void *security,
                  uint32_t disposition, uint32_t flags, void *template_file)
{
    int port = 0, kind = name ? device_kind(name, &port) : K_NONE;
    if (kind == K_NONE)
        return INVALID_HANDLE;
    uint32_t h = handle_add(kind, port, NULL);
    return h == (uint32_t)-1 ? INVALID_HANDLE : (void *)(uintptr_t)h;
}

int CloseHandle(void *h)
{
    if (!handle_of(h))
        return 0;
    dev_handle_free((uint32_t)(uintptr_t)h);
    return 1;
}

/* ---- watchdog ---- */

static pthread_mutex_t wdg_lock = PTHREAD_MUTEX_INITIALIZER;
static int wdg_running, wdg_watching;
static uint32_t wdg_ms;
static double wdg_deadline;

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

/* Resets the device when the watchdog has run out: the process ends, as a reboot would. */
static void wdg_check(void)
{
    pthread_mutex_lock(&wdg_lock);
    if (wdg_running && now_ms() >= wdg_deadline) {
        dev_say("watchdog expired after %u ms: device reset", wdg_ms);
        _exit(RESET_STATUS);
    }
    pthread_mutex_unlock(&wdg_lock);
}

static void *wdg_watch(void *arg)
{
    for (;;) {
        usleep(5000);
        wdg_check();
    }
    return NULL;
}

/* A program that returns with the watchdog running still gets reset when its time is up. */
__attribute__((destructor)) static void wdg_at_exit(void)
{
    while (wdg_running) {
        wdg_check();
        usleep(5000);
    }
}

void dev_wdg_start(uint32_t ms)
{
    pthread_mutex_lock(&wdg_lock);
    wdg_ms = ms;
    wdg_deadline = now_ms() + ms;
    wdg_running = 1;
    if (!wdg_watching) {
        pthread_t t;
        wdg_watching = pthread_create(&t, NULL, wdg_watch, NULL) == 0;
        if (wdg_watching)
            pthread_detach(t);
    }
    pthread_mutex_unlock(&wdg_lock);
    dev_say("watchdog started, %u ms", ms);
}

int dev_wdg_refresh(void)
{
    pthread_mutex_lock(&wdg_lock);
    int running = wdg_running;
    if (running)
        wdg_deadline = now_ms() + wdg_ms;
    pthread_mutex_unlock(&wdg_lock);
    if (running)
        dev_say("watchdog refreshed");
    return running;
}

void dev_wdg_stop(void)
{
    pthread_mutex_lock(&wdg_lock);
    int running = wdg_running;
    wdg_running = 0;
    pthread_mutex_unlock(&wdg_lock);
    if (running)
        dev_say("watchdog stopped");
}

/* ---- UART mode registers: 2 bits a port, port 1 in the lowest bits ---- */

static const char *mode_names[] = {"RS-232", "RS-485 2-wire", "RS-422", "RS-485 4-wire"};

int dev_uart_get(int port)
{
    if (port < 1 || port > 16)
        return -1;
    return (int)(((uint32_t)dev_num("uart", 0) >> (2 * (port - 1))) & 3);
}

int dev_uart_set(int port, int mode)
{
    if (port < 1 || port > 16 || mode < 0 || mode > 3)
        return -1;
    uint32_t regs = (uint32_t)dev_num("uart", 0) & ~(3u << (2 * (port - 1)));
    dev_set_num("uart", regs | ((uint32_t)mode << (2 * (port - 1))));
    dev_say("COM%d set to %s", port, mode_names[mode]);
    return 0;
}

/* Sets all the registers at once; each port whose mode changes is printed. */
static void uart_set_all(uint32_t regs)
{
    uint32_t old = (uint32_t)dev_num("uart", 0);
    dev_set_num("uart", regs);
    for (int port = 1; port <= 16; port++) {
        int shift = 2 * (port - 1), mode = (regs >> shift) & 3;
        if (mode != (int)((old >> shift) & 3))
            dev_say("COM%d set to %s", port, mode_names[mode]);
    }
}

/* ---- requests ---- */

typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

static int lcm_x, lcm_y;
static uint32_t gio_data;

#define IN32(i) (((const int32_t *)in)[i])
#define HAS_IN(n) (in && in_size >= (n))
#define HAS_OUT(n) (out && out_size >= (n))

static int set_bit(const char *key, int bit, int on)
{
    long mask = dev_num(key, 0);
    dev_set_num(key, on ? (mask | (1L << bit)) : (mask & ~(1L << bit)));
    return 1;
}

static int service(const void *in, uint32_t in_size)
{
    if (!HAS_IN(4) || memcmp(in, "sync", 4) != 0 || (in_size > 4 && ((const char *)in)[4]))
        return 0;
    dev_set_num("rtc", 0);
    dev_say("clock synchronised with the time server (sync)");
    return 1;
}

static int request(struct handle *d, uint32_t code, void *in, uint32_t in_size, void *out,
                   uint32_t out_size, uint32_t *returned)
{
    switch (d->kind) {
    case K_UCS:
    case K_NTP:
        if (code == IOCTL_SERVICE_CONTROL)
            return service(in, in_size);
        if (d->kind == K_NTP)
            return 0;
        if (code == IOCTL_START_WDG && HAS_IN(4)) {
            dev_wdg_start((uint32_t)IN32(0));
            return 1;
        }
        if (code == IOCTL_REFRESH_WDG)
            return dev_wdg_refresh();
        if (code == IOCTL_STOP_WDG) {
            dev_wdg_stop();
            return 1;
        }
        if (code == IOCTL_BUZZER_ON || code == IOCTL_BUZZER_OFF) {
            dev_say("buzzer %s", code == IOCTL_BUZZER_ON ? "on" : "off");
            return 1;
        }
        return 0;
    case K_PIO:
        if (code != IOCTL_GPIO_BEEP_ON || !in)
            return 0;
        dev_say("beep %u Hz, %u ms", (uint32_t)IN32(0), (uint32_t)IN32(1));
        return 1;
    case K_DIO:
        if ((code == IOCTL_GET_DIN || code == IOCTL_GET_DOUT) && HAS_IN(4)) {
            int port = IN32(0);
            if (port < 0 || port > 7)
                return 0;
            int32_t level = (dev_num(code == IOCTL_GET_DIN ? "din" : "dout", 0) >> port) & 1;
            if (HAS_OUT(8)) {
                ((int32_t *)out)[0] = port;
                ((int32_t *)out)[1] = level;
                *returned = 8;
            } else if (HAS_OUT(4)) {
                *(int32_t *)out = level;
                *returned = 4;
            } else
                return 0;
            return 1;
        }
        if (code == IOCTL_SET_DOUT && HAS_IN(8)) {
            if (IN32(0) < 0 || IN32(0) > 7 || (IN32(1) != 0 && IN32(1) != 1))
                return 0;
            dev_say("digital output %d %s", IN32(0), IN32(1) ? "high" : "low");
            return set_bit("dout", IN32(0), IN32(1));
        }
        if (code == IOCTL_GET_DIN_ALL && HAS_OUT(1)) {
            *(uint8_t *)out = (uint8_t)dev_num("din", 0);
            *returned = 1;
            return 1;
        }
        return 0;
    case K_LED:
        if (code == IOCTL_SET_DEBUG_LED && HAS_IN(4)) {
            dev_set_num("debug_led", (uint32_t)IN32(0));
            dev_say("debug LEDs %u", (uint32_t)IN32(0));
            return 1;
        }
        if (code == IOCTL_GET_DEBUG_LED && HAS_OUT(4)) {
            *(uint32_t *)out = (uint32_t)dev_num("debug_led", 0);
            *returned = 4;
            return 1;
        }
        if (code == IOCTL_SET_LED && HAS_IN(8) && IN32(0) >= 0 && IN32(0) < 32) {
            dev_say("LED %d %s", IN32(0), IN32(1) ? "on" : "off");
            return set_bit("gpio", IN32(0), IN32(1) != 0);
        }
        if (code == IOCTL_GET_LED && HAS_IN(4) && HAS_OUT(4) && IN32(0) >= 0 && IN32(0) < 32) {
            *(uint32_t *)out = (dev_num("gpio", 0) >> IN32(0)) & 1;
            *returned = 4;
            return 1;
        }
        return 0;
    case K_GIO:
        if (code == IOCTL_GPIO_SET_IO || code == IOCTL_GPIO_SET) {
            uint32_t value = HAS_IN(4) ? (uint32_t)IN32(0) : (uint32_t)(uintptr_t)in;
            if (code == IOCTL_GPIO_SET)
                gio_data = value;
            dev_say("GPIO %s %#x", code == IOCTL_GPIO_SET ? "data" : "directions", value);
            return 1;
        }
        if (code == IOCTL_GPIO_GET && HAS_OUT(4)) {
            *(uint32_t *)out = gio_data;
            *returned = 4;
            return 1;
        }
        return 0;
    case K_RTC:
        if (code == IOCTL_RTC_GET && HAS_OUT(sizeof(SYSTEMTIME))) {
            time_t t = time(NULL) + dev_num("rtc", 0);
            struct tm tm;
            gmtime_r(&t, &tm);
            *(SYSTEMTIME *)out = (SYSTEMTIME){tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_wday,
                                              tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec, 0};
            *returned = sizeof(SYSTEMTIME);
            return 1;
        }
        if (code == IOCTL_RTC_SET && HAS_IN(sizeof(SYSTEMTIME))) {
            const SYSTEMTIME *st = in;
            struct tm tm = {.tm_year = st->wYear - 1900, .tm_mon = st->wMonth - 1, .tm_mday = st->wDay,
                            .tm_hour = st->wHour, .tm_min = st->wMinute, .tm_sec = st->wSecond};
            dev_set_num("rtc", (long)(timegm(&tm) - time(NULL)));
            dev_say("RTC set to %04u-%02u-%02u %02u:%02u:%02u", st->wYear, st->wMonth, st->wDay,
                    st->wHour, st->wMinute, st->wSecond);
            return 1;
        }
        return 0;
    case K_LCM:
        if (code == IOCTL_LCM_CLEAR) {
            lcm_x = lcm_y = 0;
            dev_say("LCM cleared");
            return 1;
        }
        if ((code == IOCTL_LCM_GOTO_X || code == IOCTL_LCM_GOTO_Y) && HAS_IN(1)) {
            *(code == IOCTL_LCM_GOTO_X ? &lcm_x : &lcm_y) = *(const uint8_t *)in;
            return 1;
        }
        if (code == IOCTL_LCM_GOTO_XY && HAS_IN(2)) {
            lcm_x = ((const uint8_t *)in)[0];
            lcm_y = ((const uint8_t *)in)[1];
            return 1;
        }
        if (code == IOCTL_LCM_BACKLIGHT_ON || code == IOCTL_LCM_BACKLIGHT_OFF) {
            dev_say("LCM backlight %s", code == IOCTL_LCM_BACKLIGHT_ON ? "on" : "off");
            return 1;
        }
        if (code >= IOCTL_KEYPAD_GET_MENU_STATE && code <= IOCTL_KEYPAD_GET_MENU_STATE + CTL(3)
            && HAS_OUT(1)) {
            int key = (code - IOCTL_KEYPAD_GET_MENU_STATE) >> 2;
            *(uint8_t *)out = (dev_num("keypad", 0) >> key) & 1;
            *returned = 1;
            return 1;
        }
        return 0;
    case K_COM:
    case K_MODE:
        if ((code == SELMERIA_SET_OP_MODE && d->kind == K_COM) || code == IOCTL_SET_MODE) {
            if (code == SELMERIA_SET_OP_MODE && in_size == 1 && in)
                return dev_uart_set(d->port, *(const uint8_t *)in) == 0;
            if (!HAS_IN(4))
                return 0;
            uart_set_all((uint32_t)IN32(0));
            return 1;
        }
        if (((code == SELMERIA_GET_OP_MODE && d->kind == K_COM) || code == IOCTL_GET_MODE) && HAS_OUT(4)) {
            if (code == SELMERIA_GET_OP_MODE && HAS_IN(4)) {
                int mode = dev_uart_get(IN32(0));
                if (mode < 0)
                    return 0;
                *(uint32_t *)out = (uint32_t)mode;
            } else
                *(uint32_t *)out = (uint32_t)dev_num("uart", 0);
            *returned = 4;
            return 1;
        }
        return 0;
    case K_MODEM:
        if (code != IOCTL_SIGNAL_LED || !HAS_IN(4))
            return 0;
        dev_say("signal LED shows strength %d", IN32(0));
        return 1;
    }
    return 0;
}

int DeviceIoControl(void *h, uint32_t code, void *in, uint32_t in_size, void *out,
                    uint32_t out_size, uint32_t *returned, void *overlapped)
{
    uint32_t none = 0;
    struct handle *d = handle_of(h);
    return d ? request(d, code, in, in_size, out, out_size, returned ? returned : &none) : 0;
}

int WriteFile(void *h, const char *buffer, int32_t length, int32_t *written, void *overlapped)
{
    struct handle *d = handle_of(h);
    if (!d || d->kind != K_LCM || length < 0)
        return 0;
    dev_say("LCM at %d,%d: %.*s", lcm_x, lcm_y, length, buffer);
    lcm_x += length;
    if (written)
        *written = length;
    return 1;
}

/* ---- events and interrupts: a pending key in "keys" raises its interrupt ---- */

static int take_key(uint32_t intr)
{
    int taken = 0;
    pthread_mutex_lock(&state_lock);
    char *keys = dev_get("keys");
    if (keys) {
        char *rest = malloc(strlen(keys) + 2), *save = NULL;
        rest[0] = 0;
        for (char *t = strtok_r(keys, " \t", &save); t; t = strtok_r(NULL, " \t", &save)) {
            if (!taken && strtoul(t, NULL, 10) == intr)
                taken = 1;
            else
                strcat(strcat(rest, *rest ? " " : ""), t);
        }
        if (taken)
            dev_put("keys", *rest ? rest : NULL);
        free(rest);
        free(keys);
    }
    pthread_mutex_unlock(&state_lock);
    return taken;
}

void *CreateEvent(void *security, int manual, int initial, const char *name)
{
    struct event *e = calloc(1, sizeof *e);
    e->manual = manual;
    e->signaled = initial;
    uint32_t h = handle_add(K_EVENT, 0, e);
    return h == (uint32_t)-1 ? NULL : (void *)(uintptr_t)h;
}

/* The event that the interrupt is bound to, or NULL; called under lock. */
static struct event *bound_to(uint32_t intr)
{
    for (int i = 0; i < MAX_HANDLES; i++)
        if (handles[i].kind == K_EVENT && ((struct event *)handles[i].obj)->intr == intr)
            return handles[i].obj;
    return NULL;
}

/* An interrupt is bound to one event at a time, as on the device. */
int InterruptInitialize(uint32_t intr, void *event, void *data, uint32_t size)
{
    pthread_mutex_lock(&lock);
    struct handle *d = handle_of(event);
    int ok = d && d->kind == K_EVENT && !bound_to(intr);
    if (ok) {
        ((struct event *)d->obj)->intr = intr;
        ((struct event *)d->obj)->masked = 0;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* A raised interrupt stays masked until its handler says it is done. */
void InterruptDone(uint32_t intr)
{
    pthread_mutex_lock(&lock);
    struct event *e = bound_to(intr);
    if (e)
        e->masked = 0;
    pthread_mutex_unlock(&lock);
}

void InterruptDisable(uint32_t intr)
{
    pthread_mutex_lock(&lock);
    struct event *e = bound_to(intr);
    if (e)
        e->intr = 0;
    pthread_mutex_unlock(&lock);
}

/* Signalled: an event that is set (or whose interrupt is pending), a read queue holding a
 * message. */
static int signalled(struct handle *d)
{
    if (d->kind == K_QUEUE)
        return d->read && ((struct queue *)d->obj)->head != NULL;
    struct event *e = d->obj;
    if (!e->signaled && e->intr && !e->masked && take_key(e->intr))
        e->signaled = e->masked = 1;
    if (!e->signaled)
        return 0;
    if (!e->manual)
        e->signaled = 0;
    return 1;
}

static struct timespec deadline_of(uint32_t ms)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    t.tv_sec += ms / 1000;
    t.tv_nsec += (ms % 1000) * 1000000L;
    if (t.tv_nsec >= 1000000000L) {
        t.tv_sec++;
        t.tv_nsec -= 1000000000L;
    }
    return t;
}

/* Waits under lock until the handle is signalled; an interrupt is looked for every 20 ms. */
static int wait_for(struct handle *d, uint32_t ms)
{
    double end = now_ms() + ms;
    while (!signalled(d)) {
        double left = end - now_ms();
        if (ms != INFINITE && left <= 0)
            return 0;
        struct timespec t = deadline_of(ms == INFINITE || left > 20 ? 20 : (uint32_t)left + 1);
        pthread_cond_timedwait(&changed, &lock, &t);
        if (!d->kind)
            return 0;
    }
    return 1;
}

uint32_t WaitForSingleObject(void *h, uint32_t ms)
{
    pthread_mutex_lock(&lock);
    struct handle *d = handle_of(h);
    uint32_t result = 0xFFFFFFFFu;
    if (d && (d->kind == K_EVENT || d->kind == K_QUEUE))
        result = wait_for(d, ms) ? 0 : WAIT_TIMEOUT;
    pthread_mutex_unlock(&lock);
    return result;
}

/* ---- message queues, one a name, shared by all its handles ---- */

typedef struct {
    uint32_t dwSize, dwFlags, dwMaxMessages, cbMaxMessage;
    int32_t bReadAccess;
} MSGQUEUEOPTIONS;

void *CreateMsgQueue(const char *name, const MSGQUEUEOPTIONS *options)
{
    pthread_mutex_lock(&lock);
    struct queue *q = queues;
    while (q && !(name && q->name && strcmp(q->name, name) == 0))
        q = q->next;
    if (!q) {
        q = calloc(1, sizeof *q);
        q->name = name ? strdup(name) : NULL;
        q->next = queues;
        queues = q;
    }
    pthread_mutex_unlock(&lock);
    uint32_t h = handle_add(K_QUEUE, 0, q);
    if (h == (uint32_t)-1)
        return NULL;
    handles[h - HANDLE_BASE].read = options && options->bReadAccess;
    return (void *)(uintptr_t)h;
}

int WriteMsgQueue(void *h, const void *buffer, uint32_t size, uint32_t timeout, uint32_t flags)
{
    pthread_mutex_lock(&lock);
    struct handle *d = handle_of(h);
    int ok = d && d->kind == K_QUEUE && !d->read;
    if (ok) {
        struct queue *q = d->obj;
        struct message *m = malloc(sizeof *m + size);
        m->next = NULL;
        m->len = size;
        memcpy(m->data, buffer, size);
        if (q->tail)
            q->tail->next = m;
        else
            q->head = m;
        q->tail = m;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int ReadMsgQueue(void *h, void *buffer, uint32_t size, uint32_t *read, uint32_t timeout,
                 uint32_t *flags)
{
    pthread_mutex_lock(&lock);
    struct handle *d = handle_of(h);
    int ok = d && d->kind == K_QUEUE && d->read && wait_for(d, timeout);
    if (ok) {
        struct queue *q = d->obj;
        struct message *m = q->head;
        q->head = m->next;
        if (!q->head)
            q->tail = NULL;
        memcpy(buffer, m->data, m->len < size ? m->len : size);
        if (read)
            *read = m->len < size ? m->len : size;
        if (flags)
            *flags = 0;
        free(m);
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int CloseMsgQueue(void *h)
{
    return CloseHandle(h);
}
