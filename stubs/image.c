/*
 * Stand-in for the document reader device's native SDK, written for this project so that the
 * wrapper's own DllImport declarations load it unchanged; it is not the device.
 *
 * image.c: the pictures. A document's picture (NAME.png, .bmp or .jpg beside NAME.mrz) is
 * loaded with libgdiplus, the copy Mono already uses for System.Drawing, and handed out as the
 * GpImage pointer itself, which Imaging.PtrToBitmap takes as the image on Mono. The length given
 * with an image is its whole allocation, so a copy of those bytes (GetData copies an item into
 * the wrapper's buffer) is itself a usable image sharing the original's pixels.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <malloc.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>
#include "image.h"

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } gp_guid;
typedef struct { unsigned Width, Height; int Stride, PixelFormat; void *Scan0; uintptr_t Reserved;
                 unsigned char libgdiplus_private[256]; } gp_bitmap_data;
enum { PIXEL_24BPP_RGB = 0x21808, LOCK_READ = 1 };

static struct {
    int (*CreateBitmapFromFile)(const uint16_t *, void **);
    int (*DisposeImage)(void *);
    int (*GetImageWidth)(void *, unsigned *);
    int (*GetImageHeight)(void *, unsigned *);
    int (*GetImagePixelFormat)(void *, int *);
    int (*GetImageHorizontalResolution)(void *, float *);
    int (*GetImageVerticalResolution)(void *, float *);
    int (*BitmapSetResolution)(void *, float, float);
    int (*CloneImage)(void *, void **);
    int (*CloneBitmapAreaI)(int, int, int, int, int, void *, void **);
    int (*BitmapLockBits)(void *, const int *, unsigned, int, gp_bitmap_data *);
    int (*BitmapUnlockBits)(void *, gp_bitmap_data *);
    int (*SaveImageToFile)(void *, const uint16_t *, const gp_guid *, const void *);
} gp;
static int gp_ready;
static pthread_once_t gp_once = PTHREAD_ONCE_INIT;
static pthread_mutex_t hold_lock = PTHREAD_MUTEX_INITIALIZER;
static void **held[HOLD_OWNERS];
static int held_count[HOLD_OWNERS], held_size[HOLD_OWNERS];

static void gp_load(void)
{
    void *lib = dlopen("libgdiplus.so.0", RTLD_NOW);
    if (!lib) return;
#define LOAD(name) (*(void **)&gp.name = dlsym(lib, "Gdip" #name)) != NULL
    int ok = LOAD(CreateBitmapFromFile) && LOAD(DisposeImage) && LOAD(GetImageWidth) &&
             LOAD(GetImageHeight) && LOAD(GetImagePixelFormat) &&
             LOAD(GetImageHorizontalResolution) && LOAD(GetImageVerticalResolution) &&
             LOAD(BitmapSetResolution) && LOAD(CloneImage) && LOAD(CloneBitmapAreaI) &&
             LOAD(BitmapLockBits) && LOAD(BitmapUnlockBits) && LOAD(SaveImageToFile);
#undef LOAD
    /* libgdiplus answers GdiplusNotInitialized until started; a second start is harmless. */
    struct { uint32_t version; void *debug; int no_thread, no_codecs; } input = { 1, NULL, 0, 0 };
    uintptr_t token;
    int (*startup)(uintptr_t *, const void *, void *) = (int (*)(uintptr_t *, const void *,
                                                                  void *))dlsym(lib, "GdiplusStartup");
    gp_ready = ok && startup && startup(&token, &input, NULL) == 0;
}

static int gp_fail(const char *call, int status)
{
    return rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: libgdiplus answered status %d", call, status);
}

static int gp_start(const char *call)
{
    pthread_once(&gp_once, gp_load);
    return gp_ready ? NO_ERROR_OCCURRED
                    : rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: libgdiplus.so.0 cannot be used", call);
}

/* UTF-8 to the NUL-terminated UTF-16 that GDI+ takes for file names. */
static void utf16(const char *s, uint16_t *out, int max)
{
    int n = 0;
    for (const unsigned char *p = (const unsigned char *)s; *p && n < max - 2;) {
        unsigned c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra) c &= 0x3F >> extra;
        while (extra-- > 0 && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            out[n++] = (uint16_t)(0xD800 | c >> 10);
            c = 0xDC00 | (c & 0x3FF);
        }
        out[n++] = (uint16_t)c;
    }
    out[n] = 0;
}

/* GDI+ gives images without a resolution 96 dpi; Bitmap.SetResolution refuses 0. */
static void keep_resolution(void *image, void *from)
{
    float x = 0, y = 0;
    gp.GetImageHorizontalResolution(from, &x);
    gp.GetImageVerticalResolution(from, &y);
    gp.BitmapSetResolution(image, x > 0 ? x : 96, y > 0 ? y : 96);
}

