/* Stand-in for the native camera-control library solmetorCamCtrl.dll: the 61 functions that
 * solmetorCamCtrlLibrary's SolmetorCamCtrl P/Invokes, written from those declarations. It
 * holds three simulated cameras in memory (info strings, features of each type with limits and
 * enum entries, a register space, an image generated per grab from the frame number and pixel
 * position), the colour conversions that SolmetorConvertColor names, and settings import/export
 * to XML or JSON files. solmetorCamCtrlLibrary.csproj builds it with gcc into
 * libsolmetorCamCtrl.so, a name Mono's DllImport finds for "solmetorCamCtrl.dll". */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { E_NOT_INIT = -1002, E_BUSY = -1004, E_STATE = -1005, E_NOT_FOUND = -1007, E_NO_MORE = -1008,
       E_PARAM = -1009, E_TIMEOUT = -1011, E_ABORTED = -1012, E_SMALL = -1013, E_OPEN_FILE = -1014,
       E_FORMAT = -1016, E_MEMORY = -1017, E_NOT_SUPPORTED = -1022, E_NO_DATA = -1032, E_NO_DEVICE = -1037 };
enum { NEW_IMAGE, GRAB_ERROR, GRAB_TIMEOUT };                       /* SolmetorGrabEventId */
enum { EV_EXPOSURE_END = 0x14, EV_TRANSFER_START = 0x18, EV_TRANSFER_END = 0x1C, EV_OVER_TRIGGER = 0x20,
       EV_TRIGGER_START = 0x2C };                                  /* SolmetorEventId */

/* The marshalled layouts of SolmetorImage, SolmetorBuffer (bool is a 4-byte BOOL) and SolmetorEvent. */
typedef struct { int32_t width, height, step, channels; uint8_t *pImage; } CVSIMAGE;
typedef struct { int32_t isAlloced; uint64_t blockID, timestamp; uint32_t size; CVSIMAGE image; } CVSBUFFER;
typedef struct { int32_t id; uint64_t timestamp; void *data; uint32_t dataLength; } CVSEVENT;
typedef void (*GrabCallback)(int eventID, CVSBUFFER *buffer, void *user);
typedef void (*EventCallback)(CVSEVENT event, void *user);

/* A feature: type I(nt) F(loat) B(ool) E(num) S(tring) C(ommand); access r(ead-only), w(ritable),
 * s (writable while not acquiring); vis is SolmetorVisibility. Enum entries are "Name=value,...". */
typedef struct { const char *name; char type, acc; int vis; int64_t i, min, max, inc; double f, fmin, fmax;
                 char s[64]; const char *ents; } Feat;
#define NCAM 3
#define NFEAT 20
#define REGSIZE 4096
#define REG_USER_ID 0xE8 /* 16 bytes, as the GigE Vision bootstrap's user-defined name */
typedef struct { const char *model, *serial, *version, *mac, *ip, *iface, *speed, *formats; int sw, sh, reply_ms; } Model;
static const Model models[NCAM] = {
    { "SMC-G130M", "S1000001", "1.4.2", "00:1C:A1:00:00:01", "169.254.10.11", "GigEVision", "1000 Mbps",
      "Mono8=0x01080001,Mono10=0x01100003,Mono10p=0x010A0046,Mono12=0x01100005,Mono12p=0x010C0047", 1280, 1024, 5 },
    { "SMC-G500C", "S1000002", "2.0.1", "00:1C:A1:00:00:02", "169.254.10.12", "GigEVision", "1000 Mbps",
      "BayerRG8=0x01080009,BayerRG10=0x0110000D,BayerRG10p=0x010A0058,BayerRG12=0x01100011,BayerRG12p=0x010C0059,"
      "RGB8=0x02180014,YUV422_8=0x02100032", 2448, 2048, 40 },
    { "SMC-U30M", "S2000001", "1.0.0", "", "", "USB3Vision", "5000 Mbps",
      "Mono8=0x01080001,Mono12=0x01100005", 640, 480, 0 },
};
typedef struct { const Model *m; Feat feat[NFEAT]; int nfeat, ctrl; uint8_t reg[REGSIZE]; } Cam;

typedef struct {
    int open, control, log, acq;
    Cam *cam;
    uint32_t timeout, nbuf, count, errors, window;
    volatile int abort, trig;
    uint64_t taken;
    double t0, tfirst, tlast;
    GrabCallback gcb[3]; void *guser[3];
    EventCallback ecb[10]; void *euser[10];
    int err; char msg[200];
} Dev;
#define NDEV 8
#define NBUFS 256

static int g_init, g_err, nfound, found[NCAM];
static char g_msg[200];
static Cam cams[NCAM];
static Dev devs[NDEV];
static struct { uint8_t *p; size_t cap; } bufs[NBUFS];

static double now(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec + t.tv_nsec / 1e9; }

/* Records a failure as the last error (of the device, if any, and of the system) and returns it. */
static int fail(Dev *d, int code, const char *fmt, ...)
{
    va_list a; va_start(a, fmt); vsnprintf(g_msg, sizeof g_msg, fmt, a); va_end(a);
    g_err = code;
    if (d) {
        d->err = code; strcpy(d->msg, g_msg);
        if (d->log) fprintf(stderr, "solmetorCamCtrl: handle %d: %s (%d)\n", (int)(d - devs), g_msg, code);
    }
    return code;
}
#define INIT() if (!g_init) return fail(NULL, E_NOT_INIT, "system not initialized")
#define DEV(h) INIT(); if ((h) < 0 || (h) >= NDEV || !devs[h].open) return fail(NULL, E_NO_DEVICE, "invalid device handle %d", (h)); Dev *d = &devs[h]

