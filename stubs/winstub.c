/*
 * Stand-in for the Windows host and the LED hardware, for runs and tests under Mono on Linux.
 * One library answers every native name the suite imports (the build links it as
 * libuser32.so, libWtsApi32.so, libsetupapi.so, libhid.so, libinpout32.so, libMSILedDll.so,
 * and maps the GPU libraries to it):
 *   user32     FindWindow finds an X window by title and returns Mono's handle for it (the
 *              top-level's first child); SendMessage/PostMessage post an X ClientMessage of
 *              type _SWF_PostMessageAtom that Mono's Windows Forms turns into a window message.
 *   WtsApi32, device notifications: accepted.
 *   setupapi/hid  device interface paths from the machine description, read at each listing.
 *   inpout32   the chip behind the page/index/data ports 0xA00-0xA02 (a register file seeded
 *              from the machine description) and the SMBus host controllers at 0xF000-0xF0FF.
 *   MSILedDll  the FinTek USB chip: each call is logged and accepted while the chip's USB id
 *              (VID_2C42&PID_1205) is in the machine description; an unplugged chip never answers.
 *   ADL/NDA    GPU counts from the machine description.
 * The machine description is the file named by LEDBAR_MACHINE; device-level writes are appended
 * to the file named by LEDBAR_DEVICE_LOG ("sio PAGE:INDEX=VALUE", "smbus SLAVE CMD=DATA",
 * "fintek TYPE A B C").
 */
#include <X11/Xlib.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* ---- machine description and device log ---- */

typedef void (*line_handler)(const char *value, void *ctx);

/* Calls handler with the rest of each line that starts with "keyword ". */
static void each_line(const char *keyword, line_handler handler, void *ctx)
{
    const char *path = getenv("LEDBAR_MACHINE");
    FILE *f = fopen(path ? path : "machine.txt", "r");
    char line[1024];
    size_t n = strlen(keyword);
    if (!f)
        return;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, keyword, n) == 0 && line[n] == ' ')
            handler(line + n + 1, ctx);
    }
    fclose(f);
}

static void device_log(const char *format, ...)
{
    const char *path = getenv("LEDBAR_DEVICE_LOG");
    FILE *f;
    va_list args;
    if (!path || !(f = fopen(path, "a")))
        return;
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fputc('\n', f);
    fclose(f);
}

static void to_utf8(const wchar16 *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 4 < size; s++) {
        if (*s < 0x80) {
            out[n++] = (char)*s;
        } else if (*s < 0x800) {
            out[n++] = (char)(0xC0 | (*s >> 6));
            out[n++] = (char)(0x80 | (*s & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (*s >> 12));
            out[n++] = (char)(0x80 | ((*s >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (*s & 0x3F));
        }
    }
    out[n] = 0;
}

/* ---- user32 and WtsApi32 ---- */

static Window find_titled(Display *display, Window window, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    char *name = NULL;
    if (XFetchName(display, window, &name) && name) {
        int match = strcmp(name, title) == 0;
        XFree(name);
        if (match)
            return window;
    }
    if (!XQueryTree(display, window, &root, &parent, &children, &count))
        return 0;
    /* Topmost first, as Windows searches in Z order: a newer window of the same title wins. */
    for (i = count; i > 0 && !found; i--)
        found = find_titled(display, children[i - 1], title);
    if (children)
        XFree(children);
    return found;
}

void *FindWindowW(const wchar16 *class_name, const wchar16 *window_name)
{
    char title[512];
    Display *display;
    Window window, root, parent, *children = NULL;
    unsigned int count = 0;
    if (!window_name || !(display = XOpenDisplay(NULL)))
        return NULL;
    to_utf8(window_name, title, sizeof title);
    window = find_titled(display, DefaultRootWindow(display), title);
    if (window && XQueryTree(display, window, &root, &parent, &children, &count) && count > 0)
        window = children[0];
    if (children)
        XFree(children);
    XCloseDisplay(display);
    return (void *)(uintptr_t)window;
}

int PostMessageW(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    XEvent event;
    Display *display = XOpenDisplay(NULL);
    Status sent;
    if (!display)
        return 0;
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)(uintptr_t)hwnd;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)(uintptr_t)hwnd;
    event.xclient.data.l[1] = msg;
    event.xclient.data.l[2] = (long)wparam;
    event.xclient.data.l[3] = (long)lparam;
    sent = XSendEvent(display, (Window)(uintptr_t)hwnd, False, NoEventMask, &event);
    XSync(display, False);
    XCloseDisplay(display);
    return sent != 0;
}