static int load(const char *path, void **image)
{
    uint16_t name[PATH_MAX];
    int result = gp_start("loading a picture");
    if (result) return result;
    utf16(path, name, PATH_MAX);
    *image = NULL;
    int status = gp.CreateBitmapFromFile(name, image);
    if (status) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "cannot read the picture %s (status %d)",
                                path, status);
    keep_resolution(*image, *image);
    return NO_ERROR_OCCURRED;
}

int img_picture_path(const rdr_document *doc, char *path, size_t size)
{
    static const char *const kinds[] = { ".png", ".bmp", ".jpg" };
    int stem = (int)strlen(doc->path) - 4;
    struct stat st;
    for (int i = 0; i < 3; i++) {
        snprintf(path, size, "%.*s%s", stem, doc->path, kinds[i]);
        if (stat(path, &st) == 0 && S_ISREG(st.st_mode)) return 1;
    }
    return 0;
}

int img_document(const rdr_document *doc, void **image)
{
    char path[PATH_MAX];
    if (!img_picture_path(doc, path, sizeof path))
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "the document %s has no picture (%s.png, .bmp or "
                        ".jpg)", doc->name, doc->name);
    return load(path, image);
}

int img_len(void *image) { return (int)malloc_usable_size(image); }

void img_free(void *image)
{
    if (image && gp_ready) gp.DisposeImage(image);
}

int img_check(void *image, const char *call)
{
    unsigned width = 0;
    int result = gp_start(call);
    if (result) return result;
    if (!image || gp.GetImageWidth(image, &width) || !width)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: no image given", call);
    return NO_ERROR_OCCURRED;
}

int img_clone(void *image, void **copy)
{
    int result = img_check(image, "copying an image"), status;
    if (result) return result;
    if ((status = gp.CloneImage(image, copy))) return gp_fail("GdipCloneImage", status);
    keep_resolution(*copy, image);
    return NO_ERROR_OCCURRED;
}

/* The codeline is the bottom quarter of a document; the photo its left third above that. */
int img_crop(void *image, int region, void **part)
{
    unsigned w = 0, h = 0;
    int format = 0, result = img_check(image, "cropping an image"), status;
    if (result) return result;
    gp.GetImageWidth(image, &w);
    gp.GetImageHeight(image, &h);
    gp.GetImagePixelFormat(image, &format);
    int zone = h / 4 ? (int)h / 4 : 1;
    int x = 0, y = (int)h - zone, cw = (int)w, ch = zone;
    if (region == REGION_PHOTO) {
        y = 0;
        cw = w / 3 ? (int)w / 3 : 1;
        ch = (int)h - zone ? (int)h - zone : 1;
    }
    if ((status = gp.CloneBitmapAreaI(x, y, cw, ch, format, image, part)))
        return gp_fail("GdipCloneBitmapAreaI", status);
    keep_resolution(*part, image);
    return NO_ERROR_OCCURRED;
}

int img_mean_grey(void *image)
{
    unsigned w = 0, h = 0;
    gp.GetImageWidth(image, &w);
    gp.GetImageHeight(image, &h);
    int rect[4] = { 0, 0, (int)w, (int)h };
    gp_bitmap_data data;
    memset(&data, 0, sizeof data);
    if (!w || !h || gp.BitmapLockBits(image, rect, LOCK_READ, PIXEL_24BPP_RGB, &data)) return 0;
    unsigned long long sum = 0;
    for (unsigned row = 0; row < h; row++) {
        const unsigned char *p = (const unsigned char *)data.Scan0 + (size_t)row * data.Stride;
        for (unsigned i = 0; i < 3 * w; i++) sum += p[i];
    }
    gp.BitmapUnlockBits(image, &data);
    return (int)(sum / (3ULL * w * h));
}

/* The bytes go through two memory files, since libgdiplus reads and writes images by name. */
int img_convert(int format, const void *in, int in_len, void *out, int *out_len)
{
    static const char *const names[] = { "BMP", "JPEG", "PNG", "TIFF", "GIF" };
    static const uint8_t encoder[] = { 0, 1, 6, 5, 2 };  /* GDI+ encoder CLSIDs 557CF40x-... */
    if (!out_len) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImageConvertFormat: no length given");
    if (format < 0 || format > 4)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImageConvertFormat: format %d is not one of 0 "
                        "BMP, 1 JPEG, 2 PNG, 3 TIFF, 4 GIF", format);
    if (!in || in_len <= 0) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImageConvertFormat: no image");
    int result = gp_start("ImageConvertFormat");
    if (result) return result;
    int src = memfd_create("convert-in", 0), dst = memfd_create("convert-out", 0), status;
    char path[64];
    uint16_t name[64];
    void *image = NULL;
    struct stat st;
    gp_guid clsid = { 0x557CF400u + encoder[format], 0x1A04, 0x11D3,
                      { 0x9A, 0x73, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E } };
    if (src < 0 || dst < 0 || write(src, in, in_len) != in_len) {
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImageConvertFormat: no memory file");
        goto done;
    }
    snprintf(path, sizeof path, "/proc/self/fd/%d", src);
    utf16(path, name, 64);
    if ((status = gp.CreateBitmapFromFile(name, &image))) {
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImageConvertFormat: the %d bytes given are "
                          "not an image libgdiplus reads (status %d)", in_len, status);
        goto done;
    }
    snprintf(path, sizeof path, "/proc/self/fd/%d", dst);
    utf16(path, name, 64);
    if ((status = gp.SaveImageToFile(image, name, &clsid, NULL)) || fstat(dst, &st)) {
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImageConvertFormat: cannot write %s (status %d)",
                          names[format], status);
        goto done;
    }
    if (!out || *out_len < st.st_size) {
        *out_len = (int)st.st_size;  /* the size query of the two-call protocol */
        result = out ? ERROR_STRING_BUFFER_TOO_SMALL : NO_ERROR_OCCURRED;
    } else if (pread(dst, out, st.st_size, 0) != st.st_size) {
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImageConvertFormat: cannot read the result");
    } else {
        *out_len = (int)st.st_size;
    }
