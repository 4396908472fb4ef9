/*
 * Stand-in for the document reader device's native SDK, written for this project so that the
 * wrapper's own DllImport declarations load it unchanged; it is not the device.
 *
 * reader.c: the reader itself. The document window, the reading thread, the item store, the
 * state, the stored callbacks, and the TORRADORReader_* entry points of Interop.HighLevelAPI,
 * of AuthenticationInterop and the five of Interop.LowLevelAPI that FullPage.Reader calls.
 * Locks are never held while a callback runs: the wrapper's handlers call back into the API.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <libgen.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "reader.h"

/* Interop.ReaderSettings (Pack = 1): the 8 directory pointers, then the 18 settings blocks,
 * which the stand-in keeps as one opaque blob (16 empty one-byte structs + DataSendSet 1611 +
 * Swipe.SwipeSettings 320). READER_SETTINGS_SIZE MUST equal the C# Marshal.SizeOf of
 * Interop.ReaderSettings (2011 on x64): the wrapper passes that size to GetSettings. */
#define SETTINGS_BLOCKS_SIZE (16 + 1611 + 320)
#pragma pack(push, 1)
typedef struct {
    char *dirs[8];  /* Reader, Exe, Bin, Cfg, Plugin, Data, Log, LayoutDatabase */
    unsigned char blocks[SETTINGS_BLOCKS_SIZE];
} rdr_settings;
#pragma pack(pop)
#define READER_SETTINGS_SIZE ((int)sizeof(rdr_settings))
_Static_assert(sizeof(void *) != 8 || sizeof(rdr_settings) == 2011,
               "must match Marshal.SizeOf(Interop.ReaderSettings)");
static const char *const dir_names[8] = { "ReaderDir", "ExeDir", "BinDir", "CfgDir",
                                          "PluginDir", "DataDir", "LogDir", "LayoutDatabaseDir" };

struct rdr_item {
    rdr_item *next;
    int refs, type, len;
    void *data;
    void (*release)(void *);
};

/* Read-once memory: what the reader knows of each NAME.mrz it has seen on the window. */
enum { SEEN, READ, EJECTED };
typedef struct { char name[256]; long long mtime, size; int state; } seen_file;
#define MAX_SEEN 64
#define MAX_PLUGINS 32
#define MAX_FILES 128

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;      /* device state */
static pthread_mutex_t err_lock = PTHREAD_MUTEX_INITIALIZER;  /* last error and log file */

static int state = READER_NOT_INITIALISED, initialised, ready, generation;
static pthread_t reading_thread;
static int thread_started;
static rdr_callback_set cb;
static rdr_item **stored;  /* the items of the last read, for GetData */
static int stored_count, stored_size;
static seen_file seen[MAX_SEEN];
static int seen_count, document_count;
static volatile int rf_abort;
static struct { char name[128]; int enabled, order; } plugins[MAX_PLUGINS];
static int plugin_count;
static unsigned char settings_blocks[SETTINGS_BLOCKS_SIZE];
static char settings_dirs[8][PATH_MAX];

static int last_code = NO_ERROR_OCCURRED;
static char last_message[512] = "no error has occurred";
static FILE *log_file;
static int log_level, log_mask;

/* ---- errors, logging, strings ---------------------------------------------------------- */

static void log_line(int level, int mask, const char *location, const char *message)
{
    /* called with err_lock held */
    if (!log_file || level > log_level || !(mask & log_mask)) return;
    char stamp[32];
    time_t now = time(NULL);
    struct tm t;
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime_r(&now, &t));
    fprintf(log_file, "%s %d %s %s\n", stamp, level, location ? location : "",
            message ? message : "");
    fflush(log_file);
}

int rdr_fail(int code, const char *fmt, ...)
{
    pthread_mutex_lock(&err_lock);
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(last_message, sizeof last_message, fmt, ap);
    va_end(ap);
    last_code = code;
    log_line(1, -1, "reader", last_message);
    pthread_mutex_unlock(&err_lock);
    return code;
}

int rdr_put_string(const char *text, char *buf, int *len)
{
    /* The wrapper passes the length in characters without the NUL and sizes its buffer one
     * larger; ERROR_STRING_BUFFER_TOO_SMALL here is the protocol, not recorded as an error. */
    int needed = (int)strlen(text);
    if (!len) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "no length given");
    if (!buf || *len < needed) {
        *len = needed;
        return ERROR_STRING_BUFFER_TOO_SMALL;
    }
    memcpy(buf, text, needed + 1);
    *len = needed;
    return NO_ERROR_OCCURRED;
}

static const char *error_name(int code, char *buf, size_t size)
{
    static const char *const names[] = { "NO_ERROR_OCCURRED", "UNKNOWN_ERROR_OCCURRED",
                                         "ERROR_STRING_BUFFER_TOO_SMALL",
                                         "ERROR_MISMATCH_IN_AN_ENUM" };
    if (code >= 0 && code < 4) return names[code];
    snprintf(buf, size, "error code %d has no name in this reader", code);
    return buf;
}