static Feat *find(Dev *d, const char *name, char type)
{
    for (int k = 0; name && k < d->cam->nfeat; k++)
        if (!strcmp(d->cam->feat[k].name, name)) {
            if (type && d->cam->feat[k].type != type) { fail(d, E_PARAM, "feature %s is not of type %c", name, type); return NULL; }
            return &d->cam->feat[k];
        }
    fail(d, E_NOT_FOUND, "feature %s not found", name ? name : "(null)");
    return NULL;
}
static Feat *feat_of(Cam *c, const char *name) { Dev t = { .cam = c }; return find(&t, name, 0); }

/* Entry idx of an enum list (idx < 0: the entry named name): copies its name to out, its value to
 * val, returns its index, or -1 if there is none. */
static int entry(const char *ents, int idx, const char *name, char *out, int64_t *val)
{
    char nm[64];
    for (int k = 0; *ents; k++) {
        size_t n = strcspn(ents, "=");
        snprintf(nm, sizeof nm, "%.*s", (int)n, ents);
        char *end; int64_t v = strtoll(ents + n + 1, &end, 0);
        if (k == idx || (idx < 0 && name && !strcmp(nm, name))) {
            if (out) strcpy(out, nm);
            if (val) *val = v;
            return k;
        }
        ents = *end ? end + 1 : end;
    }
    return -1;
}
static int entry_count(const char *ents) { int n = 0; while (entry(ents, n, NULL, NULL, NULL) >= 0) n++; return n; }

/* Pixel layout: container bits per sample, samples per pixel, significant bits per sample. */
typedef struct { int bits, spp, depth; } Layout;
static Layout layout_of(const char *fmt)
{
    if (!strncmp(fmt, "RGB", 3)) return (Layout){ 8, 3, 8 };
    if (!strncmp(fmt, "YUV", 3)) return (Layout){ 8, 2, 8 };
    int depth = atoi(fmt + strcspn(fmt, "0123456789"));
    return (Layout){ fmt[strlen(fmt) - 1] == 'p' ? depth : depth > 8 ? 16 : 8, 1, depth };
}
static Layout cam_layout(Cam *c, int *w, int *h, int *step)
{
    char fmt[64];
    entry(feat_of(c, "PixelFormat")->ents, (int)feat_of(c, "PixelFormat")->i, NULL, fmt, NULL);
    Layout l = layout_of(fmt);
    *w = (int)feat_of(c, "Width")->i; *h = (int)feat_of(c, "Height")->i;
    *step = (*w * l.spp * l.bits + 7) / 8;
    return l;
}

/* Samples are packed LSB first, as GenICam's packed formats and little-endian 16-bit ones are. */
static unsigned getb(const uint8_t *p, size_t i, int n)
{
    if (n == 8) return p[i];
    unsigned v = 0;
    for (size_t b = i * n, k = 0; k < (size_t)n; k++, b++) v |= ((p[b >> 3] >> (b & 7)) & 1u) << k;
    return v;
}
static void putb(uint8_t *p, size_t i, int n, unsigned v)
{
    if (n == 8) { p[i] = (uint8_t)v; return; }
    for (size_t b = i * n, k = 0; k < (size_t)n; k++, b++)
        p[b >> 3] = (uint8_t)((p[b >> 3] & ~(1u << (b & 7))) | (((v >> k) & 1u) << (b & 7)));
}

/* Buffers this library allocated, with their capacity. A buffer whose pImage is one of them is
 * filled in place; any other (a default one, or one the caller only receives) gets a new one. */
static int ensure(CVSBUFFER *b, size_t need)
{
    for (int k = 0; k < NBUFS; k++)
        if (bufs[k].p && bufs[k].p == b->image.pImage) return bufs[k].cap < need ? E_SMALL : 0;
    for (int k = 0; k < NBUFS; k++)
        if (!bufs[k].p) {
            if (!(bufs[k].p = malloc(need))) return E_MEMORY;
            bufs[k].cap = need;
            memset(b, 0, sizeof *b);
            b->isAlloced = 1; b->image.pImage = bufs[k].p;
            return 0;
        }
    return E_MEMORY;
}
static void set_image(CVSBUFFER *b, int w, int h, int step, int ch, size_t size)
{
    b->size = (uint32_t)size; b->image.width = w; b->image.height = h; b->image.step = step; b->image.channels = ch;
}

