/* Stand-in for the device (not the real hardware): the vendor library mxdev.dll as this
 * repository's C# code calls it, built as libmxdev.dll.so: BIOS status, UART modes and the
 * cellular modem with its SIM card and stored short messages, all kept in the state file. */
#define _GNU_SOURCE
#include "device.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_SMS 30

/* ---- BIOS ---- */

uint8_t Get_BIOS_Status(void) { return (uint8_t)dev_num("bios_status", 0); }
uint8_t bios_get_status(void) { return Get_BIOS_Status(); }
int32_t Get_Boot_ErrorCode(void) { return (int32_t)dev_num("boot_error", 0); }
int32_t Get_Temperature_Status(void) { return dev_num("temperature_alarm", 0) != 0; }

/* ---- UART modes ---- */

int32_t GetUARTMode(int32_t port) { return dev_uart_get(port); }
int32_t SetUARTMode(int32_t port, int32_t mode) { return dev_uart_set(port, mode); }

/* ---- SIM card ---- */

/* 0 ready, 1 no SIM card, 2 the PIN wanted, 3 the PUK wanted */
static int sim_status(void)
{
    if (!dev_num("sim", 1))
        return 1;
    if (dev_num("pin_attempts", 3) <= 0)
        return 3;
    return (dev_num("pin_enabled", 0) && !dev_num("pin_ok", 0)) ? 2 : 0;
}

/* The PIN checked by the SIM: a wrong one costs an attempt, the right one restores them. */
static int check_pin(const char *pin)
{
    int status = sim_status();
    if (status == 1 || status == 3 || !pin)
        return -1;
    char *right = dev_get("pin");
    int ok = strcmp(pin, right ? right : "0000") == 0;
    free(right);
    if (!ok) {
        long left = dev_num("pin_attempts", 3) - 1;
        dev_set_num("pin_attempts", left);
        dev_say("SIM: wrong PIN, %ld attempts left", left);
        return -1;
    }
    dev_set_num("pin_attempts", 3);
    dev_set_num("pin_ok", 1);
    return 0;
}

static int enable_pin(const char *pin, int enable)
{
    if (check_pin(pin) != 0)
        return -1;
    dev_set_num("pin_enabled", enable != 0);
    dev_say("SIM: PIN %s", enable ? "enabled" : "disabled");
    return 0;
}

static int change_pin(const char *old_pin, const char *new_pin)
{
    if (!new_pin || check_pin(old_pin) != 0)
        return -1;
    dev_put("pin", new_pin);
    dev_say("SIM: PIN changed");
    return 0;
}

/* The PUK unlocks the SIM and sets the PIN given (NULL keeps the PIN). */
static int unlock_sim(const char *puk, const char *new_pin)
{
    char *right = dev_get("puk");
    int ok = dev_num("sim", 1) && puk && strcmp(puk, right ? right : "12345678") == 0;
    free(right);
    if (!ok)
        return -1;
    if (new_pin)
        dev_put("pin", new_pin);
    dev_set_num("pin_attempts", 3);
    dev_set_num("pin_ok", 1);
    dev_say("SIM: unlocked with the PUK");
    return 0;
}

/* ---- modem ---- */

static int connect_gprs(void)
{
    if (sim_status() != 0)
        return -1;
    dev_set_num("connected", 1);
    dev_say("GPRS connected");
    return 0;
}

static int disconnect_gprs(void)
{
    dev_set_num("connected", 0);
    dev_say("GPRS disconnected");
    return 0;
}