done:
    img_free(image);
    if (src >= 0) close(src);
    if (dst >= 0) close(dst);
    return result;
}

void img_hold(int owner, void *image)
{
    pthread_mutex_lock(&hold_lock);
    if (held_count[owner] == held_size[owner]) {
        held_size[owner] = held_size[owner] ? 2 * held_size[owner] : 8;
        held[owner] = realloc(held[owner], sizeof *held[owner] * held_size[owner]);
    }
    held[owner][held_count[owner]++] = image;
    pthread_mutex_unlock(&hold_lock);
}

void img_release(int owner)
{
    pthread_mutex_lock(&hold_lock);
    for (int i = 0; i < held_count[owner]; i++) img_free(held[owner][i]);
    held_count[owner] = 0;
    pthread_mutex_unlock(&hold_lock);
}

/* ---- the reader's images -------------------------------------------------------------------- */

/* The stand-in has pictures under visible light only; a document without one gives none. */
int rdr_capture_images(const rdr_document *doc, int light, rdr_items *list)
{
    char path[PATH_MAX];
    void *image;
    if (light != CD_IMAGEVIS)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "no picture of the document under light %d; the "
                        "stand-in has pictures under visible light (CD_IMAGEVIS) only", light);
    if (!img_picture_path(doc, path, sizeof path)) return NO_ERROR_OCCURRED;
    int result = load(path, &image);
    if (result == NO_ERROR_OCCURRED)
        rdr_items_add_owned(list, CD_IMAGEVIS, image, img_len(image), img_free);
    return result;
}

/* The authentication of a read: the photo and codeline areas of the picture as snippets with
 * their thresholds, the whole picture, then the results as strings. */
void rdr_authenticate(const rdr_document *doc, const rdr_callback_set *c)
{
    void *image = NULL, *photo = NULL, *codeline = NULL;
    char path[PATH_MAX], text[2][16];
    if ((c->auth_image || c->auth_image_ex) && img_picture_path(doc, path, sizeof path) &&
        load(path, &image) == NO_ERROR_OCCURRED) {
        if (c->auth_image && img_crop(image, REGION_PHOTO, &photo) == NO_ERROR_OCCURRED &&
            img_crop(image, REGION_CODELINE, &codeline) == NO_ERROR_OCCURRED) {
            snprintf(text[0], sizeof text[0], "%d", img_mean_grey(photo));
            snprintf(text[1], sizeof text[1], "%d", img_mean_grey(codeline));
            c->auth_image(c->param, AUTH_VIS_PATTERN, photo, img_len(photo), text[0], codeline,
                          img_len(codeline), text[1]);
        }
        if (c->auth_image_ex) {
            unsigned w = 0, h = 0;
            gp.GetImageWidth(image, &w);
            gp.GetImageHeight(image, &h);
            rdr_auth_rect all = { 0, 0, (int)w, (int)h, 0 };
            c->auth_image_ex(c->param, image, img_len(image), "Authentication", "Visible", all,
                             AUTH_LIGHT_VISIBLE);
        }
    }
    img_free(photo);
    img_free(codeline);
    img_free(image);
    if (!c->auth_result) return;
    const rdr_codeline_data *d = &doc->data;
    int held = 0;
    for (int i = 0; i < d->CheckDigitDataListCount; i++)
        held += d->CheckDigitDataList[i].result == CDR_Valid;
    snprintf(text[0], sizeof text[0], "%d", d->CheckDigitDataListCount
             ? 100 * held / d->CheckDigitDataListCount : 0);
    c->auth_result(c->param, AUTH_RESULT_DOCUMENT_NAME, doc->name);
    c->auth_result(c->param, AUTH_RESULT_DOCUMENT_ID, d->DocNumber);
    c->auth_result(c->param, AUTH_RESULT_CONFIDENCE, text[0]);
    int valid = d->CodelineValidationResult == CDR_Valid;
    c->auth_result(c->param, valid ? AUTH_RESULT_SUCCESS : AUTH_RESULT_FAILS,
                   valid ? "codeline check digits hold" : "codeline check digits fail");
}