static void cam_reset(Cam *c, const Model *m)
{
    memset(c, 0, sizeof *c);
    c->m = m;
    Feat f[] = {
        { "DeviceVendorName", 'S', 'r', 0, .s = "Solmetor" },
        { "DeviceModelName", 'S', 'r', 0 }, { "DeviceSerialNumber", 'S', 'r', 0 }, { "DeviceVersion", 'S', 'r', 1 },
        { "DeviceUserID", 'S', 'w', 0, .max = 15 },
        { "Width", 'I', 's', 0, 640, 64, m->sw, 8 }, { "Height", 'I', 's', 0, 480, 64, m->sh, 2 },
        { "PixelFormat", 'E', 's', 0, .ents = m->formats }, { "PayloadSize", 'I', 'r', 2, .inc = 1 },
        { "ExposureTime", 'F', 'w', 0, .f = 10000, .fmin = 10, .fmax = 1e6 },
        { "Gain", 'F', 'w', 1, .fmin = 0, .fmax = 24 }, { "BlackLevel", 'F', 'w', 2, .f = 4, .fmax = 255 },
        { "AcquisitionFrameRate", 'F', 's', 0, .f = 30, .fmin = 1, .fmax = 120 },
        { "ReverseX", 'B', 'w', 1 }, { "TriggerMode", 'E', 's', 0, .ents = "Off=0,On=1" },
        { "TriggerSoftware", 'C', 'w', 0 },
    };
    memcpy(c->feat, f, sizeof f);
    c->nfeat = sizeof f / sizeof f[0];
    strcpy(feat_of(c, "DeviceModelName")->s, m->model);
    strcpy(feat_of(c, "DeviceSerialNumber")->s, m->serial);
    strcpy(feat_of(c, "DeviceVersion")->s, m->version);
    strcpy((char *)c->reg + 0x48, "Solmetor"); strcpy((char *)c->reg + 0x68, m->model);
    strcpy((char *)c->reg + 0x88, m->version); strcpy((char *)c->reg + 0xD8, m->serial);
}
/* Keeps the derived values in step after a change: PayloadSize, and DeviceUserID with its register. */
static void cam_sync(Cam *c, int from_reg)
{
    int w, h, step;
    cam_layout(c, &w, &h, &step);
    feat_of(c, "PayloadSize")->i = (int64_t)step * h;
    char *id = feat_of(c, "DeviceUserID")->s, *reg = (char *)c->reg + REG_USER_ID;
    if (from_reg) snprintf(id, 16, "%.15s", reg);
    else snprintf(reg, 16, "%.15s", id);
}

/* ---- system and enumeration ---- */

int ST_InitSystem(void)
{
    if (g_init) return 0;
    for (int k = 0; k < NCAM; k++) { cam_reset(&cams[k], &models[k]); cam_sync(&cams[k], 0); }
    memset(devs, 0, sizeof devs);
    nfound = 0; g_err = 0; g_msg[0] = 0; g_init = 1;
    return 0;
}

int ST_CloseDevice(int h);
int ST_FreeSystem(void)
{
    INIT();
    for (int k = 0; k < NDEV; k++) if (devs[k].open) ST_CloseDevice(k);
    for (int k = 0; k < NBUFS; k++) { free(bufs[k].p); bufs[k].p = NULL; }
    g_init = 0;
    return 0;
}

int ST_IsInitSystem(void) { return g_init ? 0 : E_NOT_INIT; }

/* Lists the cameras that answer discovery within the timeout, waiting for the slowest of them. */
int ST_UpdateDeviceWithTimeout(uint32_t timeout)
{
    INIT();
    int waited = 0;
    nfound = 0;
    for (int k = 0; k < NCAM; k++)
        if ((uint32_t)models[k].reply_ms <= timeout) {
            found[nfound++] = k;
            if (models[k].reply_ms > waited) waited = models[k].reply_ms;
        }
    usleep(waited * 1000);
    return 0;
}
int ST_UpdateDevice(void) { return ST_UpdateDeviceWithTimeout(1000); }

int ST_GetAvailableCameraNum(uint32_t *num) { INIT(); *num = nfound; return 0; }

/* The two-call string protocol: a NULL buffer asks for the size (with the NUL). */
static int put_str(Dev *d, const char *s, uint8_t *buf, uint32_t *size)
{
    uint32_t need = (uint32_t)strlen(s) + 1;
    if (buf && *size < need) { *size = need; return fail(d, E_SMALL, "buffer of %u bytes too small, %u needed", *size, need); }
    if (buf) memcpy(buf, s, need);
    *size = need;
    return 0;
}
#define ENUMCAM(n) INIT(); if ((n) >= (uint32_t)nfound) return fail(NULL, E_NO_MORE, "no camera %u (%d found)", (n), nfound); Cam *c = &cams[found[n]]

int ST_GetEnumDeviceID(uint32_t n, uint8_t *buf, uint32_t *size)
{
    ENUMCAM(n);
    char id[64];
    snprintf(id, sizeof id, "%s:%s", c->m->iface, c->m->serial);
    return put_str(NULL, id, buf, size);
}

int ST_GetEnumDeviceInfo(uint32_t n, int cmd, uint8_t *buf, uint32_t *size)
{
    ENUMCAM(n);
    const char *v[] = { feat_of(c, "DeviceUserID")->s, c->m->model, c->m->serial, c->m->version, c->m->mac, c->m->ip, c->m->speed };
    if (cmd < 10000 || cmd > 10006) return fail(NULL, E_PARAM, "unknown device info %d", cmd);
    return put_str(NULL, v[cmd - 10000], buf, size);
}

int ST_IsConnectable(uint32_t n, int *flag) { ENUMCAM(n); *flag = !c->ctrl; return 0; }

/* ---- devices ---- */

/* access is SolmetorAccessType: Control/Exclusive take control of the camera (one holder at a
 * time), Open/ReadOnly monitor it without writing. mcast, if given, is the stream's group. */