/* ---- items ---------------------------------------------------------------------------- */

void rdr_items_add_owned(rdr_items *list, int data_type, void *data, int len,
                         void (*release)(void *))
{
    rdr_item *it = calloc(1, sizeof *it);
    it->refs = 1;
    it->type = data_type;
    it->len = len;
    it->data = data;
    it->release = release;
    if (list->tail) list->tail->next = it;
    else list->head = it;
    list->tail = it;
}

void rdr_items_add(rdr_items *list, int data_type, const void *data, int len)
{
    void *copy = malloc(len > 0 ? len : 1);
    memcpy(copy, data, len);
    rdr_items_add_owned(list, data_type, copy, len, free);
}

static void item_drop(rdr_item *it)
{
    /* called with lock held, or on items nobody else sees */
    if (--it->refs > 0) return;
    if (it->release) it->release(it->data);
    free(it);
}

/* Drops a list's references; the items themselves go when no list holds them. */
static void items_free(rdr_items *list)
{
    pthread_mutex_lock(&lock);
    for (rdr_item *it = list->head, *next; it; it = next) {
        next = it->next;
        item_drop(it);
    }
    pthread_mutex_unlock(&lock);
    list->head = list->tail = NULL;
}

/* The store takes its own references; with replace set it first drops what it held. */
static void store_put(const rdr_items *list, int replace)
{
    pthread_mutex_lock(&lock);
    if (replace) {
        for (int i = 0; i < stored_count; i++) item_drop(stored[i]);
        stored_count = 0;
    }
    for (rdr_item *it = list->head; it; it = it->next) {
        if (stored_count == stored_size) {
            stored_size = stored_size ? 2 * stored_size : 16;
            stored = realloc(stored, sizeof *stored * stored_size);
        }
        it->refs++;
        stored[stored_count++] = it;
    }
    pthread_mutex_unlock(&lock);
}

static void store_clear(void)
{
    rdr_items none = { 0 };
    store_put(&none, 1);
}

void rdr_callbacks(rdr_callback_set *out)
{
    pthread_mutex_lock(&lock);
    *out = cb;
    pthread_mutex_unlock(&lock);
}

static void deliver(const rdr_items *list)
{
    rdr_callback_set c;
    rdr_callbacks(&c);
    if (!c.data) return;
    for (rdr_item *it = list->head; it; it = it->next)
        c.data(c.param, it->type, it->len, it->data);
}

__attribute__((weak)) int rdr_capture_images(const rdr_document *doc, int light, rdr_items *list)
{
    (void)doc; (void)light; (void)list;
    return NO_ERROR_OCCURRED;
}

/* ---- the document window ---------------------------------------------------------------- */

const char *rdr_window_dir(char *buf, size_t size)
{
    const char *env = getenv("TORRADOR_WINDOW");
    if (env && *env) snprintf(buf, size, "%s", env);
    else if (getcwd(buf, size)) strncat(buf, "/window", size - strlen(buf) - 1);
    else snprintf(buf, size, "window");
    return buf;
}

typedef struct { char name[256]; long long mtime, size; } window_file;

/* The NAME.mrz files on the window, oldest first (ties by name). */
static int scan_window(const char *dir, window_file *out, int max)
{
    DIR *d = opendir(dir);
    if (!d) return 0;
    int n = 0;
    struct dirent *e;
    while ((e = readdir(d)) && n < max) {
        size_t len = strlen(e->d_name);
        if (len < 5 || len >= sizeof out->name || strcmp(e->d_name + len - 4, ".mrz")) continue;
        char path[PATH_MAX];
        struct stat st;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (stat(path, &st) || !S_ISREG(st.st_mode)) continue;
        window_file f;
        snprintf(f.name, sizeof f.name, "%s", e->d_name);
        f.mtime = st.st_mtim.tv_sec * 1000000000LL + st.st_mtim.tv_nsec;
        f.size = st.st_size;
        int i = n++;
        while (i > 0 && (out[i - 1].mtime > f.mtime ||
                         (out[i - 1].mtime == f.mtime && strcmp(out[i - 1].name, f.name) > 0))) {
            out[i] = out[i - 1];
            i--;
        }
        out[i] = f;
    }
    closedir(d);
    return n;
}

/* called with lock held */
static seen_file *find_seen(const char *name)
{
    for (int i = 0; i < seen_count; i++)
        if (!strcmp(seen[i].name, name)) return &seen[i];
    return NULL;
}

/* called with lock held */
static void forget(int i)
{
    memmove(&seen[i], &seen[i + 1], sizeof seen[0] * (seen_count - i - 1));
    seen_count--;
}