/* Delivered like a posted message; the sender does not wait for the result. */
intptr_t SendMessageW(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    PostMessageW(hwnd, msg, wparam, lparam);
    return 0;
}

void *RegisterDeviceNotificationW(void *recipient, void *filter, int flags) { return recipient; }
int UnregisterDeviceNotification(void *handle) { return 1; }
int WTSRegisterSessionNotification(void *hwnd, int flags) { return 1; }
int WTSUnRegisterSessionNotification(void *hwnd) { return 1; }

/* ---- setupapi and hid ---- */

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { uint32_t size; GUID guid; uint32_t flags; uintptr_t reserved; } DEVICE_INTERFACE_DATA;

static const GUID hid_guid = {0x4D1E55B2, 0xF16F, 0x11CF, {0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30}};
static const GUID monitor_guid = {0xE6F07B5F, 0xEE97, 0x4A90, {0xB0, 0x76, 0x33, 0xF5, 0x7B, 0xF4, 0xEA, 0xA7}};

#define MAX_DEVICES 64
struct device_set { int count; char paths[MAX_DEVICES][512]; };

static void add_device(const char *path, void *ctx)
{
    struct device_set *set = ctx;
    if (set->count < MAX_DEVICES)
        snprintf(set->paths[set->count++], sizeof set->paths[0], "%s", path);
}

void HidD_GetHidGuid(GUID *guid) { *guid = hid_guid; }

/* Monitors are listed for the monitor interface class, HID devices for any other. */
void *SetupDiGetClassDevsW(const GUID *guid, void *enumerator, void *parent, int flags)
{
    struct device_set *set = calloc(1, sizeof *set);
    each_line(memcmp(guid, &monitor_guid, sizeof *guid) == 0 ? "monitor" : "hid", add_device, set);
    return set;
}

int SetupDiEnumDeviceInterfaces(void *handle, void *info, const GUID *guid, int index, DEVICE_INTERFACE_DATA *data)
{
    struct device_set *set = handle;
    if (index < 0 || index >= set->count)
        return 0;
    data->guid = *guid;
    data->reserved = (uintptr_t)index;
    return 1;
}

/* Fills SP_DEVICE_INTERFACE_DETAIL_DATA_W: a 4-byte size, then the UTF-16 path. */
int SetupDiGetDeviceInterfaceDetailW(void *handle, DEVICE_INTERFACE_DATA *data, uint8_t *detail, int size, int *required, void *info)
{
    struct device_set *set = handle;
    const char *path = set->paths[data->reserved];
    int length = (int)strlen(path), need = 4 + (length + 1) * 2, i;
    if (required)
        *required = need;
    if (!detail || size < need)
        return 0;
    for (i = 0; i <= length; i++) {
        wchar16 c = (unsigned char)path[i];
        memcpy(detail + 4 + i * 2, &c, 2);
    }
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *handle)
{
    free(handle);
    return 1;
}

/* ---- inpout32: the chip's page/index/data ports and the SMBus host controllers ---- */

#define PAGE_PORT 0xA00
#define INDEX_PORT 0xA01
#define DATA_PORT 0xA02
#define SMBUS_FIRST 0xF000
#define SMBUS_LAST 0xF0FF

static uint8_t sio[256][256];
static unsigned sio_page = 0xFF, sio_index;
static uint8_t smbus[8][32];
static char seeded_from[1024];

