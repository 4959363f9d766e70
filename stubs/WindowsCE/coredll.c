/*
 * Stand-in for the Windows CE host: the coredll, commctrl, htmlview and PDABrowser functions that
 * PDA Channels calls, in one library that the build links under each of those names, so all
 * share one window table, one crypto state and one registry. Windows, the date picker and the
 * HTML view keep their state in memory and draw nothing; the HTML view writes what it is asked to
 * show on standard error. MD5 comes from libcrypto; RC4 is done here. Signing, signature checks
 * and key blobs always fail, so no licence can be read or written through this host.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/mman.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

typedef int32_t BOOL;
typedef intptr_t HWND;
typedef intptr_t (*WNDPROC)(HWND, int32_t, intptr_t, intptr_t);

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_SUPPORTED 50
#define ERROR_MORE_DATA 234
#define ERROR_CANNOT_FIND_WND_CLASS 1407
#define NTE_BAD_KEY 0x80090003u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_NO_KEY 0x8009000Du
#define NTE_EXISTS 0x8009000Fu
#define NTE_BAD_KEYSET 0x80090016u

static uint32_t last_error;

uint32_t GetLastError(void) { return last_error; }

uint32_t FormatMessage(uint32_t flags, const char *source, uint32_t id, uint32_t lang,
                       char *buffer, uint32_t size, void *args)
{
    const char *text;
    switch (id) {
    case ERROR_FILE_NOT_FOUND: text = "The system cannot find the file specified."; break;
    case ERROR_INVALID_HANDLE: text = "The handle is invalid."; break;
    case ERROR_INVALID_PARAMETER: text = "The parameter is incorrect."; break;
    case ERROR_NOT_SUPPORTED: text = "The request is not supported."; break;
    case ERROR_MORE_DATA: text = "More data is available."; break;
    case NTE_BAD_KEY: text = "Bad Key."; break;
    case NTE_BAD_ALGID: text = "Invalid algorithm specified."; break;
    case NTE_NO_KEY: text = "Key does not exist."; break;
    case NTE_EXISTS: text = "Object already exists."; break;
    case NTE_BAD_KEYSET: text = "Keyset does not exist."; break;
    default: text = "Unknown error."; break;
    }
    if (buffer == NULL || size == 0)
        return 0;
    snprintf(buffer, size, "%s", text);
    return (uint32_t)strlen(buffer);
}

BOOL KernelIoControl(uint32_t code, void *in, uint32_t in_size, void *out, uint32_t out_size,
                     uint32_t *returned)
{
    /* Like the devices that answer no device ID. */
    last_error = ERROR_NOT_SUPPORTED;
    return 0;
}

/* ---------------------------------------------------------------- windows and messages */

#define WM_CLOSE 0x0010
#define WM_NOTIFY 0x004E
#define WS_VISIBLE 0x10000000u
#define GWL_STYLE (-16)
#define SWP_NOSIZE 0x0001
#define SWP_NOMOVE 0x0002
#define SWP_SHOWWINDOW 0x0040
#define SWP_HIDEWINDOW 0x0080

#define DTM_GETSYSTEMTIME 0x1001
#define DTM_SETSYSTEMTIME 0x1002
#define DTM_SETFORMATW 0x1032
#define GDT_VALID 0

#define WM_USER 0x0400
#define HTM_ADDTEXTW (WM_USER + 102)
#define HTM_ENDOFSOURCE (WM_USER + 104)
#define HTM_ENABLESHRINK (WM_USER + 107)
#define HTM_ENABLECONTEXTMENU (WM_USER + 110)
#define HTM_CLEAR (WM_USER + 113)
#define HTM_ENABLECLEARTYPE (WM_USER + 114)
#define HTM_ENABLESCRIPTING (WM_USER + 115)
#define HTM_ZOOMLEVEL (WM_USER + 116)
#define HTM_NAVIGATE (WM_USER + 120)
#define HTM_STOP (WM_USER + 125)
#define NM_BEFORENAVIGATE 0x46D
#define NM_DOCUMENTCOMPLETE 0x46E
#define NM_NAVIGATECOMPLETE 0x46F

enum kind { K_NONE, K_DATEPICKER, K_HTML, K_BROWSER, K_CLASS };