/* called with lock held */
static void remember(const window_file *f, int what)
{
    seen_file *s = find_seen(f->name);
    if (!s) {
        if (seen_count == MAX_SEEN) forget(0);
        s = &seen[seen_count++];
        snprintf(s->name, sizeof s->name, "%s", f->name);
    }
    s->mtime = f->mtime;
    s->size = f->size;
    s->state = what;
}

/* called with lock held: a file the reader has ejected and that was not written since */
static int ejected(const window_file *f)
{
    seen_file *s = find_seen(f->name);
    return s && s->state == EJECTED && s->mtime == f->mtime && s->size == f->size;
}

/* The newest NAME.mrz on the window that is not ejected; 0 when there is none. */
static int current_file(window_file *cur, char *dir, size_t dir_size)
{
    window_file files[MAX_FILES];
    int n = scan_window(rdr_window_dir(dir, dir_size), files, MAX_FILES), found = 0;
    pthread_mutex_lock(&lock);
    for (int i = n - 1; i >= 0 && !found; i--)
        if (!ejected(&files[i])) {
            *cur = files[i];
            found = 1;
        }
    pthread_mutex_unlock(&lock);
    return found;
}

int rdr_load_document(const char *path, rdr_document *doc)
{
    memset(doc, 0, sizeof *doc);
    snprintf(doc->path, sizeof doc->path, "%s", path);
    char *copy = strdup(path), *base = basename(copy);
    int stem = (int)strlen(base) - 4;
    snprintf(doc->name, sizeof doc->name, "%.*s", stem > 0 ? stem : 0, base);
    free(copy);
    FILE *f = fopen(path, "rb");
    if (!f) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "cannot open %s: %s", path, strerror(errno));
    char text[4096];
    size_t n = fread(text, 1, sizeof text - 1, f);
    fclose(f);
    text[n] = 0;
    char why[160];
    if (n == sizeof text - 1 || strlen(text) != n)
        snprintf(why, sizeof why, "the file is not a short text file");
    else if (rdr_parse_zone(text, doc, why, sizeof why) == 0)
        return NO_ERROR_OCCURRED;
    return rdr_fail(UNKNOWN_ERROR_OCCURRED, "cannot parse %s: %s", path, why);
}

int rdr_current_document(rdr_document *doc)
{
    char dir[PATH_MAX], path[PATH_MAX + 256];
    window_file f;
    if (!current_file(&f, dir, sizeof dir))
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "no document on the window %s", dir);
    snprintf(path, sizeof path, "%s/%s", dir, f.name);
    return rdr_load_document(path, doc);
}

/* ---- reading ------------------------------------------------------------------------------ */

/* Opens the stand-in's chip: the passwords come from the zone; the stored callbacks are asked
 * for them, for the document signer certificate and to sign the zone. Returns 1 when the chip
 * opened (the password callback accepted the passwords and the chip stayed in the field). */
static int open_chip(const rdr_document *doc, const rdr_callback_set *c)
{
    const rdr_codeline_data *d = &doc->data;
    const char *l2 = doc->lines[1];
    const char *dob = doc->line_count == 3 ? l2 : l2 + 13;
    const char *expiry = doc->line_count == 3 ? l2 + 8 : l2 + 21;
    int opened = 0;
    if (c->rf_password && !rf_abort) {
        rdr_rf_passwords pw;
        memset(&pw, 0, sizeof pw);
        snprintf(pw.FullMRZ, sizeof pw.FullMRZ, "%s", doc->zone);
        snprintf(pw.DocNumber, sizeof pw.DocNumber, "%s", d->DocNumber);
        snprintf(pw.DateOfBirth, sizeof pw.DateOfBirth, "%.6s", dob);
        snprintf(pw.DateOfExpiry, sizeof pw.DateOfExpiry, "%.6s", expiry);
        int method = PASSWORD_MRZ_REQUIRED_FIELDS_ONLY, removed = 0;
        opened = c->rf_password(c->param, 1, &pw, ALLOWED_METHOD_MRZ, &method, &removed) != 0;
        if (removed) return 0;  /* the chip left the field: nothing more to ask */
    }
    if (c->certificate && !rf_abort) {
        unsigned char cert[4096];
        int len = sizeof cert;
        c->certificate(CT_DOC_SIGNER_CERT, cert, &len);
    }
    if (c->sign_request && !rf_abort) {
        unsigned char signature[1024];
        int len = sizeof signature;
        c->sign_request((const unsigned char *)doc->zone, doc->zone_len, signature, &len);
    }
    return opened && !rf_abort;
}

/* One read of a document file: items stored (replacing the last read's), then delivered
 * in order with the warning, plugin and chip callbacks, on the calling thread. */