/* The modem's answer to an AT command, from its state; NULL for ERROR. */
static char *at_answer(const char *command)
{
    char cmd[64], *answer = NULL;
    snprintf(cmd, sizeof cmd, "%s", command ? command : "");
    cmd[strcspn(cmd, "\r\n")] = 0;
    static const char *pin_states[] = {"READY", NULL, "SIM PIN", "SIM PUK"};
    if (strcasecmp(cmd, "AT") == 0)
        answer = strdup("OK");
    else if (strcasecmp(cmd, "AT+CSQ") == 0)
        asprintf(&answer, "+CSQ: %ld,99\r\nOK", dev_num("signal", 20));
    else if (strcasecmp(cmd, "AT+CPIN?") == 0 && pin_states[sim_status()])
        asprintf(&answer, "+CPIN: %s\r\nOK", pin_states[sim_status()]);
    return answer;
}

static int send_sms(const char *phone, const char *text)
{
    if (sim_status() != 0 || !phone || !*phone)
        return -1;
    dev_say("SMS sent to %s: %s", phone, text ? text : "");
    return 0;
}

struct sms {
    int read;
    char date[16], time[16], phone[32];
    char *text;
};

/* Reads stored message n; with mark, it is marked read. */
static int get_sms(int n, struct sms *m, int mark)
{
    char key[16];
    int off = 0;
    if (sim_status() != 0)
        return -1;
    snprintf(key, sizeof key, "sms %d", n);
    char *line = dev_get(key);
    if (!line || sscanf(line, "%d %15s %15s %31s %n", &m->read, m->date, m->time, m->phone, &off) < 4
        || !off) {
        free(line);
        return -1;
    }
    m->text = strdup(line + off);
    if (mark && !m->read) {
        line[0] = '1';
        dev_put(key, line);
    }
    free(line);
    return 0;
}

static int delete_sms(int n)
{
    char key[16];
    snprintf(key, sizeof key, "sms %d", n);
    char *line = dev_get(key);
    if (sim_status() != 0 || !line) {
        free(line);
        return -1;
    }
    free(line);
    dev_put(key, NULL);
    dev_say("SMS %d deleted", n);
    return 0;
}

uint32_t cellular_modem_open(void) { return dev_handle_new(K_MODEM); }
void cellular_modem_close(uint32_t fd) { dev_handle_free(fd); }

int32_t wcs_cellular_modem_send_cmd(uint32_t fd, const char *atcmd, char **recv, uint32_t timeout)
{
    char *answer = at_answer(atcmd);
    *recv = strdup(answer ? answer : "ERROR");
    free(answer);
    return answer ? 0 : -1;
}

int32_t cellular_modem_gprs_get_signal_strength(uint32_t fd) { return (int32_t)dev_num("signal", 20); }
int32_t wcs_cellular_modem_gprs_establish_connection(uint32_t fd, const char *user, const char *password) { return connect_gprs(); }
int32_t cellular_modem_gprs_abort_connection(uint32_t fd) { return disconnect_gprs(); }
int32_t cellular_modem_gprs_check_connection_status(uint32_t fd) { return dev_num("connected", 0) ? 0 : 1; }
int32_t cellular_modem_gprs_diagnose_status(uint32_t fd) { return (int32_t)dev_num("diagnose", 0); }
int32_t cellular_modem_gprs_get_module_temperature(uint32_t fd) { return (int32_t)dev_num("module_temperature", 40); }

int32_t cellular_modem_sms_set_storage_base(uint32_t fd, int32_t mode)
{
    if (mode < 0 || mode > 2)
        return -1;
    dev_set_num("sms_storage", mode);
    return 0;
}

int32_t cellular_modem_sms_get_storage_base(uint32_t fd) { return (int32_t)dev_num("sms_storage", 0); }

int32_t cellular_modem_sms_get_message_count(uint32_t fd, int32_t *maximum)
{
    if (sim_status() != 0)
        return -1;
    char *text = dev_state_text();
    int count = 0;
    for (const char *s = text; s; s = strchr(s, '\n'), s = s ? s + 1 : NULL)
        count += strncmp(s, "sms ", 4) == 0;
    free(text);
    *maximum = MAX_SMS;
    return count;
}