static int open_dev(uint32_t n, int *h, int access, const char *mcast, uint32_t port, int log)
{
    *h = -1;
    ENUMCAM(n);
    int control = access == 2 || access == 3, a[4];
    if (!control && access != 1 && access != 4) return fail(NULL, E_PARAM, "invalid access type %d", access);
    if (mcast) {
        if (strcmp(c->m->iface, "GigEVision")) return fail(NULL, E_NOT_SUPPORTED, "multicast needs a GigE Vision camera");
        if (sscanf(mcast, "%d.%d.%d.%d", &a[0], &a[1], &a[2], &a[3]) != 4 || a[0] < 224 || a[0] > 239
            || a[1] < 0 || a[1] > 255 || a[2] < 0 || a[2] > 255 || a[3] < 0 || a[3] > 255 || port > 65535)
            return fail(NULL, E_PARAM, "%s:%u is not a multicast group and port", mcast, port);
    }
    if (control && c->ctrl) return fail(NULL, E_BUSY, "camera %s is already under control", c->m->serial);
    for (int k = 0; k < NDEV; k++)
        if (!devs[k].open) {
            Dev *d = &devs[k];
            *d = (Dev){ .open = 1, .control = control, .log = log, .cam = c, .timeout = 3000, .nbuf = 8 };
            c->ctrl |= control;
            *h = k;
            return 0;
        }
    return fail(NULL, E_MEMORY, "too many open devices");
}
int ST_OpenDevice(uint32_t n, int *h, int log) { return open_dev(n, h, 2, NULL, 0, log); }
int ST_OpenDeviceMulticast(uint32_t n, int *h, int access, const char *ip, uint32_t port, int log)
{
    if (!ip) { *h = -1; return fail(NULL, E_PARAM, "no multicast address"); }
    return open_dev(n, h, access, ip, port, log);
}

int ST_IsOpenDevice(int h, int *flag)
{
    INIT();
    if (h < 0 || h >= NDEV) return fail(NULL, E_NO_DEVICE, "invalid device handle %d", h);
    *flag = devs[h].open;
    return 0;
}

int ST_CloseDevice(int h)
{
    DEV(h);
    if (d->control) d->cam->ctrl = 0;
    d->open = 0;
    return 0;
}

int ST_GetInterface(int h, uint8_t *buf, uint32_t *size) { DEV(h); return put_str(d, d->cam->m->iface, buf, size); }

/* ---- acquisition and grabbing ---- */

static int trigger_mode(Dev *d) { return feat_of(d->cam, "TriggerMode")->i != 0; }

/* Frames the camera has sent since AcqStart: one per frame period when free-running, one per
 * software trigger otherwise. Frames beyond the buffer count overwrite the oldest. */
static uint32_t available(Dev *d)
{
    if (!d->acq) return 0;
    uint64_t sent = trigger_mode(d) ? (uint64_t)d->trig : (uint64_t)((now() - d->t0) * feat_of(d->cam, "AcquisitionFrameRate")->f) + 1;
    if (sent - d->taken > d->nbuf) d->taken = sent - d->nbuf;
    return (uint32_t)(sent - d->taken);
}

static void fire(Dev *d, int id, uint64_t *data)
{
    int k = (id - 0x10) / 4;
    if (d->ecb[k]) {
        CVSEVENT e = { id, (uint64_t)(now() * 1e9), data, data ? 8 : 0 };
        d->ecb[k](e, d->euser[k]);
    }
}

int ST_AcqStart(int h)
{
    DEV(h);
    if (d->acq) return fail(d, E_BUSY, "acquisition already started");
    d->acq = 1; d->abort = 0; d->trig = 0; d->taken = 0; d->window = 0; d->t0 = now();
    return 0;
}

int ST_AcqStop(int h)
{
    DEV(h);
    if (!d->acq) return fail(d, E_STATE, "acquisition not started");
    d->acq = 0; d->abort = 0;
    return 0;
}

int ST_DoAbortGrab(int h)
{
    DEV(h);
    if (!d->acq) return fail(d, E_STATE, "no acquisition to abort");
    d->abort = 1;
    return 0;
}

int ST_SetGrabTimeout(int h, uint32_t t) { DEV(h); d->timeout = t; return 0; }
int ST_GetGrabTimeout(int h, uint32_t *t) { DEV(h); *t = d->timeout; return 0; }

int ST_SetBufferCount(int h, uint32_t n)
{
    DEV(h);
    if (d->acq) return fail(d, E_BUSY, "buffer count cannot change while acquiring");
    if (n < 1 || n > 64) return fail(d, E_PARAM, "buffer count %u outside 1..64", n);
    d->nbuf = n;
    return 0;
}
int ST_GetBufferCount(int h, uint32_t *n) { DEV(h); *n = d->nbuf; return 0; }

/* Takes the oldest waiting frame into b (waiting up to the grab timeout if wait is set) and fills
 * it with the frame's image: each sample is (x + 2y + 3*frame + 85*sample) mod 256, scaled to the
 * pixel format's depth, with x mirrored under ReverseX. */