static int read_file(const char *path, int send_data)
{
    rdr_document *doc = malloc(sizeof *doc);
    rdr_callback_set c;
    int result = rdr_load_document(path, doc);
    rdr_callbacks(&c);
    if (result != NO_ERROR_OCCURRED) {
        if (c.error) {
            char message[512];
            pthread_mutex_lock(&err_lock);
            snprintf(message, sizeof message, "%s", last_message);
            pthread_mutex_unlock(&err_lock);
            c.error(UNKNOWN_ERROR_OCCURRED, message);
        }
        free(doc);
        return result;
    }
    rf_abort = 0;
    rdr_items items = { 0 };
    rdr_items_add(&items, CD_CODELINE, doc->zone, doc->zone_len + 1);
    rdr_items_add(&items, CD_CODELINE_DATA, &doc->data, sizeof doc->data);
    rdr_capture_images(doc, CD_IMAGEVIS, &items);
    pthread_mutex_lock(&lock);
    document_count++;
    pthread_mutex_unlock(&lock);
    store_put(&items, 1);
    if (send_data) deliver(&items);
    items_free(&items);
    rdr_authenticate(doc, &c);

    if (doc->data.CodelineValidationResult != CDR_Valid && c.warning) {
        char message[256] = "codeline check digits failed:";
        const rdr_codeline_data *d = &doc->data;
        for (int i = 0; i < d->CheckDigitDataListCount; i++) {
            const rdr_check_digit *e = &d->CheckDigitDataList[i];
            if (e->result != CDR_Valid)
                snprintf(message + strlen(message), sizeof message - strlen(message),
                         " line %d position %d read '%c' expected '%c';", e->line, e->pos,
                         e->read, e->expected);
        }
        c.warning(0, message);
    }
    if (c.skip_plugin) {
        char names[MAX_PLUGINS][128];
        int n = 0;
        pthread_mutex_lock(&lock);
        for (int i = 0; i < plugin_count; i++)
            if (plugins[i].enabled) strcpy(names[n++], plugins[i].name);
        pthread_mutex_unlock(&lock);
        for (int i = 0; i < n; i++) c.skip_plugin(c.param, names[i]);  /* nothing to skip */
    }
    if (open_chip(doc, &c)) {  /* the chip's items join the read's */
        rdr_items chip = { 0 };
        rdr_chip_items(doc, &chip);
        store_put(&chip, 0);
        if (send_data) deliver(&chip);
        items_free(&chip);
    }
    free(doc);
    return NO_ERROR_OCCURRED;
}

/* Reads the document on the window now and remembers it as read. */
static int read_current(void)
{
    char dir[PATH_MAX], path[PATH_MAX + 256];
    window_file f;
    if (!current_file(&f, dir, sizeof dir))
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "no document on the window %s", dir);
    pthread_mutex_lock(&lock);
    remember(&f, READ);
    pthread_mutex_unlock(&lock);
    snprintf(path, sizeof path, "%s/%s", dir, f.name);
    return read_file(path, 1);
}

/* One look at the window: a file is read once its size and time held still for one poll. */
static void poll_window(void)
{
    char dir[PATH_MAX], path[PATH_MAX + 256];
    window_file files[MAX_FILES];
    int n = scan_window(rdr_window_dir(dir, sizeof dir), files, MAX_FILES), next = -1;
    pthread_mutex_lock(&lock);
    for (int i = seen_count - 1; i >= 0; i--) {  /* a file taken away is forgotten */
        int present = 0;
        for (int j = 0; j < n && !present; j++) present = !strcmp(seen[i].name, files[j].name);
        if (!present) forget(i);
    }
    for (int i = 0; i < n; i++) {
        seen_file *s = find_seen(files[i].name);
        int same = s && s->mtime == files[i].mtime && s->size == files[i].size;
        if (!same) remember(&files[i], SEEN);
        else if (s->state == SEEN && next < 0) next = i;
    }
    if (next >= 0) remember(&files[next], READ);
    pthread_mutex_unlock(&lock);
    if (next < 0) return;
    snprintf(path, sizeof path, "%s/%s", dir, files[next].name);
    read_file(path, 1);
}

static void *reading_loop(void *arg)
{
    int mine = (int)(long)arg;
    for (;;) {
        pthread_mutex_lock(&lock);
        int alive = initialised && generation == mine, go = state == READER_ENABLED && ready;
        pthread_mutex_unlock(&lock);
        if (!alive) break;
        if (go) poll_window();
        usleep(50 * 1000);
    }
    return NULL;
}

/* ---- HighLevelAPI ------------------------------------------------------------------------ */

RDR_API int TORRADORReader_GetErrorCodeCount(void) { return ERROR_CODE_COUNT; }
RDR_API int TORRADORReader_GetEventCodeCount(void) { return EVENT_CODE_COUNT; }
RDR_API int TORRADORReader_GetDataTypeCount(void) { return DATA_TYPE_COUNT; }