int32_t wcs_cellular_modem_sms_send_message(uint32_t fd, uint32_t mode, const char *phone, const char *text, uint32_t pdu_length)
{
    return send_sms(phone, text);
}

int32_t wcs_cellular_modem_sms_recv_message(uint32_t fd, int32_t index, uint32_t mode, char **phone,
                                            char **text, char **date, char **time, int32_t *read,
                                            int32_t *text_length)
{
    struct sms m;
    if (get_sms(index, &m, 1) != 0)
        return -1;
    *phone = strdup(m.phone);
    *date = strdup(m.date);
    *time = strdup(m.time);
    *text = m.text;
    *read = m.read;
    *text_length = (int32_t)strlen(m.text);
    return 0;
}

int32_t cellular_modem_sms_delete_message(uint32_t fd, int32_t index) { return delete_sms(index); }
int32_t cellular_modem_sim_get_sim_card_status(uint32_t fd) { return sim_status(); }
int32_t cellular_modem_sim_get_pin_attempt_count(uint32_t fd) { return (int32_t)dev_num("pin_attempts", 3); }
int32_t wcs_cellular_modem_sim_authenticate_pin_code(uint32_t fd, const char *pin) { return check_pin(pin); }
int32_t wcs_cellular_modem_sim_assign_pin_code(uint32_t fd, const char *old_pin, const char *new_pin) { return change_pin(old_pin, new_pin); }
int32_t wcs_cellular_modem_sim_unlock_pin_code(uint32_t fd, const char *puk, const char *new_pin) { return unlock_sim(puk, new_pin); }
int32_t wcs_cellular_modem_sim_enable_pin_code(uint32_t fd, const char *pin, int32_t enable) { return enable_pin(pin, enable); }
int32_t cellular_modem_sim_get_pin_enable_status(uint32_t fd) { return (int32_t)dev_num("pin_enabled", 0); }

/* ---- the older modem API (GPRSFunction): NUL-terminated byte strings ---- */

int32_t GPRSConnect(int32_t connect, int32_t reconnect, int32_t interval) { return connect ? connect_gprs() : disconnect_gprs(); }
int32_t GPRSAutoDetect(void) { return sim_status() == 1 ? -1 : 0; }
int32_t DetectConnection(void) { return dev_num("connected", 0) != 0; }
int32_t GetGPRSError(void) { return (int32_t)dev_num("gprs_error", 0); }
int32_t SendSMS(const char *phone, const char *message) { return send_sms(phone, message); }
int32_t GetPINLockStatus(void) { return sim_status(); }
int32_t PINAuthenticate(const char *pin) { return check_pin(pin); }
int32_t PUKAuthenticate(const char *puk) { return unlock_sim(puk, NULL); }
int32_t PINEnable(const char *pin) { return enable_pin(pin, 1); }
int32_t PINDisable(const char *pin) { return enable_pin(pin, 0); }
int32_t SetPINCode(const char *old_pin, const char *new_pin) { return change_pin(old_pin, new_pin); }
int32_t DeleteSMS(uint32_t id) { return delete_sms((int)id); }

const char *tSendATCommand(const char *command)
{
    static char reply[256];
    char *answer = at_answer(command);
    snprintf(reply, sizeof reply, "%s", answer ? answer : "ERROR");
    free(answer);
    return reply;
}

/* The message as the device hands it over: fields held by value (alvinia.SMS_r). */
static struct {
    char date[16], time[16], status[16], phone[32], message[512];
} received;

const void *ReceiveSMS(uint32_t id)
{
    struct sms m;
    if (get_sms((int)id, &m, 1) != 0)
        return NULL;
    memset(&received, 0, sizeof received);
    strcpy(received.date, m.date);
    strcpy(received.time, m.time);
    strcpy(received.status, m.read ? "READ" : "UNREAD");
    strcpy(received.phone, m.phone);
    snprintf(received.message, sizeof received.message, "%s\r", m.text);
    free(m.text);
    return &received;
}