static int grab(Dev *d, CVSBUFFER *b, int wait)
{
    if (!d->acq) return fail(d, E_STATE, "acquisition not started");
    double start = now();
    for (;;) {
        if (d->abort) {
            d->abort = 0; d->errors++;
            if (d->gcb[GRAB_ERROR]) d->gcb[GRAB_ERROR](GRAB_ERROR, b, d->guser[GRAB_ERROR]);
            return fail(d, E_ABORTED, "grab aborted");
        }
        if (available(d)) break;
        if (!wait) return fail(d, E_NO_DATA, "no image available");
        if ((now() - start) * 1000 >= d->timeout) {
            d->errors++;
            if (d->gcb[GRAB_TIMEOUT]) d->gcb[GRAB_TIMEOUT](GRAB_TIMEOUT, b, d->guser[GRAB_TIMEOUT]);
            return fail(d, E_TIMEOUT, "no image within %u ms", d->timeout);
        }
        usleep(200);
    }
    int w, h, step, r;
    Layout l = cam_layout(d->cam, &w, &h, &step);
    if ((r = ensure(b, (size_t)step * h))) return fail(d, r, "buffer cannot hold %d bytes", step * h);
    uint64_t k = d->taken++;
    int rev = feat_of(d->cam, "ReverseX")->i != 0;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            for (int s = 0; s < l.spp; s++)
                putb(b->image.pImage + (size_t)y * step, (size_t)x * l.spp + s, l.bits,
                     (unsigned)(((rev ? w - 1 - x : x) + 2 * y + 3 * k + 85 * s) & 255) << (l.depth - 8));
    set_image(b, w, h, step, l.spp, (size_t)step * h);
    b->blockID = k + 1;
    b->timestamp = (uint64_t)(now() * 1e9);
    d->count++;
    d->tlast = now();
    if (!d->window++) d->tfirst = d->tlast;
    fire(d, EV_EXPOSURE_END, &b->blockID); fire(d, EV_TRANSFER_START, &b->blockID); fire(d, EV_TRANSFER_END, &b->blockID);
    if (d->gcb[NEW_IMAGE]) d->gcb[NEW_IMAGE](NEW_IMAGE, b, d->guser[NEW_IMAGE]);
    return 0;
}

int ST_GrabImage(int h, CVSBUFFER *b) { DEV(h); return grab(d, b, 1); }
int ST_GrabImageAsync(int h, CVSBUFFER *b) { DEV(h); return grab(d, b, 0); }

/* One frame outside a running acquisition: start, grab, stop. */
int ST_SingleGrabImage(int h, CVSBUFFER *b)
{
    DEV(h);
    int r = ST_AcqStart(h);
    if (r) return r;
    r = grab(d, b, 1);
    d->acq = 0;
    return r;
}

int ST_GetImageAvailable(int h, uint32_t *flag) { DEV(h); *flag = available(d); return 0; }
int ST_GetGrabCount(int h, uint32_t *count, uint32_t *errors) { DEV(h); *count = d->count; *errors = d->errors; return 0; }

/* Rate of the frames grabbed since AcqStart, in frames per second and in MB per second. */
int ST_GetFrameRate(int h, double *fps)
{
    DEV(h);
    *fps = d->window > 1 && d->tlast > d->tfirst ? (d->window - 1) / (d->tlast - d->tfirst) : 0;
    return 0;
}
int ST_GetBandwidth(int h, double *mbps)
{
    int r = ST_GetFrameRate(h, mbps);
    if (!r) *mbps *= feat_of(devs[h].cam, "PayloadSize")->i / 1e6;
    return r;
}

int ST_GetLastError(int h) { return h >= 0 && h < NDEV && devs[h].open ? devs[h].err : g_err; }
const char *ST_GetLastErrorDescription(int h) { return h >= 0 && h < NDEV && devs[h].open ? devs[h].msg : g_msg; }

int ST_SetDetailedLog(int h, int on) { DEV(h); d->log = on; return 0; }
int ST_GetDetailedLog(int h, int *on) { DEV(h); *on = d->log; return 0; }

/* ---- features ---- */

static int set_feat(Dev *d, const char *name, char type, int64_t i, double f, const char *s)
{
    Feat *x = find(d, name, type);
    if (!x) return d->err;
    if (x->acc == 'r' || !d->control) return fail(d, E_NOT_SUPPORTED, "feature %s is not writable here", name);
    if (x->acc == 's' && d->acq) return fail(d, E_BUSY, "feature %s is locked while acquiring", name);
    switch (type) {
    case 'I':
        if (i < x->min || i > x->max || (i - x->min) % x->inc) return fail(d, E_PARAM, "%s: %lld outside %lld..%lld step %lld", name, (long long)i, (long long)x->min, (long long)x->max, (long long)x->inc);
        x->i = i; break;
    case 'F':
        if (f < x->fmin || f > x->fmax) return fail(d, E_PARAM, "%s: %g outside %g..%g", name, f, x->fmin, x->fmax);
        x->f = f; break;
    case 'B': x->i = i != 0; break;
    case 'E': {
        int k = s ? entry(x->ents, -1, s, NULL, NULL) : -1;
        if (k < 0) return fail(d, E_PARAM, "%s has no entry %s", name, s ? s : "(null)");
        x->i = k; break;
    }
    case 'S':
        if (!s || strlen(s) > (x->max ? (size_t)x->max : sizeof x->s - 1)) return fail(d, E_PARAM, "%s: string too long", name);
        strcpy(x->s, s); break;
    case 'C':
        /* TriggerSoftware: a frame, when acquiring in trigger mode. */
        if (d->acq && trigger_mode(d)) {
            fire(d, EV_TRIGGER_START, NULL);
            if (available(d) >= d->nbuf) fire(d, EV_OVER_TRIGGER, NULL);
            d->trig++;
        }
        break;
    }
    cam_sync(d->cam, 0);
    return 0;
}

/* Gets a feature's value of the given type into i, f or (for E and S) the string s. */
static int get_feat(Dev *d, const char *name, char type, int64_t *i, double *f, const char **s)
{
    Feat *x = find(d, name, type);
    if (!x) return d->err;
    if (i) *i = x->i;
    if (f) *f = x->f;
    if (s) { static char e[64]; *s = x->type == 'E' ? (entry(x->ents, (int)x->i, NULL, e, NULL), e) : x->s; }
    return 0;
}