/* The two message flags concern a Windows message loop, which the stand-in has none of. */
RDR_API int TORRADORReader_Initialise(rdr_data_cb data, rdr_event_cb event, rdr_error_cb error,
                                      rdr_certificate_cb certificate, int process_messages,
                                      int process_input_messages, void *param)
{
    (void)process_messages; (void)process_input_messages;
    pthread_mutex_lock(&lock);
    cb.param = param;
    cb.data = data;
    cb.event = event;
    cb.error = error;
    cb.certificate = certificate;
    int start = !initialised;
    if (start) {
        initialised = 1;
        ready = seen_count = 0;
        if (pthread_create(&reading_thread, NULL, reading_loop, (void *)(long)++generation)) {
            initialised = 0;
            state = READER_ERRORED;
            pthread_mutex_unlock(&lock);
            return rdr_fail(UNKNOWN_ERROR_OCCURRED, "cannot start the reading thread");
        }
        thread_started = 1;
    }
    state = READER_ENABLED;
    pthread_mutex_unlock(&lock);
    if (event) event(param, SETTINGS_INITIALISED);
    pthread_mutex_lock(&lock);
    ready = 1;  /* the reading thread reads only once the event is reported */
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_Shutdown(void)
{
    pthread_mutex_lock(&lock);
    int joined = thread_started;
    pthread_t thread = reading_thread;
    thread_started = initialised = ready = 0;
    state = READER_NOT_INITIALISED;
    rdr_auth_image_cb image = cb.auth_image;  /* authentication callbacks belong to their call */
    rdr_auth_result_cb result = cb.auth_result;
    rdr_auth_image_ex_cb image_ex = cb.auth_image_ex;
    memset(&cb, 0, sizeof cb);
    cb.auth_image = image;
    cb.auth_result = result;
    cb.auth_image_ex = image_ex;
    pthread_mutex_unlock(&lock);
    if (joined) {
        if (pthread_equal(thread, pthread_self())) pthread_detach(thread);
        else pthread_join(thread, NULL);
    }
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_Reset(void)
{
    store_clear();
    pthread_mutex_lock(&lock);
    seen_count = 0;
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_IsInitialised(void)
{
    pthread_mutex_lock(&lock);
    int r = initialised;
    pthread_mutex_unlock(&lock);
    return r;
}

RDR_API int TORRADORReader_GetState(void)
{
    pthread_mutex_lock(&lock);
    int r = state;
    pthread_mutex_unlock(&lock);
    return r;
}

/* force_redetect: the reader forgets what it has read, so documents on the window are read
 * again (when the new state is READER_ENABLED). */
RDR_API int TORRADORReader_SetState(int new_state, int force_redetect)
{
    if (new_state < READER_NOT_INITIALISED || new_state > READER_ENABLED)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "SetState: %d is not a ReaderState", new_state);
    pthread_mutex_lock(&lock);
    int ok = initialised;
    if (ok) {
        state = new_state;
        if (force_redetect) seen_count = 0;
    }
    pthread_mutex_unlock(&lock);
    return ok ? NO_ERROR_OCCURRED
              : rdr_fail(UNKNOWN_ERROR_OCCURRED, "SetState: the reader is not initialised");
}

RDR_API int TORRADORReader_ReadDocument(void) { return read_current(); }

/* Reads the document on the window again, whether or not it was read already. */
RDR_API int TORRADORReader_ForceRead(void) { return read_current(); }

RDR_API int TORRADORReader_SetSignRequestCallback(rdr_sign_request_cb callback)
{
    pthread_mutex_lock(&lock);
    cb.sign_request = callback;
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_SetRFPasswordCallback(rdr_rf_password_cb callback)
{
    pthread_mutex_lock(&lock);
    cb.rf_password = callback;
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_SetWarningCallback(rdr_warning_cb callback)
{
    pthread_mutex_lock(&lock);
    cb.warning = callback;
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_InitialiseSkipPlugin(rdr_skip_plugin_cb callback)
{
    pthread_mutex_lock(&lock);
    cb.skip_plugin = callback;
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_SetAuthenticationCallbacks(rdr_auth_image_cb image,
                                                      rdr_auth_result_cb result,
                                                      rdr_auth_image_ex_cb image_ex)
{
    pthread_mutex_lock(&lock);
    cb.auth_image = image;
    cb.auth_result = result;
    cb.auth_image_ex = image_ex;
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_IsDocumentOnWindow(void)
{
    char dir[PATH_MAX];
    window_file f;
    return current_file(&f, dir, sizeof dir);
}

/* Polls the window every 20 ms; a negative timeout waits for ever. */
RDR_API int TORRADORReader_WaitForDocumentOnWindow(int timeout_ms)
{
    for (int waited = 0;; waited += 20) {
        if (TORRADORReader_IsDocumentOnWindow()) return NO_ERROR_OCCURRED;
        if (timeout_ms >= 0 && waited >= timeout_ms) break;
        usleep(20 * 1000);
    }
    return rdr_fail(UNKNOWN_ERROR_OCCURRED, "no document on the window after %d ms", timeout_ms);
}

RDR_API int TORRADORReader_GetData(int data_type, void *buffer, int *len, int index)
{
    if (!len) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "GetData: no length given");
    pthread_mutex_lock(&lock);
    rdr_item *found = NULL;
    int k = 0;
    for (int i = 0; i < stored_count && !found; i++)
        if (stored[i]->type == data_type && k++ == index) found = stored[i];
    int result = NO_ERROR_OCCURRED;
    if (found && (!buffer || *len < found->len)) {
        *len = found->len;
        result = ERROR_STRING_BUFFER_TOO_SMALL;  /* the size protocol, not an error */
    } else if (found) {
        memcpy(buffer, found->data, found->len);
        *len = found->len;
    }
    pthread_mutex_unlock(&lock);
    return found ? result
                 : rdr_fail(UNKNOWN_ERROR_OCCURRED, "GetData: no item %d of data type %d",
                            index, data_type);
}

RDR_API int TORRADORReader_GetDataCount(int data_type, int *count)
{
    if (!count) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "GetDataCount: no count given");
    pthread_mutex_lock(&lock);
    *count = 0;
    for (int i = 0; i < stored_count; i++) *count += stored[i]->type == data_type;
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_ClearData(void)
{
    store_clear();
    return NO_ERROR_OCCURRED;
}

/* Stops the chip callbacks of a read in progress. */
RDR_API int TORRADORReader_RFAbort(void)
{
    rf_abort = 1;
    return NO_ERROR_OCCURRED;
}

/* Box has no fields the wrapper reads: the call only says whether a document is there. */
RDR_API int TORRADORReader_GetDocumentPosition(void *box)
{
    (void)box;
    return TORRADORReader_IsDocumentOnWindow()
        ? NO_ERROR_OCCURRED
        : rdr_fail(UNKNOWN_ERROR_OCCURRED, "GetDocumentPosition: no document on the window");
}

/* Captures the document on the window under a light: the images are the image file's
 * (rdr_capture_images); they join the stored items and go to the data callback. */
RDR_API int TORRADORReader_CaptureImage(int light, int image_format, int compression,
                                        int crop_with_existing_locate, int raw, int anti_glare)
{
    (void)image_format; (void)compression; (void)crop_with_existing_locate; (void)raw;
    (void)anti_glare;
    rdr_document *doc = malloc(sizeof *doc);
    int result = rdr_current_document(doc);
    if (result == NO_ERROR_OCCURRED) {
        rdr_items items = { 0 };
        result = rdr_capture_images(doc, light, &items);
        store_put(&items, 0);
        deliver(&items);
        items_free(&items);
    }
    free(doc);
    return result;
}

/* Reads every NAME.mrz of a folder in name order; the items of the last one stay stored. */
RDR_API int TORRADORReader_LoadAndProcessFromScanDirectory(const char *dir, int send_data)
{
    struct dirent **names;
    int n = dir ? scandir(dir, &names, NULL, alphasort) : -1, read = 0, result = 0;
    if (n < 0)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "cannot read the folder %s", dir ? dir : "");
    for (int i = 0; i < n; i++) {
        size_t len = strlen(names[i]->d_name);
        if (len > 4 && !strcmp(names[i]->d_name + len - 4, ".mrz")) {
            char path[PATH_MAX + 256];
            snprintf(path, sizeof path, "%s/%s", dir, names[i]->d_name);
            int r = read_file(path, send_data);
            if (r) result = r;
            read++;
        }
        free(names[i]);
    }
    free(names);
    if (!read) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "no NAME.mrz document in %s", dir);
    return result;
}

/* ---- settings ------------------------------------------------------------------------------ */

RDR_API int TORRADORReader_GetSettings(void *settings, int *size)
{
    if (!size) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "GetSettings: no size given");
    if (!settings || *size < READER_SETTINGS_SIZE) {
        *size = READER_SETTINGS_SIZE;
        return ERROR_STRING_BUFFER_TOO_SMALL;
    }
    char cwd[PATH_MAX] = ".", lib[PATH_MAX] = ".", window[PATH_MAX];
    if (!getcwd(cwd, sizeof cwd)) strcpy(cwd, ".");
    Dl_info info;
    if (dladdr((void *)TORRADORReader_GetSettings, &info) && info.dli_fname) {
        char *copy = strdup(info.dli_fname);
        if (!realpath(dirname(copy), lib)) snprintf(lib, sizeof lib, "%s", cwd);
        free(copy);
    }
    rdr_window_dir(window, sizeof window);
    /* Reader, Exe, Cfg, Plugin, Log and LayoutDatabase: the current directory; Bin: the
     * library's folder; Data: the document window. */
    const char *dirs[8] = { cwd, cwd, lib, cwd, cwd, window, cwd, cwd };
    rdr_settings *s = settings;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 8; i++) {
        snprintf(settings_dirs[i], PATH_MAX, "%s", dirs[i]);
        s->dirs[i] = settings_dirs[i];
    }
    memcpy(s->blocks, settings_blocks, sizeof settings_blocks);
    pthread_mutex_unlock(&lock);
    *size = READER_SETTINGS_SIZE;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_UpdateSettings(const void *settings)
{
    if (!settings) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "UpdateSettings: no settings given");
    pthread_mutex_lock(&lock);
    memcpy(settings_blocks, ((const rdr_settings *)settings)->blocks, sizeof settings_blocks);
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

/* The settings as a small XML text: the directories, then the blocks in hexadecimal. */
static int write_settings(const rdr_settings *s, const char *path)
{
    FILE *f = path && *path ? fopen(path, "w") : NULL;
    if (!f)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "cannot write the settings to %s: %s",
                        path ? path : "", strerror(errno));
    fprintf(f, "<?xml version=\"1.0\"?>\n<ReaderSettings>\n");
    for (int i = 0; i < 8; i++) {
        fprintf(f, "  <%s>", dir_names[i]);
        for (const char *p = s->dirs[i]; p && *p; p++)
            if (*p == '&') fputs("&amp;", f);
            else if (*p == '<') fputs("&lt;", f);
            else fputc(*p, f);
        fprintf(f, "</%s>\n", dir_names[i]);
    }
    fprintf(f, "  <Blocks size=\"%d\">", SETTINGS_BLOCKS_SIZE);
    for (int i = 0; i < SETTINGS_BLOCKS_SIZE; i++)
        fprintf(f, "%s%02x", i % 64 ? "" : "\n    ", s->blocks[i]);
    fprintf(f, "\n  </Blocks>\n</ReaderSettings>\n");
    return fclose(f) ? rdr_fail(UNKNOWN_ERROR_OCCURRED, "cannot write %s", path)
                     : NO_ERROR_OCCURRED;
}

/* Saves the current settings to ReaderSettings.xml in the current directory. */
RDR_API int TORRADORReader_SaveSettings(void)
{
    rdr_settings *s = malloc(sizeof *s);
    int size = sizeof *s;
    int result = TORRADORReader_GetSettings(s, &size);
    if (result == NO_ERROR_OCCURRED) result = write_settings(s, "ReaderSettings.xml");
    free(s);
    return result;
}

RDR_API int TORRADORReader_WriteTextfileSettings(const void *settings, const char *path)
{
    if (!settings) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "WriteTextfileSettings: no settings");
    return write_settings(settings, path);
}

/* ---- plugins and scanners ----------------------------------------------------------------- */

/* called with lock held; the table stays sorted by order (ties keep their place) */
static int plugin_entry(const char *name)
{
    for (int i = 0; i < plugin_count; i++)
        if (!strcmp(plugins[i].name, name)) return i;
    if (plugin_count == MAX_PLUGINS || strlen(name) >= sizeof plugins[0].name) return -1;
    int i = plugin_count++;
    snprintf(plugins[i].name, sizeof plugins[i].name, "%s", name);
    plugins[i].enabled = 0;
    plugins[i].order = i ? plugins[i - 1].order : 0;
    return i;
}

static void plugin_sort(void)
{
    for (int i = 1; i < plugin_count; i++)
        for (int j = i; j > 0 && plugins[j - 1].order > plugins[j].order; j--) {
            __typeof__(plugins[0]) t = plugins[j];
            plugins[j] = plugins[j - 1];
            plugins[j - 1] = t;
        }
}

RDR_API int TORRADORReader_EnablePlugin(const char *name, int enabled)
{
    if (!name || !*name) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "EnablePlugin: no name");
    pthread_mutex_lock(&lock);
    int i = plugin_entry(name);
    if (i >= 0) plugins[i].enabled = enabled != 0;
    pthread_mutex_unlock(&lock);
    return i >= 0 ? NO_ERROR_OCCURRED
                  : rdr_fail(UNKNOWN_ERROR_OCCURRED, "EnablePlugin: the plugin table is full");
}