typedef struct { int16_t year, month, day_of_week, day, hour, minute, second, ms; } SYSTEMTIME;

typedef struct {
    int used;
    enum kind kind;
    WNDPROC proc;
    HWND parent, notify;
    int32_t id;
    uint32_t style;
    int x, y, w, h, visible, enabled;
    SYSTEMTIME time;
    char format[64];
    char *address, *text;
    int zoom, stopped, shrink, context_menu, clear_type, scripting;
} WINDOW;

#define MAX_WINDOWS 256
#define HWND_BASE 0x100
static WINDOW windows[MAX_WINDOWS];
static HWND capture, focus, foreground;
static int html_ready;

typedef struct { char name[64]; WNDPROC proc; } WNDCLASSENTRY;
static WNDCLASSENTRY classes[16];
static int class_count;

typedef struct {
    uint32_t style;
    WNDPROC proc;
    int32_t cls_extra, wnd_extra;
    void *instance, *icon, *cursor, *background;
    const char *menu_name, *class_name;
} WNDCLASS;

static WINDOW *window(HWND h)
{
    intptr_t i = h - HWND_BASE;
    if (i < 0 || i >= MAX_WINDOWS || !windows[i].used) {
        last_error = ERROR_INVALID_HANDLE;
        return NULL;
    }
    return &windows[i];
}

static HWND new_window(enum kind kind, HWND parent, int32_t id, uint32_t style,
                       int x, int y, int w, int h)
{
    for (int i = 0; i < MAX_WINDOWS; i++) {
        if (windows[i].used)
            continue;
        WINDOW *wnd = &windows[i];
        memset(wnd, 0, sizeof *wnd);
        wnd->used = 1;
        wnd->kind = kind;
        wnd->parent = parent;
        wnd->id = id;
        wnd->style = style;
        wnd->x = x; wnd->y = y; wnd->w = w; wnd->h = h;
        wnd->visible = (style & WS_VISIBLE) != 0;
        wnd->enabled = 1;
        wnd->zoom = -1;
        return HWND_BASE + i;
    }
    return 0;
}

static void destroy_window(HWND h)
{
    WINDOW *wnd = window(h);
    if (wnd == NULL)
        return;
    for (int i = 0; i < MAX_WINDOWS; i++)
        if (windows[i].used && windows[i].parent == h)
            destroy_window(HWND_BASE + i);
    free(wnd->address);
    free(wnd->text);
    wnd->used = 0;
}

static int same_name(const char *given, const char *known)
{
    return given != NULL && strcmp(given, known) == 0;
}

uint16_t RegisterClass(const WNDCLASS *wc)
{
    for (int i = 0; i < class_count; i++)
        if (strcmp(classes[i].name, wc->class_name) == 0)
            return (uint16_t)(i + 1);
    if (class_count == 16 || wc->class_name == NULL || wc->proc == NULL) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    snprintf(classes[class_count].name, sizeof classes[0].name, "%s", wc->class_name);
    classes[class_count].proc = wc->proc;
    return (uint16_t)++class_count;
}

HWND CreateWindowEx(uint32_t ex_style, const char *cls, const char *name, uint32_t style,
                    int32_t x, int32_t y, int32_t w, int32_t h, HWND parent, int32_t menu,
                    uint32_t instance, void *param)
{
    HWND hwnd;
    if (same_name(cls, "SysDateTimePick32")) {
        hwnd = new_window(K_DATEPICKER, parent, menu, style, x, y, w, h);
        if (hwnd) {
            time_t now = time(NULL);
            struct tm tm;
            localtime_r(&now, &tm);
            SYSTEMTIME *st = &window(hwnd)->time;
            st->year = (int16_t)(tm.tm_year + 1900);
            st->month = (int16_t)(tm.tm_mon + 1);
            st->day_of_week = (int16_t)tm.tm_wday;
            st->day = (int16_t)tm.tm_mday;
        }
        return hwnd;
    }
    if (html_ready && same_name(cls, "DISPLAYCLASS"))
        return new_window(K_HTML, parent, menu, style, x, y, w, h);
    for (int i = 0; i < class_count; i++) {
        if (strcmp(cls, classes[i].name) == 0) {
            hwnd = new_window(K_CLASS, parent, menu, style, x, y, w, h);
            if (hwnd)
                window(hwnd)->proc = classes[i].proc;
            return hwnd;
        }
    }
    last_error = ERROR_CANNOT_FIND_WND_CLASS;
    return 0;
}