int ST_SetIntReg(int h, const char *n, int64_t v) { DEV(h); return set_feat(d, n, 'I', v, 0, NULL); }
int ST_GetIntReg(int h, const char *n, int64_t *v) { DEV(h); return get_feat(d, n, 'I', v, NULL, NULL); }
int ST_SetFloatReg(int h, const char *n, double v) { DEV(h); return set_feat(d, n, 'F', 0, v, NULL); }
int ST_GetFloatReg(int h, const char *n, double *v) { DEV(h); return get_feat(d, n, 'F', NULL, v, NULL); }
int ST_SetBoolReg(int h, const char *n, int v) { DEV(h); return set_feat(d, n, 'B', v, 0, NULL); }
int ST_GetBoolReg(int h, const char *n, int *v)
{
    int64_t i = 0;
    DEV(h);
    int r = get_feat(d, n, 'B', &i, NULL, NULL);
    *v = (int)i;
    return r;
}
int ST_SetEnumReg(int h, const char *n, const char *v) { DEV(h); return set_feat(d, n, 'E', 0, 0, v); }
int ST_SetStrReg(int h, const char *n, const char *v) { DEV(h); return set_feat(d, n, 'S', 0, 0, v); }
int ST_SetCmdReg(int h, const char *n) { DEV(h); return set_feat(d, n, 'C', 0, 0, NULL); }
static int get_text(int h, const char *n, char type, uint8_t *buf, uint32_t *size)
{
    const char *s = NULL;
    DEV(h);
    int r = get_feat(d, n, type, NULL, NULL, &s);
    return r ? r : put_str(d, s, buf, size);
}
int ST_GetEnumReg(int h, const char *n, uint8_t *buf, uint32_t *size) { return get_text(h, n, 'E', buf, size); }
int ST_GetStrReg(int h, const char *n, uint8_t *buf, uint32_t *size) { return get_text(h, n, 'S', buf, size); }

int ST_GetIntRegRange(int h, const char *n, int64_t *min, int64_t *max, int64_t *inc)
{
    DEV(h);
    Feat *x = find(d, n, 'I');
    if (!x) return d->err;
    *min = x->min; *max = x->max; *inc = x->inc;
    return 0;
}
int ST_GetFloatRegRange(int h, const char *n, double *min, double *max)
{
    DEV(h);
    Feat *x = find(d, n, 'F');
    if (!x) return d->err;
    *min = x->fmin; *max = x->fmax;
    return 0;
}

int ST_GetEnumEntrySize(int h, const char *n, int *size)
{
    DEV(h);
    Feat *x = find(d, n, 'E');
    if (!x) return d->err;
    *size = entry_count(x->ents);
    return 0;
}
int ST_GetEnumEntryIntValue(int h, const char *n, int idx, int *v)
{
    int64_t val;
    DEV(h);
    Feat *x = find(d, n, 'E');
    if (!x) return d->err;
    if (idx < 0 || entry(x->ents, idx, NULL, NULL, &val) < 0) return fail(d, E_NO_MORE, "%s has no entry %d", n, idx);
    *v = (int)val;
    return 0;
}
int ST_GetEnumEntryValue(int h, const char *n, int idx, uint8_t *buf, uint32_t *size)
{
    char nm[64];
    DEV(h);
    Feat *x = find(d, n, 'E');
    if (!x) return d->err;
    if (idx < 0 || entry(x->ents, idx, NULL, nm, NULL) < 0) return fail(d, E_NO_MORE, "%s has no entry %d", n, idx);
    return put_str(d, nm, buf, size);
}

/* ---- registers ---- */

static int reg_range(Dev *d, uint8_t *buf, int64_t addr, int64_t len)
{
    if (!buf || addr < 0 || len < 0 || addr + len > REGSIZE)
        return fail(d, E_PARAM, "register access 0x%llx+%lld outside 0..0x%x", (long long)addr, (long long)len, REGSIZE);
    return 0;
}
int ST_ReadParam(int h, uint8_t *buf, int64_t addr, int64_t len)
{
    DEV(h);
    int r = reg_range(d, buf, addr, len);
    if (!r) memcpy(buf, d->cam->reg + addr, (size_t)len);
    return r;
}
int ST_WriteParam(int h, uint8_t *buf, int64_t addr, int64_t len)
{
    DEV(h);
    int r = reg_range(d, buf, addr, len);
    if (r) return r;
    if (!d->control) return fail(d, E_NOT_SUPPORTED, "registers are not writable here");
    memcpy(d->cam->reg + addr, buf, (size_t)len);
    cam_sync(d->cam, 1);
    return 0;
}

/* ---- buffers and colour conversion ---- */

int ST_InitBuffer(int h, CVSBUFFER *b, int channels)
{
    int w, hh, step, r;
    memset(b, 0, sizeof *b);
    DEV(h);
    if (channels != 1 && channels != 3) return fail(d, E_PARAM, "channels must be 1 or 3, not %d", channels);
    cam_layout(d->cam, &w, &hh, &step);
    size_t need = (size_t)step * hh > (size_t)w * hh * channels ? (size_t)step * hh : (size_t)w * hh * channels;
    if ((r = ensure(b, need))) return fail(d, r, "cannot allocate %zu bytes", need);
    set_image(b, w, hh, w * channels, channels, need);
    return 0;
}