RDR_API int TORRADORReader_SetPluginOrder(const char *name, int order)
{
    if (!name || !*name) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "SetPluginOrder: no name");
    pthread_mutex_lock(&lock);
    int i = plugin_entry(name);
    if (i >= 0) {
        plugins[i].order = order;
        plugin_sort();
    }
    pthread_mutex_unlock(&lock);
    return i >= 0 ? NO_ERROR_OCCURRED
                  : rdr_fail(UNKNOWN_ERROR_OCCURRED, "SetPluginOrder: the plugin table is full");
}

/* A name the table does not hold is a plugin that is not enabled. */
RDR_API int TORRADORReader_IsPluginEnabled(const char *name, int *enabled)
{
    if (!name || !enabled) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "IsPluginEnabled: no name");
    pthread_mutex_lock(&lock);
    *enabled = 0;
    for (int i = 0; i < plugin_count; i++)
        if (!strcmp(plugins[i].name, name)) *enabled = plugins[i].enabled;
    pthread_mutex_unlock(&lock);
    return NO_ERROR_OCCURRED;
}

/* The plugins in the order they run. */
RDR_API int TORRADORReader_GetPluginName(char *buffer, int *len, int index)
{
    char name[128];
    pthread_mutex_lock(&lock);
    int found = index >= 0 && index < plugin_count;
    if (found) strcpy(name, plugins[index].name);
    pthread_mutex_unlock(&lock);
    if (!found) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "GetPluginName: no plugin %d", index);
    return rdr_put_string(name, buffer, len);
}