/* "sio PP:II=VV" lines give the register file its values at power-on. */
static void seed_register(const char *value, void *ctx)
{
    unsigned page, index, data;
    if (sscanf(value, "%x:%x=%x", &page, &index, &data) == 3)
        sio[page & 0xFF][index & 0xFF] = (uint8_t)data;
}

/* The register file is seeded again whenever the machine description changes. */
static void seed(void)
{
    const char *path = getenv("LEDBAR_MACHINE");
    if (!path)
        path = "machine.txt";
    if (strcmp(path, seeded_from) == 0)
        return;
    snprintf(seeded_from, sizeof seeded_from, "%s", path);
    memset(sio, 0, sizeof sio);
    each_line("sio", seed_register, NULL);
}

/* Host status +0 (write 1 to clear), control +2, command +3, slave address +4, data 0 +5.
   Starting a byte-data transaction (control 0x48) writes data 0 to the slave's command register. */
static void smbus_write(unsigned port, uint8_t value)
{
    uint8_t *reg = smbus[(port - SMBUS_FIRST) >> 5];
    unsigned offset = port & 0x1F;
    if (offset == 0) {
        reg[0] &= (uint8_t)~value;
        return;
    }
    reg[offset] = value;
    if (offset == 2 && (value & 0x40)) {
        if ((value & 0x1C) == 0x08) {
            device_log("smbus %02X %02X=%02X", reg[4] >> 1, reg[3], reg[5]);
            reg[0] = 0x02;
        } else {
            reg[0] = 0x04;
        }
    }
}

unsigned int IsInpOutDriverOpen(void) { return 1; }

void Out32(short port_address, short data)
{
    unsigned port = (uint16_t)port_address;
    uint8_t value = (uint8_t)data;
    pthread_mutex_lock(&lock);
    seed();
    if (port == PAGE_PORT) {
        sio_page = value;
    } else if (port == INDEX_PORT) {
        sio_index = value;
    } else if (port == DATA_PORT) {
        sio[sio_page][sio_index] = value;
        device_log("sio %02X:%02X=%02X", sio_page, sio_index, value);
    } else if (port >= SMBUS_FIRST && port <= SMBUS_LAST) {
        smbus_write(port, value);
    }
    pthread_mutex_unlock(&lock);
}

short Inp32(short port_address)
{
    unsigned port = (uint16_t)port_address;
    short value = 0xFF;
    pthread_mutex_lock(&lock);
    seed();
    if (port == PAGE_PORT)
        value = (short)sio_page;
    else if (port == INDEX_PORT)
        value = (short)sio_index;
    else if (port == DATA_PORT)
        value = sio[sio_page][sio_index];
    else if (port >= SMBUS_FIRST && port <= SMBUS_LAST)
        value = smbus[(port - SMBUS_FIRST) >> 5][port & 0x1F];
    pthread_mutex_unlock(&lock);
    return value;
}

/* ---- MSILedDll: the FinTek USB chip ---- */

static void find_fintek(const char *value, void *ctx)
{
    if (strstr(value, "VID_2C42&PID_1205"))
        *(int *)ctx = 1;
}

int _SetType(int type, int a, int b, int c)
{
    int present = 0;
    each_line("wmi", find_fintek, &present);
    if (!present)
        return 0;
    device_log("fintek %d %d %d %d", type, a, b, c);
    return 1;
}

/* ---- ADL / NDA: graphics cards, one "adl PARTNUMBER" or "nda PARTNUMBER" line each ----
   Only the card counts: Mono cannot marshal the BSTR fields of the GraphicsInfo structures, so
   the GraphicsInfo calls fail in Mono before they reach a library. */

static void count_card(const char *part, void *ctx)
{
    ++*(int *)ctx;
}

int ADL_GetGPUCounts(int *count)
{
    *count = 0;
    each_line("adl", count_card, count);
    return 1;
}

int NDA_GetGPUCounts(int64_t *count)
{
    int cards = 0;
    each_line("nda", count_card, &cards);
    *count = cards;
    return 1;
}