HWND CreateWindowExW(int32_t ex_style, const char *cls, const char *name, int32_t style,
                     int32_t x, int32_t y, int32_t w, int32_t h, HWND parent, int32_t menu,
                     int32_t instance, void *param)
{
    return CreateWindowEx((uint32_t)ex_style, cls, name, (uint32_t)style, x, y, w, h, parent,
                          menu, (uint32_t)instance, param);
}

BOOL DestroyWindow(HWND h)
{
    if (window(h) == NULL)
        return 0;
    destroy_window(h);
    return 1;
}

BOOL SetWindowPos(HWND h, int32_t after, int32_t x, int32_t y, int32_t cx, int32_t cy,
                  uint32_t flags)
{
    WINDOW *wnd = window(h);
    if (wnd == NULL)
        return 0;
    if (!(flags & SWP_NOMOVE)) { wnd->x = x; wnd->y = y; }
    if (!(flags & SWP_NOSIZE)) { wnd->w = cx; wnd->h = cy; }
    if (flags & SWP_SHOWWINDOW) { wnd->visible = 1; wnd->style |= WS_VISIBLE; }
    if (flags & SWP_HIDEWINDOW) { wnd->visible = 0; wnd->style &= ~WS_VISIBLE; }
    return 1;
}

BOOL ShowWindow(HWND h, int32_t cmd)
{
    WINDOW *wnd = window(h);
    if (wnd == NULL)
        return 0;
    BOOL was = wnd->visible;
    wnd->visible = cmd != 0;
    if (cmd) wnd->style |= WS_VISIBLE; else wnd->style &= ~WS_VISIBLE;
    return was;
}

BOOL UpdateWindow(HWND h) { return window(h) != NULL; }

BOOL SetForegroundWindow(HWND h)
{
    if (window(h) == NULL)
        return 0;
    foreground = h;
    return 1;
}

uint32_t GetWindowLong(HWND h, int32_t index)
{
    WINDOW *wnd = window(h);
    if (wnd == NULL || index != GWL_STYLE)
        return 0;
    return wnd->style;
}

uint32_t SetWindowLong(HWND h, int32_t index, uint32_t value)
{
    WINDOW *wnd = window(h);
    if (wnd == NULL || index != GWL_STYLE)
        return 0;
    uint32_t old = wnd->style;
    wnd->style = value;
    wnd->visible = (value & WS_VISIBLE) != 0;
    return old;
}

BOOL EnableWindow(HWND h, int32_t enable)
{
    WINDOW *wnd = window(h);
    if (wnd == NULL)
        return 0;
    BOOL was_disabled = !wnd->enabled;
    wnd->enabled = enable != 0;
    return was_disabled;
}

HWND SetFocus(HWND h)
{
    HWND old = focus;
    if (h == 0 || window(h) != NULL)
        focus = h;
    return old;
}

uint32_t GetModuleHandle(const char *module) { return 1; }

HWND SetCapture(HWND h)
{
    HWND old = capture;
    capture = h;
    return old;
}

HWND GetCapture(void) { return capture; }

/* ---------------------------------------------------------------- date picker */

typedef struct { int32_t size, icc; } INITCOMMONCONTROLSEX;

BOOL InitCommonControlsEx(const INITCOMMONCONTROLSEX *icc)
{
    if (icc == NULL || icc->size != (int32_t)sizeof *icc) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    return 1;
}

static intptr_t date_picker(WINDOW *wnd, int32_t msg, uint32_t wparam, uintptr_t lparam)
{
    switch (msg) {
    case DTM_SETSYSTEMTIME:
        if (wparam != GDT_VALID || lparam == 0)
            return 0;
        wnd->time = *(const SYSTEMTIME *)lparam;
        return 1;
    case DTM_GETSYSTEMTIME:
        *(SYSTEMTIME *)lparam = wnd->time;
        return GDT_VALID;
    case DTM_SETFORMATW:
        /* Keep what fits of the format. */
        snprintf(wnd->format, sizeof wnd->format, "%s", (const char *)lparam);
        return 1;
    }
    return 0;
}