/* The one scanner is the stand-in itself; its serial number is made from the host's name. */
static void scanner_serial(char *buf, size_t size)
{
    char host[64] = "localhost";
    gethostname(host, sizeof host - 1);
    snprintf(buf, size, "STANDIN-%s", host);
}

RDR_API int TORRADORReader_GetConnectedScanners(char *buffer, int capacity, int *used)
{
    char serial[96];
    scanner_serial(serial, sizeof serial);
    int needed = (int)strlen(serial);
    if (!used) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "GetConnectedScanners: no length");
    *used = needed;
    if (!buffer || capacity <= needed) return ERROR_STRING_BUFFER_TOO_SMALL;
    memcpy(buffer, serial, needed + 1);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_SelectScanner(const char *serial_number)
{
    char serial[96];
    scanner_serial(serial, sizeof serial);
    if (!serial_number || strcmp(serial_number, serial))
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "SelectScanner: no scanner has serial number %s",
                        serial_number ? serial_number : "(none)");
    return NO_ERROR_OCCURRED;
}

/* ---- logging and errors ------------------------------------------------------------------- */

/* Lines are written when their level is at most the log level and their mask meets the log
 * mask; without a file name the log is log.txt in the current directory. */
RDR_API int TORRADORReader_EnableLogging(int enabled, int level, int mask, const char *path)
{
    pthread_mutex_lock(&err_lock);
    if (log_file) fclose(log_file);
    log_file = NULL;
    const char *name = path && *path ? path : "log.txt";
    if (enabled) log_file = fopen(name, "a");
    log_level = level;
    log_mask = mask;
    int failed = enabled && !log_file, err = errno;
    pthread_mutex_unlock(&err_lock);
    return failed ? rdr_fail(UNKNOWN_ERROR_OCCURRED, "cannot open the log %s: %s", name,
                             strerror(err))
                  : NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_LogMessage(int level, int mask, const char *location,
                                      const char *message)
{
    pthread_mutex_lock(&err_lock);
    log_line(level, mask, location, message);
    pthread_mutex_unlock(&err_lock);
    return NO_ERROR_OCCURRED;
}

/* The last error any entry returned (the size protocol's answer is not one). */
RDR_API int TORRADORReader_GetLastError(int *code, char *buffer, int *len)
{
    char message[512];
    pthread_mutex_lock(&err_lock);
    if (code) *code = last_code;
    snprintf(message, sizeof message, "%s", last_message);
    pthread_mutex_unlock(&err_lock);
    return rdr_put_string(message, buffer, len);
}

RDR_API int TORRADORReader_GetErrorMessage(int code, char *buffer, int *len)
{
    char text[64];
    return rdr_put_string(error_name(code, text, sizeof text), buffer, len);
}

/* ---- LowLevelAPI: the five document calls of FullPage.Reader ------------------------------- */

/* Insert: documents ejected earlier are placed on the window again. */
RDR_API void TORRADORReader_InsertDocument(void)
{
    pthread_mutex_lock(&lock);
    for (int i = seen_count - 1; i >= 0; i--)
        if (seen[i].state == EJECTED) forget(i);
    pthread_mutex_unlock(&lock);
}

/* Eject: the current document leaves the window until its file is written again. */
RDR_API void TORRADORReader_EjectDocument(void)
{
    char dir[PATH_MAX];
    window_file f;
    if (!current_file(&f, dir, sizeof dir)) return;
    pthread_mutex_lock(&lock);
    remember(&f, EJECTED);
    pthread_mutex_unlock(&lock);
}

RDR_API void TORRADORReader_ClearDocumentCounter(void)
{
    pthread_mutex_lock(&lock);
    document_count = 0;
    pthread_mutex_unlock(&lock);
}

RDR_API int TORRADORReader_GetDocumentCount(void)
{
    pthread_mutex_lock(&lock);
    int n = document_count;
    pthread_mutex_unlock(&lock);
    return n;
}

/* Processing complete: the current document counts as read, so it is not read again. */
RDR_API void TORRADORReader_DocumentProcessingComplete(void)
{
    char dir[PATH_MAX];
    window_file f;
    if (!current_file(&f, dir, sizeof dir)) return;
    pthread_mutex_lock(&lock);
    remember(&f, READ);
    pthread_mutex_unlock(&lock);
}