int ST_FreeBuffer(CVSBUFFER *b)
{
    for (int k = 0; b && b->image.pImage && k < NBUFS; k++)
        if (bufs[k].p == b->image.pImage) {
            free(bufs[k].p); bufs[k].p = NULL;
            memset(b, 0, sizeof *b);
            return 0;
        }
    return fail(NULL, E_PARAM, "buffer was not allocated by this library");
}

/* The source layout a conversion code names (fields as in SolmetorColorBits); 0 if the code is
 * not one of the conversions. */
static int code_layout(uint32_t code, Layout *l)
{
    uint32_t kind = code & 0xF0000, dep = code & 0xF000, pk = code & 0xF00, dst = code & 0xF0, filt = code & 0xF;
    int depth = dep == 0x1000 ? 8 : dep == 0x2000 ? 10 : dep == 0x4000 ? 12 : 0;
    if ((code & 0xFFF00000) || filt > 1) return 0;
    if (kind == 0xE0000) { *l = (Layout){ 8, 3, 8 }; return dep == 0xA000 && pk == 0x100 && dst == 0x20 && !filt; }
    if (kind == 0xC0000) { *l = (Layout){ 8, 2, 8 }; return dep == 0x8000 && pk == 0x200 && dst == 0x30 && !filt; }
    if (!depth || (pk != 0x100 && pk != 0x200) || (depth == 8 && pk == 0x200)) return 0;
    *l = (Layout){ pk == 0x200 ? depth : depth > 8 ? 16 : 8, 1, depth };
    if (kind == 0x10000) return dst == 0x10 && !filt;
    return (kind == 0x20000 || kind == 0x40000 || kind == 0x80000 || kind == 0xA0000) && (dst == 0x10 || dst == 0x20);
}

/* Converts src into dst: Bayer by averaging each colour over the 2x2 cell holding the pixel, or
 * over the 3x3 neighbourhood with the 3x3 filter; YUV422 (Y U Y V) by BT.601; gray as
 * (77 R + 150 G + 29 B) / 256; higher depths are cut to 8 bits. */
int ST_CvtColor(CVSBUFFER src, CVSBUFFER *dst, int code)
{
    Layout l;
    uint32_t c = (uint32_t)code, kind = c & 0xF0000, dk = c & 0xF0;
    if (!code_layout(c, &l)) return fail(NULL, E_PARAM, "unknown conversion code 0x%08X", c);
    int w = src.image.width, h = src.image.height;
    int step = src.image.step ? src.image.step : (w * l.spp * l.bits + 7) / 8, ch = dk == 0x10 ? 1 : 3, r;
    if (!dst || !src.image.pImage || w <= 0 || h <= 0) return fail(NULL, E_PARAM, "empty source or no destination");
    if ((size_t)step * h > src.size) return fail(NULL, E_FORMAT, "source of %u bytes is too small for %dx%d", src.size, w, h);
    if ((r = ensure(dst, (size_t)w * h * ch))) return fail(NULL, r, "destination cannot hold %d bytes", w * h * ch);
    const char *pat = kind == 0x20000 ? "BGGR" : kind == 0x40000 ? "GBRG" : kind == 0x80000 ? "RGGB" : "GRBG";
    uint8_t *o = dst->image.pImage;
#define S(x, y, s) (int)(getb(src.image.pImage + (size_t)(y) * step, (size_t)(x) * l.spp + (s), l.bits) >> (l.depth - 8))
#define CFA(x, y) (pat[((y) & 1) * 2 + ((x) & 1)] == 'B' ? 0 : pat[((y) & 1) * 2 + ((x) & 1)] == 'G' ? 1 : 2)
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            int v[3]; /* B, G, R */
            if (kind == 0x10000) v[0] = v[1] = v[2] = S(x, y, 0);
            else if (kind == 0xE0000) { v[0] = S(x, y, 2); v[1] = S(x, y, 1); v[2] = S(x, y, 0); }
            else if (kind == 0xC0000) {
                double Y = S(x, y, 0), U = S(x & ~1, y, 1) - 128, V = S(x | 1, y, 1) - 128;
                double t[3] = { Y + 1.772 * U, Y - 0.344 * U - 0.714 * V, Y + 1.402 * V };
                for (int k = 0; k < 3; k++) v[k] = t[k] < 0 ? 0 : t[k] > 255 ? 255 : (int)(t[k] + 0.5);
            } else {
                int sum[3] = { 0 }, n[3] = { 0 }, x0 = c & 1 ? x - 1 : x & ~1, y0 = c & 1 ? y - 1 : y & ~1, x1 = c & 1 ? x + 1 : x0 + 1, y1 = c & 1 ? y + 1 : y0 + 1;
                for (int yy = y0; yy <= y1; yy++)
                    for (int xx = x0; xx <= x1; xx++)
                        if (xx >= 0 && yy >= 0 && xx < w && yy < h) { sum[CFA(xx, yy)] += S(xx, yy, 0); n[CFA(xx, yy)]++; }
                for (int k = 0; k < 3; k++) v[k] = n[k] ? sum[k] / n[k] : 0;
                v[CFA(x, y)] = S(x, y, 0);
            }
            if (ch == 1) *o++ = (uint8_t)(kind == 0x10000 ? v[0] : (29 * v[0] + 150 * v[1] + 77 * v[2] + 128) >> 8);
            else for (int k = 0; k < 3; k++) *o++ = (uint8_t)v[dk == 0x30 ? 2 - k : k];
        }
    dst->blockID = src.blockID; dst->timestamp = src.timestamp;
    set_image(dst, w, h, w * ch, ch, (size_t)w * h * ch);
    return 0;
}