/* ---------------------------------------------------------------- HTML view */

/* NM_HTMLVIEW as the managed side reads it: seven 32-bit fields. */
typedef struct {
    int32_t hwnd_from, id_from, code, target, data, cookie_or_flags, ex_info;
} NMHTMLVIEW;

/* Strings handed out in notifications live below 2 GiB, where a 32-bit field can hold them. */
#define LOW_SIZE (256 * 1024)
static char *low_page;
static size_t low_used;

static int32_t low_string(const char *s)
{
    if (s == NULL)
        return 0;
    if (low_page == NULL) {
        void *p = mmap(NULL, LOW_SIZE, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
        if (p == MAP_FAILED || (uintptr_t)p + LOW_SIZE > 0x80000000u)
            return 0;
        low_page = p;
    }
    size_t n = strlen(s) + 1;
    if (low_used + n > LOW_SIZE)
        return 0;
    memcpy(low_page + low_used, s, n);
    low_used += n;
    return (int32_t)(uintptr_t)(low_page + low_used - n);
}

intptr_t SendMessage(HWND h, int32_t msg, uintptr_t wparam, uintptr_t lparam);

static void html_notify(HWND h, WINDOW *wnd, int32_t code, const char *data)
{
    NMHTMLVIEW nm;
    memset(&nm, 0, sizeof nm);
    low_used = 0;
    nm.hwnd_from = (int32_t)h;
    nm.id_from = wnd->id;
    nm.code = code;
    nm.target = low_string(wnd->address);
    nm.data = low_string(data);
    SendMessage(wnd->parent, WM_NOTIFY, (uint32_t)wnd->id, (uintptr_t)&nm);
}

static void replace(char **field, const char *value)
{
    free(*field);
    *field = value ? strdup(value) : NULL;
}

static intptr_t html_view(HWND h, WINDOW *wnd, int32_t msg, uint32_t wparam, uintptr_t lparam)
{
    uint32_t value = (uint32_t)lparam;
    switch (msg) {
    case HTM_NAVIGATE:
        replace(&wnd->address, (const char *)lparam);
        wnd->stopped = 0;
        fprintf(stderr, "htmlview: navigate %s\n", wnd->address ? wnd->address : "");
        html_notify(h, wnd, NM_BEFORENAVIGATE, NULL);
        html_notify(h, wnd, NM_NAVIGATECOMPLETE, NULL);
        html_notify(h, wnd, NM_DOCUMENTCOMPLETE, NULL);
        return 1;
    case HTM_ADDTEXTW: {
        const char *add = (const char *)lparam;
        if (add == NULL)
            return 0;
        size_t old = wnd->text ? strlen(wnd->text) : 0;
        char *text = realloc(wnd->text, old + strlen(add) + 1);
        if (text == NULL)
            return 0;
        strcpy(text + old, add);
        wnd->text = text;
        fprintf(stderr, "htmlview: show %s\n", add);
        return 1;
    }
    case HTM_ENDOFSOURCE:
        html_notify(h, wnd, NM_DOCUMENTCOMPLETE, wnd->text);
        return 1;
    case HTM_CLEAR:
        replace(&wnd->address, NULL);
        replace(&wnd->text, NULL);
        return 1;
    case HTM_STOP: wnd->stopped = 1; return 1;
    case HTM_ZOOMLEVEL: wnd->zoom = (int)value; return 1;
    case HTM_ENABLESHRINK: wnd->shrink = value != 0; return 1;
    case HTM_ENABLECONTEXTMENU: wnd->context_menu = value != 0; return 1;
    case HTM_ENABLECLEARTYPE: wnd->clear_type = value != 0; return 1;
    case HTM_ENABLESCRIPTING: wnd->scripting = value != 0; return 1;
    }
    return 0;
}

int32_t InitHTMLControl(uint32_t instance)
{
    html_ready = 1;
    return 1;
}

/* The window between the form and the HTML control; it hands the control's notifications on. */
HWND CreateBrowserWindow(HWND parent, HWND notify)
{
    HWND h = new_window(K_BROWSER, parent, 0, WS_VISIBLE, 0, 0, 0, 0);
    if (h)
        window(h)->notify = notify;
    return h;
}

/* ---------------------------------------------------------------- message delivery */

intptr_t SendMessage(HWND h, int32_t msg, uintptr_t wparam, uintptr_t lparam)
{
    WINDOW *wnd = window(h);
    if (wnd == NULL)
        return 0;
    switch (wnd->kind) {
    case K_DATEPICKER:
        return date_picker(wnd, msg, (uint32_t)wparam, lparam);
    case K_HTML:
        return html_view(h, wnd, msg, (uint32_t)wparam, lparam);
    case K_BROWSER:
        if (msg == WM_NOTIFY)
            return SendMessage(wnd->notify, msg, wparam, lparam);
        if (msg == WM_CLOSE)
            destroy_window(h);
        return 0;
    case K_CLASS:
        return wnd->proc(h, msg, (intptr_t)wparam, (intptr_t)lparam);
    default:
        return 0;
    }
}

intptr_t SendMessageW(HWND h, int32_t msg, int32_t wparam, uintptr_t lparam)
{
    return SendMessage(h, msg, (uint32_t)wparam, lparam);
}

/* Posted messages are delivered at once. */
BOOL PostMessage(HWND h, int32_t msg, uintptr_t wparam, uintptr_t lparam)
{
    if (window(h) == NULL)
        return 0;
    SendMessage(h, msg, wparam, lparam);
    return 1;
}

/* ---------------------------------------------------------------- CryptoAPI */

#define CRYPT_VERIFYCONTEXT 0xF0000000u
#define CRYPT_NEWKEYSET 0x00000008u
#define AT_KEYEXCHANGE 1
#define AT_SIGNATURE 2
#define CALG_MD5 0x8003
#define CALG_RC4 0x6801
#define HP_HASHVAL 2
#define HP_HASHSIZE 4
#define MD5_LEN 16

/* The one default key container: which key pairs it holds. */
static int container_made, has_signature_pair, has_exchange_pair;

enum object_kind { O_FREE, O_PROVIDER, O_HASH, O_PAIR, O_RC4 };

typedef struct {
    enum object_kind kind;
    int with_container;        /* provider */
    unsigned char *data;       /* hash: the bytes hashed so far */
    size_t length;
    unsigned char key[MD5_LEN]; /* RC4 key and its running state */
    unsigned char s[256];
    int i, j;
} OBJECT;

#define MAX_OBJECTS 256
#define OBJECT_BASE 0x10000
static OBJECT objects[MAX_OBJECTS];

static intptr_t new_object(enum object_kind kind)
{
    for (int i = 0; i < MAX_OBJECTS; i++) {
        if (objects[i].kind == O_FREE) {
            memset(&objects[i], 0, sizeof objects[i]);
            objects[i].kind = kind;
            return OBJECT_BASE + i;
        }
    }
    return 0;
}

static OBJECT *object(intptr_t h, enum object_kind kind)
{
    intptr_t i = h - OBJECT_BASE;
    if (i < 0 || i >= MAX_OBJECTS || objects[i].kind == O_FREE ||
        (kind != O_FREE && objects[i].kind != kind)) {
        last_error = ERROR_INVALID_HANDLE;
        return NULL;
    }
    return &objects[i];
}

static BOOL free_object(intptr_t h, enum object_kind kind)
{
    OBJECT *o = object(h, kind);
    if (o == NULL)
        return 0;
    free(o->data);
    o->kind = O_FREE;
    return 1;
}

static BOOL fail(uint32_t error)
{
    last_error = error;
    return 0;
}

BOOL CryptAcquireContext(intptr_t *prov, const char *container, const char *provider,
                         uint32_t type, uint32_t flags)
{
    int with_container = 1;
    if (flags == CRYPT_VERIFYCONTEXT)
        with_container = 0;
    else if (flags & CRYPT_NEWKEYSET) {
        if (container_made)
            return fail(NTE_EXISTS);
        container_made = 1;
    } else if (!container_made)
        return fail(NTE_BAD_KEYSET);
    intptr_t h = new_object(O_PROVIDER);
    if (h == 0)
        return fail(NTE_BAD_KEYSET);
    object(h, O_PROVIDER)->with_container = with_container;
    *prov = h;
    return 1;
}

BOOL CryptReleaseContext(intptr_t prov, uint32_t flags) { return free_object(prov, O_PROVIDER); }

static void rc4_reset(OBJECT *k)
{
    for (int i = 0; i < 256; i++)
        k->s[i] = (unsigned char)i;
    for (int i = 0, j = 0; i < 256; i++) {
        j = (j + k->s[i] + k->key[i % MD5_LEN]) & 0xff;
        unsigned char t = k->s[i]; k->s[i] = k->s[j]; k->s[j] = t;
    }
    k->i = k->j = 0;
}

static void rc4(OBJECT *k, unsigned char *data, uint32_t length)
{
    for (uint32_t n = 0; n < length; n++) {
        k->i = (k->i + 1) & 0xff;
        k->j = (k->j + k->s[k->i]) & 0xff;
        unsigned char t = k->s[k->i]; k->s[k->i] = k->s[k->j]; k->s[k->j] = t;
        data[n] ^= k->s[(k->s[k->i] + k->s[k->j]) & 0xff];
    }
}

static intptr_t new_rc4_key(const unsigned char *key)
{
    intptr_t h = new_object(O_RC4);
    if (h == 0)
        return 0;
    OBJECT *k = object(h, O_RC4);
    memcpy(k->key, key, MD5_LEN);
    rc4_reset(k);
    return h;
}

BOOL CryptGenKey(intptr_t prov, uint32_t algid, uint32_t flags, intptr_t *key)
{
    OBJECT *p = object(prov, O_PROVIDER);
    if (p == NULL)
        return 0;
    if (algid == AT_SIGNATURE || algid == AT_KEYEXCHANGE) {
        if (!p->with_container)
            return fail(NTE_BAD_KEYSET);
        if (algid == AT_SIGNATURE) has_signature_pair = 1; else has_exchange_pair = 1;
        *key = new_object(O_PAIR);
        return *key != 0;
    }
    if (algid != CALG_RC4)
        return fail(NTE_BAD_ALGID);
    unsigned char bytes[MD5_LEN];
    if (RAND_bytes(bytes, sizeof bytes) != 1)
        return fail(NTE_BAD_KEY);
    *key = new_rc4_key(bytes);
    return *key != 0;
}

BOOL CryptGetUserKey(intptr_t prov, uint32_t spec, intptr_t *key)
{
    OBJECT *p = object(prov, O_PROVIDER);
    if (p == NULL)
        return 0;
    int has = spec == AT_SIGNATURE ? has_signature_pair : spec == AT_KEYEXCHANGE ? has_exchange_pair : 0;
    if (!p->with_container || !has)
        return fail(NTE_NO_KEY);
    *key = new_object(O_PAIR);
    return *key != 0;
}

BOOL CryptDestroyKey(intptr_t key)
{
    OBJECT *o = object(key, O_FREE);
    if (o == NULL || (o->kind != O_PAIR && o->kind != O_RC4))
        return fail(ERROR_INVALID_HANDLE);
    return free_object(key, o->kind);
}

BOOL CryptCreateHash(intptr_t prov, uint32_t algid, intptr_t key, uint32_t flags, intptr_t *hash)
{
    if (object(prov, O_PROVIDER) == NULL)
        return 0;
    if (algid != CALG_MD5)
        return fail(NTE_BAD_ALGID);
    *hash = new_object(O_HASH);
    return *hash != 0;
}

BOOL CryptHashData(intptr_t hash, const unsigned char *data, uint32_t length, uint32_t flags)
{
    OBJECT *o = object(hash, O_HASH);
    if (o == NULL)
        return 0;
    unsigned char *grown = realloc(o->data, o->length + length + 1);
    if (grown == NULL)
        return fail(ERROR_INVALID_PARAMETER);
    if (length)
        memcpy(grown + o->length, data, length);
    o->data = grown;
    o->length += length;
    return 1;
}

static BOOL md5(OBJECT *o, unsigned char *digest)
{
    unsigned int n = 0;
    return EVP_Digest(o->data ? o->data : (unsigned char *)"", o->length, digest, &n,
                      EVP_md5(), NULL) == 1;
}

BOOL CryptGetHashParam(intptr_t hash, uint32_t param, unsigned char *data, uint32_t *length,
                       uint32_t flags)
{
    OBJECT *o = object(hash, O_HASH);
    if (o == NULL)
        return 0;
    if (param == HP_HASHSIZE) {
        uint32_t size = MD5_LEN;
        if (data != NULL && *length < sizeof size)
            return fail(ERROR_MORE_DATA);
        if (data != NULL)
            memcpy(data, &size, sizeof size);
        *length = sizeof size;
        return 1;
    }
    if (param != HP_HASHVAL)
        return fail(ERROR_INVALID_PARAMETER);
    if (data == NULL) {
        *length = MD5_LEN;
        return 1;
    }
    if (*length < MD5_LEN) {
        *length = MD5_LEN;
        return fail(ERROR_MORE_DATA);
    }
    *length = MD5_LEN;
    return md5(o, data);
}

BOOL CryptDestroyHash(intptr_t hash) { return free_object(hash, O_HASH); }

BOOL CryptDeriveKey(intptr_t prov, uint32_t algid, intptr_t hash, uint32_t flags, intptr_t *key)
{
    unsigned char digest[MD5_LEN];
    OBJECT *o = object(hash, O_HASH);
    if (object(prov, O_PROVIDER) == NULL || o == NULL)
        return 0;
    if (algid != CALG_RC4)
        return fail(NTE_BAD_ALGID);
    if (!md5(o, digest))
        return fail(NTE_BAD_KEY);
    *key = new_rc4_key(digest);
    return *key != 0;
}

/* RC4 keeps its stream across calls until a call marked final. */
static BOOL rc4_call(intptr_t key, int final, unsigned char *data, uint32_t *length)
{
    OBJECT *k = object(key, O_RC4);
    if (k == NULL)
        return fail(NTE_BAD_KEY);
    if (data == NULL)
        return 1; /* only the length is asked: a stream cipher keeps it */
    rc4(k, data, *length);
    if (final)
        rc4_reset(k);
    return 1;
}

BOOL CryptEncrypt(intptr_t key, intptr_t hash, BOOL final, uint32_t flags, unsigned char *data,
                  uint32_t *length, uint32_t buffer_length)
{
    if (data != NULL && *length > buffer_length)
        return fail(ERROR_MORE_DATA);
    return rc4_call(key, final, data, length);
}

BOOL CryptDecrypt(intptr_t key, intptr_t hash, BOOL final, uint32_t flags, unsigned char *data,
                  uint32_t *length)
{
    return rc4_call(key, final, data, length);
}

/* No signatures and no key blobs on this host. */
BOOL CryptSignHash(intptr_t hash, uint32_t spec, uint32_t flags, uint32_t desc,
                   unsigned char *data, uint32_t *length) { return fail(NTE_BAD_KEY); }
BOOL CryptVerifySignature(intptr_t hash, const unsigned char *sig, uint32_t length,
                          intptr_t key, uint32_t desc, uint32_t flags) { return fail(NTE_BAD_KEY); }
BOOL CryptExportKey(intptr_t key, intptr_t exp_key, uint32_t type, uint32_t flags,
                    unsigned char *data, uint32_t *length) { return fail(NTE_BAD_KEY); }
BOOL CryptImportKey(intptr_t prov, const unsigned char *data, uint32_t length, intptr_t pub_key,
                    uint32_t flags, intptr_t *key) { return fail(NTE_BAD_KEY); }

/* ---------------------------------------------------------------- registry */

typedef struct { char *name; uint32_t type; unsigned char *data; uint32_t size; } REGVALUE;
typedef struct { char *path; REGVALUE *values; int count; } REGKEY;

static REGKEY *keys;
static int key_count;
static int *open_keys; /* handle - OBJECT_BASE*2 -> key index + 1 */
static int open_count;
#define HKEY_BASE (OBJECT_BASE * 2)

static char *key_path(uint32_t root, const char *sub)
{
    size_t n = strlen(sub ? sub : "") + 16;
    char *path = malloc(n);
    if (path == NULL)
        return NULL;
    snprintf(path, n, "%08X\\%s", root, sub ? sub : "");
    for (char *c = path; *c; c++)
        if (*c >= 'a' && *c <= 'z')
            *c -= 'a' - 'A';
    return path;
}

static int find_key(const char *path)
{
    for (int i = 0; i < key_count; i++)
        if (strcmp(keys[i].path, path) == 0)
            return i;
    return -1;
}

static intptr_t open_handle(int index)
{
    int *grown = realloc(open_keys, (open_count + 1) * sizeof *open_keys);
    if (grown == NULL)
        return 0;
    open_keys = grown;
    open_keys[open_count] = index + 1;
    return HKEY_BASE + open_count++;
}

static REGKEY *open_key(intptr_t h)
{
    intptr_t i = h - HKEY_BASE;
    if (i < 0 || i >= open_count || open_keys[i] == 0)
        return NULL;
    return &keys[open_keys[i] - 1];
}

int32_t RegCreateKeyEx(uint32_t root, const char *sub, uint32_t reserved, const char *cls,
                       uint32_t options, uint32_t sam, void *security, intptr_t *result,
                       uint32_t *disposition)
{
    char *path = key_path(root, sub);
    if (path == NULL)
        return ERROR_INVALID_PARAMETER;
    int index = find_key(path);
    if (index >= 0) {
        free(path);
        *disposition = 2; /* REG_OPENED_EXISTING_KEY */
    } else {
        REGKEY *grown = realloc(keys, (key_count + 1) * sizeof *keys);
        if (grown == NULL) {
            free(path);
            return ERROR_INVALID_PARAMETER;
        }
        keys = grown;
        keys[key_count].path = path;
        keys[key_count].values = NULL;
        keys[key_count].count = 0;
        index = key_count++;
        *disposition = 1; /* REG_CREATED_NEW_KEY */
    }
    *result = open_handle(index);
    return *result ? 0 : ERROR_INVALID_PARAMETER;
}

int32_t RegOpenKeyEx(uint32_t root, const char *sub, uint32_t options, uint32_t sam,
                     intptr_t *result)
{
    char *path = key_path(root, sub);
    if (path == NULL)
        return ERROR_INVALID_PARAMETER;
    int index = find_key(path);
    free(path);
    if (index < 0)
        return ERROR_FILE_NOT_FOUND;
    *result = open_handle(index);
    return *result ? 0 : ERROR_INVALID_PARAMETER;
}

static REGVALUE *find_value(REGKEY *key, const char *name)
{
    for (int i = 0; i < key->count; i++)
        if (strcasecmp(key->values[i].name, name ? name : "") == 0)
            return &key->values[i];
    return NULL;
}

int32_t RegSetValueEx(intptr_t h, const char *name, uint32_t reserved, uint32_t type,
                      const unsigned char *data, uint32_t size)
{
    REGKEY *key = open_key(h);
    if (key == NULL)
        return ERROR_INVALID_HANDLE;
    REGVALUE *value = find_value(key, name);
    if (value == NULL) {
        REGVALUE *grown = realloc(key->values, (key->count + 1) * sizeof *grown);
        if (grown == NULL)
            return ERROR_INVALID_PARAMETER;
        key->values = grown;
        value = &key->values[key->count++];
        value->name = strdup(name ? name : "");
        value->data = NULL;
    }
    unsigned char *copy = malloc(size ? size : 1);
    if (copy == NULL)
        return ERROR_INVALID_PARAMETER;
    if (size)
        memcpy(copy, data, size);
    free(value->data);
    value->data = copy;
    value->size = size;
    value->type = type;
    return 0;
}

int32_t RegQueryValueEx(intptr_t h, const char *name, uint32_t reserved, uint32_t *type,
                        unsigned char *data, uint32_t *size)
{
    REGKEY *key = open_key(h);
    if (key == NULL)
        return ERROR_INVALID_HANDLE;
    REGVALUE *value = find_value(key, name);
    if (value == NULL)
        return ERROR_FILE_NOT_FOUND;
    if (type)
        *type = value->type;
    if (data != NULL && *size < value->size) {
        *size = value->size;
        return ERROR_MORE_DATA;
    }
    if (data != NULL)
        memcpy(data, value->data, value->size);
    *size = value->size;
    return 0;
}

int32_t RegCloseKey(intptr_t h)
{
    intptr_t i = h - HKEY_BASE;
    if (i < 0 || i >= open_count || open_keys[i] == 0)
        return ERROR_INVALID_HANDLE;
    open_keys[i] = 0;
    return 0;
}