/* ---- settings files: the writable features up to a visibility ---- */

static int save(Dev *d, const char *file, int json, int version, int vis)
{
    if (!file || vis < 0 || vis > 3 || version < 0 || version > 1) return fail(d, E_PARAM, "invalid file, version or visibility");
    FILE *fp = fopen(file, "w");
    if (!fp) return fail(d, E_OPEN_FILE, "cannot create %s", file);
    if (json) fprintf(fp, "{\n  \"Model\": \"%s\",\n  \"Features\": {", d->cam->m->model);
    else fprintf(fp, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Settings Version=\"1.%d\" Model=\"%s\">\n", version, d->cam->m->model);
    const char *sep = "";
    for (int k = 0; k < d->cam->nfeat; k++) {
        Feat *x = &d->cam->feat[k];
        char v[96], e[64];
        if (x->acc == 'r' || x->type == 'C' || x->vis > vis) continue;
        if (x->type == 'I') snprintf(v, sizeof v, "%lld", (long long)x->i);
        else if (x->type == 'F') snprintf(v, sizeof v, "%.10g", x->f);
        else if (x->type == 'B') strcpy(v, x->i ? "true" : "false");
        else snprintf(v, sizeof v, json ? "\"%s\"" : "%s", x->type == 'E' ? (entry(x->ents, (int)x->i, NULL, e, NULL), e) : x->s);
        if (json) fprintf(fp, "%s\n    \"%s\": %s", sep, x->name, v), sep = ",";
        else fprintf(fp, "  <Feature Name=\"%s\">%s</Feature>\n", x->name, v);
    }
    fputs(json ? "\n  }\n}\n" : "</Settings>\n", fp);
    fclose(fp);
    return 0;
}

/* Reads back what save wrote, one feature a line, setting each in the file's order. */
static int load(Dev *d, const char *file, int json)
{
    FILE *fp = file ? fopen(file, "r") : NULL;
    if (!fp) return fail(d, E_OPEN_FILE, "cannot open %s", file ? file : "(null)");
    char line[512], name[64], v[256];
    int r = 0, n = 0;
    while (!r && fgets(line, sizeof line, fp)) {
        v[0] = 0;
        int got = json ? sscanf(line, " \"%63[^\"]\": %255[^\n]", name, v) : sscanf(line, " <Feature Name=\"%63[^\"]\">%255[^<]", name, v);
        if (got < (json ? 2 : 1) || !strcmp(name, "Model") || v[0] == '{') continue;
        size_t len = strlen(v);
        while (len && (v[len - 1] == ',' || v[len - 1] == ' ' || v[len - 1] == '\r')) v[--len] = 0;
        if (json && len >= 2 && v[0] == '"') { v[len - 1] = 0; memmove(v, v + 1, len - 1); }
        Feat *x = find(d, name, 0);
        if (!x) { r = d->err; break; }
        r = set_feat(d, name, x->type, x->type == 'B' ? !strcmp(v, "true") : strtoll(v, NULL, 10), strtod(v, NULL), v);
        n++;
    }
    fclose(fp);
    return r ? r : n ? 0 : fail(d, E_FORMAT, "no settings in %s", file);
}

int ST_ImportXML(int h, const char *file) { DEV(h); return load(d, file, 0); }
int ST_ExportXML(int h, const char *file, int version, int vis) { DEV(h); return save(d, file, 0, version, vis); }
int ST_ImportJson(int h, const char *file) { DEV(h); return load(d, file, 1); }
int ST_ExportJson(int h, const char *file, int vis) { DEV(h); return save(d, file, 1, 1, vis); }

/* ---- callbacks ---- */

int ST_RegisterGrabCallback(int h, int id, GrabCallback cb, void *user)
{
    DEV(h);
    if (id < NEW_IMAGE || id > GRAB_TIMEOUT || !cb) return fail(d, E_PARAM, "invalid grab event %d or callback", id);
    d->gcb[id] = cb; d->guser[id] = user;
    return 0;
}
int ST_UnregisterGrabCallback(int h, int id)
{
    DEV(h);
    if (id < NEW_IMAGE || id > GRAB_TIMEOUT || !d->gcb[id]) return fail(d, E_NOT_FOUND, "no callback for grab event %d", id);
    d->gcb[id] = NULL;
    return 0;
}
static int event_slot(Dev *d, int id)
{
    return id >= 0x10 && id <= 0x34 && id % 4 == 0 ? (id - 0x10) / 4 : fail(d, E_PARAM, "unknown event 0x%x", id);
}
int ST_RegisterEventCallback(int h, int id, EventCallback cb, void *user)
{
    DEV(h);
    int k = event_slot(d, id);
    if (k < 0) return k;
    if (!cb) return fail(d, E_PARAM, "no callback");
    d->ecb[k] = cb; d->euser[k] = user;
    return 0;
}
int ST_UnregisterEventCallback(int h, int id)
{
    DEV(h);
    int k = event_slot(d, id);
    if (k < 0) return k;
    if (!d->ecb[k]) return fail(d, E_NOT_FOUND, "no callback for event 0x%x", id);
    d->ecb[k] = NULL;
    return 0;
}
