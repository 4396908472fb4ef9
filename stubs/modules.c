/*
 * Stand-in for the document reader device's native SDK, written for this project so that the
 * wrapper's own DllImport declarations load it unchanged; it is not the device.
 *
 * modules.c: the entry points of Interop.LowLevelAPI that the Modules classes call (Camera,
 * Imaging, Plugins, RF, Signals, Swipe, UHF). Each works on the document on the window and the
 * module's own flags; every call completes before it returns, calling the callbacks it was given
 * on the calling thread, so the event handles (WaitHandle) are never signalled. A module is used
 * from one thread at a time. bool is int throughout (the wrapper's 4-byte BOOL).
 */
#define _GNU_SOURCE
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "image.h"

typedef int (*ll_validate_cb)(void *param, void *box);
typedef void (*ll_bac_cb)(void *param, const char *bac);
typedef int (*ll_skip_cb)(void *param, const char *plugin);
typedef int (*rf_password_cb)(rdr_rf_passwords *passwords, int allowed, int *method, int *removed);

/* RF.cs: AccessControlPasswordMethod, RFItem, ValidationCode, TriState, CertType. */
enum { PASSWORD_MRZ = 1 };
enum { RFID_EF_COM = 0, RFID_DG1 = 2, RFID_DG2 = 3 };
enum { RFID_VC_VALID = 1, RFID_VC_NO_DSC_LOADED = 3, RFID_VC_NO_CSC_LOADED = 4 };
enum { TS_FAILURE = -1, TS_NOT_PERFORMED = 0, TS_SUCCESS = 1 };
enum { CT_COUNTRY_SIGNER_CERT = 2 };
/* Camera.cs: the visible lights; Swipe.cs: the RTE devices and SwipeItem.OCR_CODELINE. */
enum { VISIBLE_LIGHTS = 0x1 | 0x2 | 0x4 | 0x80 };
enum { RTE_DEVICE = 0x30, RTE_OCR = 0x4F, SWIPE_OCR_CODELINE = 2 };
/* UHF.cs: MemoryBank. */
enum { MB_RESERVED, MB_EPC, MB_TID, MB_USER };

static int not_ready(int initialised, int suspended, const char *module, const char *call)
{
    if (!initialised) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: the %s module is not "
                                      "initialised", call, module);
    if (suspended) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: the %s module is suspended",
                                   call, module);
    return NO_ERROR_OCCURRED;
}

/* FNV-1a of the zone: the identity the stand-in gives a document's chip and tag. */
static uint64_t zone_hash(const rdr_document *doc)
{
    uint64_t h = 14695981039346656037ULL;
    for (int i = 0; i < doc->zone_len; i++) h = (h ^ (unsigned char)doc->zone[i]) * 1099511628211ULL;
    return h;
}

/* A whole file in memory (malloc'd), or NULL. */
static unsigned char *slurp(const char *path, int *len)
{
    FILE *f = fopen(path, "rb");
    struct stat st;
    unsigned char *data = NULL;
    if (f && fstat(fileno(f), &st) == 0 && (data = malloc(st.st_size ? st.st_size : 1)) &&
        fread(data, 1, st.st_size, f) != (size_t)st.st_size) {
        free(data);
        data = NULL;
    }
    if (f) fclose(f);
    *len = data ? (int)st.st_size : 0;
    return data;
}

/* Text without line breaks, to compare zones however their lines are joined. */
static void unbroken(const char *text, char *out, size_t size)
{
    size_t n = 0;
    for (; *text && n + 1 < size; text++)
        if (*text != '\n' && *text != '\r') out[n++] = *text;
    out[n] = 0;
}

/* ---- Camera -------------------------------------------------------------------------------- */

static struct {
    int initialised, suspended, uv, twain;
    unsigned char settings;  /* CameraSettings has no fields: one byte */
    struct timespec uv_since;
} camera;

static int camera_ready(const char *call)
{
    return not_ready(camera.initialised, camera.suspended, "camera", call);
}

RDR_API int TORRADORReader_CameraInitialise(const unsigned char *settings, const char *reader_dir,
                                            unsigned char start_suspended)
{
    (void)reader_dir;
    camera.initialised = 1;
    camera.suspended = start_suspended != 0;
    camera.settings = settings ? *settings : 0;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_CameraShutdown(void)
{
    camera.initialised = camera.suspended = camera.uv = 0;
    img_release(HOLD_CAMERA);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_CameraResume(const unsigned char *settings)
{
    if (!camera.initialised) return camera_ready("CameraResume");
    if (settings && *settings != camera.settings)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "CameraResume: the settings differ from those "
                        "given to CameraInitialise");
    camera.suspended = 0;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_CameraSuspend(void)
{
    if (!camera.initialised) return camera_ready("CameraSuspend");
    camera.suspended = 1;
    camera.uv = 0;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_IsCameraInitialised(void) { return camera.initialised; }
RDR_API int TORRADORReader_IsCameraSuspended(void) { return camera.suspended; }
RDR_API int TORRADORReader_IsCameraActive(void) { return 0; }  /* nothing runs between calls */
RDR_API void TORRADORReader_TurnOffIllum(void) { camera.uv = 0; }

RDR_API int TORRADORReader_CameraCancelQueue(void)
{
    return camera.initialised ? NO_ERROR_OCCURRED : camera_ready("CameraCancelQueue");
}

/* Found when a document is on the window (and the caller accepts its position), else removed. */
static int detect(const char *call, void *box, ll_event_cb found, ll_event_cb removed,
                  ll_validate_cb validate, void *param)
{
    int result = camera_ready(call);
    if (result) return result;
    if (!TORRADORReader_IsDocumentOnWindow()) {
        if (removed) removed(param, NO_ERROR_OCCURRED);
    } else if (!validate || validate(param, box)) {
        if (found) found(param, NO_ERROR_OCCURRED);
    }
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_CameraDetectDocument(int blocking, int uv, int qa, void *box,
                                                void *cam, void *ocr_user, void *doc_detect,
                                                ll_event_cb found, ll_event_cb removed,
                                                ll_validate_cb validate, void *param, void *event,
                                                void *doc_pos, void *img, int flash)
{
    (void)blocking; (void)uv; (void)qa; (void)cam; (void)ocr_user; (void)doc_detect;
    (void)event; (void)doc_pos; (void)img; (void)flash;
    return detect("CameraDetectDocument", box, found, removed, validate, param);
}

RDR_API int TORRADORReader_CameraDetectDocumentTwoSided(int blocking, int uv, int qa, void *box,
                                                        void *box2, void *cam, void *ocr_user,
                                                        void *doc_detect, ll_event_cb found,
                                                        ll_event_cb removed,
                                                        ll_validate_cb validate, void *param,
                                                        void *event, void *doc_pos,
                                                        void *doc_pos2, void *img, int flash)
{
    (void)blocking; (void)uv; (void)qa; (void)box2; (void)cam; (void)ocr_user; (void)doc_detect;
    (void)event; (void)doc_pos; (void)doc_pos2; (void)img; (void)flash;
    return detect("CameraDetectDocumentTwoSided", box, found, removed, validate, param);
}

RDR_API int TORRADORReader_LocateDocument(int uv, int qa, void *box, int *found, void *cam,
                                          void *ocr_user, void *doc_detect, int blocking,
                                          void *event, void *doc_pos, void *img)
{
    (void)uv; (void)qa; (void)box; (void)cam; (void)ocr_user; (void)doc_detect; (void)blocking;
    (void)event; (void)doc_pos; (void)img;
    int result = camera_ready("LocateDocument");
    if (!result && found) *found = TORRADORReader_IsDocumentOnWindow();
    return result;
}

RDR_API int TORRADORReader_LocateDocumentTwoSided(int uv, int qa, void *box, void *box2,
                                                  int *found, void *cam, void *ocr_user,
                                                  void *doc_detect, int blocking, void *event,
                                                  void *doc_pos, void *doc_pos2, void *img)
{
    (void)box2; (void)doc_pos2;
    return TORRADORReader_LocateDocument(uv, qa, box, found, cam, ocr_user, doc_detect, blocking,
                                         event, doc_pos, img);
}

/* The picture of the document on the window; it stays valid until the camera shuts down. */
RDR_API int TORRADORReader_CameraTakeSnapshot(int blocking, int light, int banks, void *brightness,
                                              void *cam, ll_data_cb data, void *param,
                                              int sequence, void *event)
{
    (void)blocking; (void)banks; (void)brightness; (void)cam; (void)event;
    rdr_document doc;
    void *image;
    int result = camera_ready("CameraTakeSnapshot");
    if (!result && !(light & VISIBLE_LIGHTS))
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "CameraTakeSnapshot: light 0x%x; the stand-in "
                          "has pictures under visible light only", light);
    if (!result) result = rdr_current_document(&doc);
    if (!result) result = img_document(&doc, &image);
    if (result) return result;
    img_hold(HOLD_CAMERA, image);
    if (data) data(param, sequence, DF_IMAGE, img_len(image), image);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_EnableUV(int blocking, int enabled, void *event)
{
    (void)blocking; (void)event;
    int result = camera_ready("EnableUV");
    if (result) return result;
    if (enabled && !camera.uv) clock_gettime(CLOCK_MONOTONIC, &camera.uv_since);
    camera.uv = enabled != 0;
    return NO_ERROR_OCCURRED;
}

/* The stand-in's lamp needs no warm-up. */
RDR_API int TORRADORReader_GetUVWarmupTime(void *settings, int *warmup_ms)
{
    (void)settings;
    if (!warmup_ms) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "GetUVWarmupTime: no time given");
    *warmup_ms = 0;
    return NO_ERROR_OCCURRED;
}

/* Milliseconds since the UV lamp was switched on; 0 while it is off. */
RDR_API int TORRADORReader_GetUVEnabledTime(void)
{
    struct timespec now;
    if (!camera.uv) return 0;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (int)((now.tv_sec - camera.uv_since.tv_sec) * 1000 +
                 (now.tv_nsec - camera.uv_since.tv_nsec) / 1000000);
}

RDR_API int TORRADORReader_EnableTwainScanners(int enabled)
{
    camera.twain = enabled != 0;
    return NO_ERROR_OCCURRED;
}

/* ---- Imaging -------------------------------------------------------------------------------- */

static int imaging_initialised;

static int imaging_ready(const char *call)
{
    return not_ready(imaging_initialised, 0, "image processing", call);
}

RDR_API int TORRADORReader_ImageProcessingInitialise(void *cam, const char *reader_dir,
                                                     void *dirt, void *img)
{
    (void)cam; (void)reader_dir; (void)dirt; (void)img;
    imaging_initialised = 1;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_ImageProcessingShutdown(void)
{
    imaging_initialised = 0;
    img_release(HOLD_IMAGING);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_IsImageProcessingInitialised(void) { return imaging_initialised; }
RDR_API int TORRADORReader_IsImageProcessingActive(void) { return 0; }

RDR_API int TORRADORReader_ImageProcessingCancelQueue(void)
{
    return imaging_ready("ImageProcessingCancelQueue");
}

/* A crop stays valid until image processing shuts down. */
static int crop(const char *call, void *in, int region, void **out)
{
    int result = imaging_ready(call);
    if (!result && !out) result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: no output given", call);
    if (!result) result = img_crop(in, region, out);
    if (!result) img_hold(HOLD_IMAGING, *out);
    return result;
}

RDR_API int TORRADORReader_ImageCropToCodeline(void *in, void **out)
{
    return crop("ImageCropToCodeline", in, REGION_CODELINE, out);
}

RDR_API int TORRADORReader_ImageCropToCodelineEx(void *in, void **out, void *location)
{
    (void)location;
    return crop("ImageCropToCodelineEx", in, REGION_CODELINE, out);
}

RDR_API int TORRADORReader_ImageCropToPhoto(void *in, void **out, void *settings)
{
    (void)settings;
    return crop("ImageCropToPhoto", in, REGION_PHOTO, out);
}

/* The stand-in finds no eyes: the face is cut where the photo is, upright. */
RDR_API int TORRADORReader_ImageCropToFace(void *in, void **out, int try_all, int rotations,
                                           int *rotation_found, void *face, void *crop_box,
                                           void *face_rotated, void *crop_rotated,
                                           int crop_to_photo, int scale, int *eye_count)
{
    (void)try_all; (void)rotations; (void)face; (void)crop_box; (void)face_rotated;
    (void)crop_rotated; (void)crop_to_photo; (void)scale;
    int result = crop("ImageCropToFace", in, REGION_PHOTO, out);
    if (!result && rotation_found) *rotation_found = 0;
    if (!result && eye_count) *eye_count = 0;
    return result;
}

/* Reads the codeline of the document on the window from the image: the threshold is the
 * image's mean grey; the codeline goes to the callback as an ASCII string. */
static int read_codeline(const char *call, void *in, int *too_light, int *upside_down,
                         int *threshold, ll_data_cb data, void *param, int sequence, int *dirt,
                         int *rear_side)
{
    rdr_document doc;
    int result = imaging_ready(call);
    if (!result) result = img_check(in, call);
    if (!result) result = rdr_current_document(&doc);
    if (result) return result;
    if (too_light) *too_light = 0;
    if (upside_down) *upside_down = 0;
    if (threshold) *threshold = img_mean_grey(in);
    if (dirt) *dirt = 0;
    if (rear_side) *rear_side = 0;
    if (data) data(param, sequence, DF_STRING_ASCII, doc.zone_len + 1, doc.zone);
    return NO_ERROR_OCCURRED;
}

#define READ_PARAMS int blocking, void *in, int visible, void *ocr, void *ocr_user, void *pos, \
    int *too_light, int *upside_down, int *threshold, ll_data_cb data, void *param, int sequence, \
    void *event, void *img, void *doc_pos, int *dirt
#define READ_UNUSED (void)blocking; (void)visible; (void)ocr; (void)ocr_user; (void)pos; \
    (void)event; (void)img; (void)doc_pos

RDR_API int TORRADORReader_ImageReadCodeline(READ_PARAMS)
{
    READ_UNUSED;
    return read_codeline("ImageReadCodeline", in, too_light, upside_down, threshold, data, param,
                         sequence, dirt, NULL);
}

RDR_API int TORRADORReader_ImageReadCodelineEx(READ_PARAMS, void *location)
{
    READ_UNUSED; (void)location;
    return read_codeline("ImageReadCodelineEx", in, too_light, upside_down, threshold, data,
                         param, sequence, dirt, NULL);
}

RDR_API int TORRADORReader_ImageReadCodelineTwoSided(READ_PARAMS, void *rear, int *rear_side)
{
    READ_UNUSED; (void)rear;
    return read_codeline("ImageReadCodelineTwoSided", in, too_light, upside_down, threshold, data,
                         param, sequence, dirt, rear_side);
}

RDR_API int TORRADORReader_ImageReadCodelineTwoSidedEx(READ_PARAMS, void *rear, int *rear_side,
                                                       void *location)
{
    READ_UNUSED; (void)rear; (void)location;
    return read_codeline("ImageReadCodelineTwoSidedEx", in, too_light, upside_down, threshold,
                         data, param, sequence, dirt, rear_side);
}

/* The check digits of a codeline: result has bit (1 << CheckDigitType) for each that fails. */
RDR_API int TORRADORReader_ValidateCheckDigits(const char *codeline, int *result_flags)
{
    rdr_document doc;
    char why[160];
    if (!codeline || !result_flags)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "ValidateCheckDigits: no codeline given");
    if (rdr_parse_zone(codeline, &doc, why, sizeof why))
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "ValidateCheckDigits: %s", why);
    *result_flags = 0;
    for (int i = 0; i < doc.data.CheckDigitDataListCount; i++)
        if (doc.data.CheckDigitDataList[i].result != CDR_Valid)
            *result_flags |= 1 << doc.data.CheckDigitDataList[i].type;
    return NO_ERROR_OCCURRED;
}

/* The stand-in's documents carry no optical security features: nothing is left unvalidated. */
RDR_API int TORRADORReader_ImagePerformSecurityCheck(void *image, const char *codeline,
                                                     int *result_flags)
{
    int result = imaging_ready("ImagePerformSecurityCheck");
    if (!result) result = img_check(image, "ImagePerformSecurityCheck");
    if (!result) result = TORRADORReader_ValidateCheckDigits(codeline, result_flags);
    if (!result) *result_flags = 0;
    return result;
}

RDR_API int TORRADORReader_ImageConvertFormat(int format, const void *in, int in_len, void *out,
                                              int *out_len)
{
    return img_convert(format, in, in_len, out, out_len);
}

/* The stand-in's processing leaves the image as it is: the callback gets a copy, valid until
 * image processing shuts down. */
static int post_process(const char *call, void *in, ll_data_cb data, void *param, int sequence)
{
    void *image;
    int result = imaging_ready(call);
    if (!result) result = img_clone(in, &image);
    if (result) return result;
    img_hold(HOLD_IMAGING, image);
    if (data) data(param, sequence, DF_IMAGE, img_len(image), image);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_ImagePostProcessImage(int blocking, void *in, int light, int banks,
                                                 int colour, int operations, int dm_quality,
                                                 int matrix, float gamma, void *cam, void *detect,
                                                 void *pos, ll_data_cb data, void *param,
                                                 int sequence, void *event, void *doc_pos)
{
    (void)blocking; (void)light; (void)banks; (void)colour; (void)operations; (void)dm_quality;
    (void)matrix; (void)gamma; (void)cam; (void)detect; (void)pos; (void)event; (void)doc_pos;
    return post_process("ImagePostProcessImage", in, data, param, sequence);
}

RDR_API int TORRADORReader_ImagePostProcessImageTwoSided(int blocking, void *in, int light,
                                                         int banks, int colour, int operations,
                                                         int dm_quality, int matrix, float gamma,
                                                         void *cam, void *detect, void *pos,
                                                         void *pos2, ll_data_cb data, void *param,
                                                         int sequence, void *event,
                                                         void *doc_pos, void *doc_pos2)
{
    (void)blocking; (void)light; (void)banks; (void)colour; (void)operations; (void)dm_quality;
    (void)matrix; (void)gamma; (void)cam; (void)detect; (void)pos; (void)pos2; (void)event;
    (void)doc_pos; (void)doc_pos2;
    return post_process("ImagePostProcessImageTwoSided", in, data, param, sequence);
}

/* ---- Plugins: a decoder is a file that exists; its handle is its place in the table + 1 ---- */

static struct { char name[128]; int loaded; } decoders[16];

static int decoder(intptr_t handle, const char *call)
{
    if (handle < 1 || handle > 16 || !decoders[handle - 1].loaded)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: %ld is not a loaded plugin", call,
                        (long)handle);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_ImagePluginLoad(const char *file, const char *ini_dir,
                                           intptr_t *handle, const char *msd_path)
{
    (void)ini_dir; (void)msd_path;
    struct stat st;
    int i = 0;
    if (!file || !handle || stat(file, &st) || !S_ISREG(st.st_mode))
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImagePluginLoad: no plugin file %s",
                        file ? file : "");
    while (i < 16 && decoders[i].loaded) i++;
    if (i == 16) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImagePluginLoad: 16 plugins loaded");
    const char *base = strrchr(file, '/') ? strrchr(file, '/') + 1 : file;
    const char *dot = strrchr(base, '.');
    snprintf(decoders[i].name, sizeof decoders[i].name, "%.*s",
             dot && dot != base ? (int)(dot - base) : (int)strlen(base), base);
    decoders[i].loaded = 1;
    *handle = i + 1;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_ImagePluginUnload(intptr_t handle)
{
    int result = decoder(handle, "ImagePluginUnload");
    if (!result) decoders[handle - 1].loaded = 0;
    return result;
}

/* The plugin is asked whether to skip; if not, it decodes the codeline of the document on the
 * window from the image and hands it to the callback as an ASCII string. */
RDR_API int TORRADORReader_ImagePluginDecode(int blocking, intptr_t handle, void *image,
                                             const char *codeline, int image_id,
                                             const char *info_name, ll_data_cb data, void *param,
                                             int sequence, void *event, ll_skip_cb skip)
{
    (void)blocking; (void)codeline; (void)image_id; (void)info_name; (void)event;
    rdr_document doc;
    int result = decoder(handle, "ImagePluginDecode");
    if (!result) result = img_check(image, "ImagePluginDecode");
    if (result) return result;
    if (skip && skip(param, decoders[handle - 1].name)) return NO_ERROR_OCCURRED;
    if ((result = rdr_current_document(&doc))) return result;
    if (data) data(param, sequence, DF_STRING_ASCII, doc.zone_len + 1, doc.zone);
    return NO_ERROR_OCCURRED;
}

/* A plugin needs one image, the visible one (index 0); ImageSettings has no fields. */
RDR_API int TORRADORReader_ImagePluginGetImageSettings(intptr_t handle, void *settings, int index)
{
    (void)settings;
    int result = decoder(handle, "ImagePluginGetImageSettings");
    if (!result && index != 0)
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "ImagePluginGetImageSettings: the plugin needs "
                          "one image; there is no image %d", index);
    return result;
}

RDR_API int TORRADORReader_ImagePluginGetRequiredImages(intptr_t handle, const char *info_name,
                                                        char *names, int capacity)
{
    (void)info_name;
    static const char required[] = "CD_IMAGEVIS";
    int result = decoder(handle, "ImagePluginGetRequiredImages");
    if (result) return result;
    if (!names || capacity < (int)sizeof required) return ERROR_STRING_BUFFER_TOO_SMALL;
    memcpy(names, required, sizeof required);
    return NO_ERROR_OCCURRED;
}

/* ---- RF: the chip of the document on the window ---------------------------------------------- */

static struct {
    int initialised, suspended, open, baud, bytes_read, terminal_auth;
    double apdu_seconds;
    void *param;
    ll_bac_cb bac;
    ll_data_cb progress;
    rf_password_cb password;
    rdr_certificate_cb certificate;
    rdr_sign_request_cb sign_request;
    rdr_document doc;
} rf;

static int rf_ready(const char *call)
{
    return not_ready(rf.initialised, rf.suspended, "RF", call);
}

static int chip_ready(const char *call)
{
    int result = rf_ready(call);
    if (!result && !rf.open)
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: no chip is open (RFOpen)", call);
    return result;
}

/* A chip file: DG1 is the zone in its ICAO 9303 TLV (61 { 5F1F zone }), DG2 the picture file's
 * bytes; malloc'd. The stand-in's chip holds no other file. */
static unsigned char *chip_file(const rdr_document *doc, int item, int *len)
{
    char path[PATH_MAX];
    if (item == RFID_DG2 && img_picture_path(doc, path, sizeof path)) return slurp(path, len);
    if (item != RFID_DG1) return NULL;
    char zone[128];
    unbroken(doc->zone, zone, sizeof zone);
    int n = (int)strlen(zone);
    unsigned char *file = malloc(n + 5);
    memcpy(file, (unsigned char[]){ 0x61, (unsigned char)(n + 3), 0x5F, 0x1F, (unsigned char)n }, 5);
    memcpy(file + 5, zone, n);
    *len = n + 5;
    return file;
}

void rdr_chip_items(const rdr_document *doc, rdr_items *list)
{
    int len;
    unsigned char *photo = chip_file(doc, RFID_DG2, &len);
    rdr_items_add(list, CD_SCDG1_CODELINE, doc->zone, doc->zone_len + 1);
    if (photo) rdr_items_add_owned(list, CD_SCDG2_PHOTO, photo, len, free);
}

/* The basic access key of a zone: document number, birth and expiry, each with its digit. */
static void bac_key(const rdr_document *doc, char key[25])
{
    const char *l1 = doc->lines[0], *l2 = doc->lines[1];
    if (doc->line_count == 3) snprintf(key, 25, "%.10s%.7s%.7s", l1 + 5, l2, l2 + 8);
    else snprintf(key, 25, "%.10s%.7s%.7s", l2, l2 + 13, l2 + 21);
}

/* Opens the chip: a given BAC string must be the key or the zone, else the password callback
 * supplies the passwords (the required fields or the whole zone); then the BAC callback gets the
 * key, the sign request callback signs the chip's challenge (terminal authentication) and the
 * opened callback gets the result. */
static int rf_open(const char *call, const char *bac, int baud, ll_event_cb opened, void *param)
{
    struct timespec t0, t1;
    char key[25], zone[128], given[256];
    clock_gettime(CLOCK_MONOTONIC, &t0);
    int result = rf_ready(call);
    if (!result) result = rdr_current_document(&rf.doc);
    rf.open = 0;
    if (!result) {
        const rdr_document *d = &rf.doc;
        bac_key(d, key);
        unbroken(d->zone, zone, sizeof zone);
        if (bac && *bac) {
            unbroken(bac, given, sizeof given);
            if (strcmp(given, key) && strcmp(given, zone))
                result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: the BAC string does not open the "
                                  "chip of %s", call, d->name);
        } else if (!rf.password) {
            result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: no BAC string and no password "
                              "callback", call);
        } else {
            rdr_rf_passwords pw;
            int method = PASSWORD_MRZ_REQUIRED_FIELDS_ONLY, removed = 0;
            memset(&pw, 0, sizeof pw);
            int ok = rf.password(&pw, ALLOWED_METHOD_MRZ, &method, &removed) && !removed;
            const char *dob = d->line_count == 3 ? d->lines[1] : d->lines[1] + 13;
            const char *expiry = d->line_count == 3 ? d->lines[1] + 8 : d->lines[1] + 21;
            unbroken(pw.FullMRZ, given, sizeof given);
            if (!ok || (method == PASSWORD_MRZ ? strcmp(given, zone) != 0
                        : strcmp(pw.DocNumber, d->data.DocNumber) || strncmp(pw.DateOfBirth, dob, 6) ||
                          strncmp(pw.DateOfExpiry, expiry, 6)))
                result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: the passwords given do not open "
                                  "the chip of %s", call, d->name);
        }
    }
    if (!result) {
        if (rf.bac) rf.bac(rf.param, key);
        rf.terminal_auth = TS_NOT_PERFORMED;
        if (rf.sign_request) {
            uint64_t challenge = zone_hash(&rf.doc);
            unsigned char signature[512];
            int len = sizeof signature;
            rf.terminal_auth = rf.sign_request((const unsigned char *)&challenge, 8, signature,
                                               &len) && len > 0 ? TS_SUCCESS : TS_FAILURE;
        }
        rf.open = 1;
        rf.baud = baud > 0 ? baud : 106000;  /* ISO/IEC 14443's base rate */
        rf.bytes_read = 0;
        clock_gettime(CLOCK_MONOTONIC, &t1);
        rf.apdu_seconds = (t1.tv_sec - t0.tv_sec) + (t1.tv_nsec - t0.tv_nsec) / 1e9;
    }
    if (opened) opened(param, result);
    return result;
}

RDR_API int TORRADORReader_RFInitialise(void *settings, ll_bac_cb bac, ll_data_cb progress,
                                        int required_fields_only, int start_suspended,
                                        void *param)
{
    (void)settings; (void)required_fields_only;
    rf.initialised = 1;
    rf.suspended = start_suspended != 0;
    rf.bac = bac;
    rf.progress = progress;
    rf.param = param;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_RFSetRFPasswordCallback(rf_password_cb callback)
{
    rf.password = callback;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_RFSetCertificateCallback(rdr_certificate_cb callback)
{
    rf.certificate = callback;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_RFSetSignRequestCallback(rdr_sign_request_cb callback)
{
    rf.sign_request = callback;
    return NO_ERROR_OCCURRED;
}

/* Shutdown forgets the callbacks, so none is called after its owner may have let it go. */
RDR_API int TORRADORReader_RFShutdown(void)
{
    rf.initialised = rf.suspended = rf.open = 0;
    rf.bac = NULL;
    rf.progress = NULL;
    rf.password = NULL;
    rf.certificate = NULL;
    rf.sign_request = NULL;
    img_release(HOLD_RF);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_RFCancelQueue(void)
{
    return rf.initialised ? NO_ERROR_OCCURRED : rf_ready("RFCancelQueue");
}

RDR_API int TORRADORReader_RFSuspend(void)
{
    if (!rf.initialised) return rf_ready("RFSuspend");
    rf.suspended = 1;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_RFResume(void)
{
    if (!rf.initialised) return rf_ready("RFResume");
    rf.suspended = 0;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_IsRFInitialised(void) { return rf.initialised; }
RDR_API int TORRADORReader_IsRFSuspended(void) { return rf.suspended; }
RDR_API int TORRADORReader_IsRFActive(void) { return 0; }

/* One reader: the stand-in itself. */
RDR_API int TORRADORReader_RFGetReaderCount(void)
{
    return rf.initialised ? 1 : (rf_ready("RFGetReaderCount"), -1);
}

RDR_API int TORRADORReader_RFGetReaderInfo(int blocking, int index, ll_data_cb data, void *param,
                                           int sequence, void *event)
{
    (void)blocking; (void)event;
    char info[PATH_MAX + 64], dir[PATH_MAX];
    int result = rf_ready("RFGetReaderInfo");
    if (!result && index != 0 && index != -1)
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "RFGetReaderInfo: no reader %d", index);
    if (result) return result;
    snprintf(info, sizeof info, "RF reader 0 of 1: the stand-in's window %s",
             rdr_window_dir(dir, sizeof dir));
    if (data) data(param, sequence, DF_STRING_ASCII, (int)strlen(info) + 1, info);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_RFUpdateSettings(void *settings)
{
    (void)settings;
    return rf.initialised ? NO_ERROR_OCCURRED : rf_ready("RFUpdateSettings");
}

RDR_API int TORRADORReader_RFOpen(int blocking, const char *bac, int antenna, int max_apdu,
                                  int baud, int select_lds, ll_event_cb opened, void *param,
                                  void *event, int reader)
{
    (void)blocking; (void)antenna; (void)max_apdu; (void)select_lds; (void)event; (void)reader;
    return rf_open("RFOpen", bac, baud, opened, param);
}

/* Polls the window every 20 ms until a document is (or is not) there; a negative timeout waits
 * for ever. */
static int wait_window(int present, int timeout_ms)
{
    for (int waited = 0;; waited += 20) {
        if (TORRADORReader_IsDocumentOnWindow() == present) return 1;
        if (timeout_ms >= 0 && waited >= timeout_ms) return 0;
        usleep(20 * 1000);
    }
}

RDR_API int TORRADORReader_RFWaitForOpen(int blocking, const char *bac, int antenna, int max_apdu,
                                         int baud, int select_lds, int timeout_ms,
                                         ll_event_cb opened, void *param, void *event, int reader)
{
    if (rf.initialised && !rf.suspended && !wait_window(1, timeout_ms)) {
        int result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "RFWaitForOpen: no chip after %d ms",
                              timeout_ms);
        if (opened) opened(param, result);
        return result;
    }
    return TORRADORReader_RFOpen(blocking, bac, antenna, max_apdu, baud, select_lds, opened,
                                 param, event, reader);
}

RDR_API int TORRADORReader_RFWaitForRemoval(int blocking, int timeout_ms, ll_event_cb removed,
                                            void *param, void *event, int reader)
{
    (void)blocking; (void)event; (void)reader;
    int result = rf_ready("RFWaitForRemoval");
    if (!result && !wait_window(0, timeout_ms))
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "RFWaitForRemoval: the chip is still there "
                          "after %d ms", timeout_ms);
    if (!result) rf.open = 0;
    if (removed) removed(param, result);
    return result;
}

RDR_API int TORRADORReader_RFGetFile(int blocking, int item, ll_data_cb data, void *param,
                                     int sequence, void *event)
{
    (void)blocking; (void)event;
    int len, result = chip_ready("RFGetFile");
    if (result) return result;
    unsigned char *file = chip_file(&rf.doc, item, &len);
    if (!file) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "RFGetFile: the chip of %s has no item "
                               "%d", rf.doc.name, item);
    rf.bytes_read += len;
    if (data) data(param, sequence, DF_BYTE_ARRAY, len, file);
    if (rf.progress) rf.progress(rf.param, sequence, DF_INT, 4, &rf.bytes_read);
    free(file);
    return NO_ERROR_OCCURRED;
}

/* DG1 decodes to the zone; DG2 to the picture (valid until RF shuts down). */
RDR_API int TORRADORReader_RFDecodeDataGroup(int blocking, int item, ll_data_cb data, void *param,
                                             int sequence, void *event)
{
    (void)blocking; (void)event;
    void *image;
    int result = chip_ready("RFDecodeDataGroup");
    if (result) return result;
    if (item == RFID_DG1) {
        if (data) data(param, sequence, DF_STRING_ASCII, rf.doc.zone_len + 1, rf.doc.zone);
        return NO_ERROR_OCCURRED;
    }
    if (item != RFID_DG2)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "RFDecodeDataGroup: the chip of %s has no item "
                        "%d", rf.doc.name, item);
    if ((result = img_document(&rf.doc, &image))) return result;
    img_hold(HOLD_RF, image);
    if (data) data(param, sequence, DF_IMAGE, img_len(image), image);
    return NO_ERROR_OCCURRED;
}

/* A validation is asked of the certificate callback: valid when it supplies the certificate. */
static int validate(const char *call, int cert_type, int missing, ll_data_cb data, void *param,
                    int sequence)
{
    int result = chip_ready(call), code = missing;
    if (result) return result;
    if (rf.certificate) {
        unsigned char certificate[4096];
        int len = sizeof certificate;
        if (rf.certificate(cert_type, certificate, &len) && len > 0) code = RFID_VC_VALID;
    }
    if (data) data(param, sequence, DF_INT, 4, &code);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_RFValidateDataGroup(int blocking, int item, ll_data_cb data,
                                               void *param, int sequence, void *event)
{
    (void)blocking; (void)event;
    int len;
    unsigned char *file = rf.open ? chip_file(&rf.doc, item, &len) : NULL;
    free(file);
    if (rf.open && !file)
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "RFValidateDataGroup: the chip of %s has no "
                        "item %d", rf.doc.name, item);
    return validate("RFValidateDataGroup", CT_DOC_SIGNER_CERT, RFID_VC_NO_DSC_LOADED, data, param,
                    sequence);
}

RDR_API int TORRADORReader_RFValidateSignature(int blocking, ll_data_cb data, void *param,
                                               int sequence, void *event)
{
    (void)blocking; (void)event;
    return validate("RFValidateSignature", CT_DOC_SIGNER_CERT, RFID_VC_NO_DSC_LOADED, data,
                    param, sequence);
}

RDR_API int TORRADORReader_RFValidateSignedAttributes(int blocking, ll_data_cb data, void *param,
                                                      int sequence, void *event)
{
    (void)blocking; (void)event;
    return validate("RFValidateSignedAttributes", CT_DOC_SIGNER_CERT, RFID_VC_NO_DSC_LOADED,
                    data, param, sequence);
}

RDR_API int TORRADORReader_RFValidateDocSignerCert(int blocking, ll_data_cb data, void *param,
                                                   int sequence, void *event)
{
    (void)blocking; (void)event;
    return validate("RFValidateDocSignerCert", CT_COUNTRY_SIGNER_CERT, RFID_VC_NO_CSC_LOADED,
                    data, param, sequence);
}

/* A value of the open chip to the callback. */
static int chip_value(const char *call, int format, int len, const void *value, ll_data_cb data,
                      void *param, int sequence)
{
    int result = chip_ready(call);
    if (!result && data) data(param, sequence, format, len, value);
    return result;
}

RDR_API int TORRADORReader_RFGetAirBaudRate(int blocking, ll_data_cb data, void *param,
                                            int sequence, void *event)
{
    (void)blocking; (void)event;
    return chip_value("RFGetAirBaudRate", DF_INT, 4, &rf.baud, data, param, sequence);
}

/* TriState: BAC was performed, and held, whenever the chip is open. */
RDR_API int TORRADORReader_RFGetBACStatus(int blocking, ll_data_cb data, void *param,
                                          int sequence, void *event)
{
    (void)blocking; (void)event;
    int status = TS_SUCCESS;
    return chip_value("RFGetBACStatus", DF_INT, 4, &status, data, param, sequence);
}

RDR_API int TORRADORReader_RFGetChipId(int blocking, ll_data_cb data, void *param, int sequence,
                                       void *event)
{
    (void)blocking; (void)event;
    char id[20];
    snprintf(id, sizeof id, "%08X", rf.open ? (unsigned)zone_hash(&rf.doc) : 0u);
    return chip_value("RFGetChipId", DF_STRING_ASCII, (int)strlen(id) + 1, id, data, param,
                      sequence);
}

/* The stand-in's chip has no keys for active or chip authentication (no DG15, no DG14). */
RDR_API int TORRADORReader_RFCheckActiveAuthentication(int blocking, ll_data_cb data, void *param,
                                                       int sequence, void *event)
{
    (void)blocking; (void)event;
    int status = TS_NOT_PERFORMED;
    return chip_value("RFCheckActiveAuthentication", DF_INT, 4, &status, data, param, sequence);
}

RDR_API int TORRADORReader_RFGetChipAuthenticationStatus(int blocking, ll_data_cb data,
                                                         void *param, int sequence, void *event)
{
    (void)blocking; (void)event;
    int status = TS_NOT_PERFORMED;
    return chip_value("RFGetChipAuthenticationStatus", DF_INT, 4, &status, data, param,
                      sequence);
}

RDR_API int TORRADORReader_RFGetTerminalAuthenticationStatus(int blocking, ll_data_cb data,
                                                             void *param, int sequence,
                                                             void *event)
{
    (void)blocking; (void)event;
    return chip_value("RFGetTerminalAuthenticationStatus", DF_INT, 4, &rf.terminal_auth, data,
                      param, sequence);
}

/* Seconds the opening took. */
RDR_API int TORRADORReader_RFGetChipApduTime(int blocking, ll_data_cb data, void *param,
                                             int sequence, void *event)
{
    (void)blocking; (void)event;
    float seconds = (float)rf.apdu_seconds;
    return chip_value("RFGetChipApduTime", DF_FLOAT, 4, &seconds, data, param, sequence);
}

/* Bytes of the files read since the chip opened. */
RDR_API int TORRADORReader_RFGetChipBytesRead(int blocking, ll_data_cb data, void *param,
                                              int sequence, void *event)
{
    (void)blocking; (void)event;
    return chip_value("RFGetChipBytesRead", DF_INT, 4, &rf.bytes_read, data, param, sequence);
}

RDR_API int TORRADORReader_RFResetPassport(void)
{
    int result = chip_ready("RFResetPassport");
    if (!result) rf.bytes_read = 0;
    return result;
}

/* The chip answers SELECT (INS A4) with 90 00 and any other instruction with 6D 00 (not
 * supported); a command shorter than its 4-byte header gets 67 00 (wrong length). */
RDR_API int TORRADORReader_RFSendAPDU(int blocking, const unsigned char *apdu, int apdu_len,
                                      unsigned char *response, int *response_len, void *event)
{
    (void)blocking; (void)event;
    int result = chip_ready("RFSendAPDU");
    if (result) return result;
    if (!response_len) return rdr_fail(UNKNOWN_ERROR_OCCURRED, "RFSendAPDU: no response length");
    unsigned char sw[2] = { 0x67, 0x00 };
    if (apdu && apdu_len >= 4) {
        sw[0] = apdu[1] == 0xA4 ? 0x90 : 0x6D;
        sw[1] = 0x00;
    }
    if (!response || *response_len < 2) {
        *response_len = 2;
        return ERROR_STRING_BUFFER_TOO_SMALL;
    }
    memcpy(response, sw, 2);
    *response_len = 2;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_RFPowerOff(int blocking, ll_event_cb callback, void *param, void *event)
{
    (void)blocking; (void)event;
    int result = rf_ready("RFPowerOff");
    if (!result) rf.open = 0;
    if (callback) callback(param, result);
    return result;
}

/* ---- Signals: the stand-in has no lamps or speaker; it keeps what it was asked to show ------ */

static struct { int initialised, led, sound, buzzer; } signals;

RDR_API int TORRADORReader_SignalInitialise(const char *file_locations, const char *wav_location)
{
    (void)file_locations; (void)wav_location;
    signals.initialised = 1;
    signals.led = signals.sound = -1;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_SignalShutdown(void)
{
    signals.initialised = signals.buzzer = 0;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_IsSignalInitialised(void) { return signals.initialised; }

RDR_API int TORRADORReader_LedEvent(int signal)
{
    int result = not_ready(signals.initialised, 0, "signals", "LedEvent");
    if (!result) signals.led = signal;
    return result;
}

RDR_API int TORRADORReader_SoundEvent(void *sound, int signal)
{
    (void)sound;
    int result = not_ready(signals.initialised, 0, "signals", "SoundEvent");
    if (!result) signals.sound = signal;
    return result;
}

RDR_API int TORRADORReader_SignalEvent(void *sound, void *led, int signal)
{
    (void)led;
    int result = TORRADORReader_SoundEvent(sound, signal);
    return result ? result : TORRADORReader_LedEvent(signal);
}

RDR_API int TORRADORReader_BGRSoundBuzzer(int on)
{
    int result = not_ready(signals.initialised, 0, "signals", "BGRSoundBuzzer");
    if (!result) signals.buzzer = on != 0;
    return result;
}

/* ---- Swipe: a swipe reader with an OCR head; Inquire reads the document on the window ------- */

static struct {
    int initialised, led, led_operation, tone;
    unsigned tone_ms;
    unsigned char settings[320];  /* Swipe.SwipeSettings */
    unsigned char disabled[128];  /* by RTEProtocolDevice code */
    ll_data_cb data;
    void *param;
} swipe;

static int swipe_device(int device, const char *call)
{
    int result = not_ready(swipe.initialised, 0, "swipe", call);
    if (!result && (device < 0 || device >= 128))
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: no device 0x%x", call, device);
    return result;
}

RDR_API int TORRADORReader_SwipeInitialise(const void *settings, ll_data_cb data,
                                           rdr_event_cb event, void *param)
{
    if (settings) memcpy(swipe.settings, settings, sizeof swipe.settings);
    memset(swipe.disabled, 0, sizeof swipe.disabled);
    swipe.data = data;
    swipe.param = param;
    swipe.initialised = 1;
    if (event) event(param, SETTINGS_INITIALISED);
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_SwipeShutdown(void)
{
    swipe.initialised = 0;
    swipe.data = NULL;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_IsSwipeInitialised(void) { return swipe.initialised; }

RDR_API int TORRADORReader_SwipeUpdateSettings(const void *settings)
{
    int result = not_ready(swipe.initialised, 0, "swipe", "SwipeUpdateSettings");
    if (!result && settings) memcpy(swipe.settings, settings, sizeof swipe.settings);
    return result;
}

RDR_API int TORRADORReader_SwipeRTE_EnableDevice(int device)
{
    int result = swipe_device(device, "SwipeRTE_EnableDevice");
    if (!result) swipe.disabled[device] = 0;
    return result;
}

RDR_API int TORRADORReader_SwipeRTE_DisableDevice(int device)
{
    int result = swipe_device(device, "SwipeRTE_DisableDevice");
    if (!result) swipe.disabled[device] = 1;
    return result;
}

RDR_API int TORRADORReader_SwipeRTE_ResetDevice(int device)
{
    return TORRADORReader_SwipeRTE_EnableDevice(device);
}

/* The OCR head (or the whole device) sends the codeline of the document on the window as
 * SwipeItem.OCR_CODELINE, a CodelineData. */
RDR_API int TORRADORReader_SwipeRTE_Inquire(int device, int tracks)
{
    (void)tracks;
    rdr_document doc;
    int result = swipe_device(device, "SwipeRTE_Inquire");
    if (!result && device != RTE_OCR && device != RTE_DEVICE)
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "SwipeRTE_Inquire: the stand-in's swipe reader "
                          "has an OCR head only, no device 0x%x", device);
    if (!result && swipe.disabled[device])
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "SwipeRTE_Inquire: device 0x%x is disabled",
                          device);
    if (!result) result = rdr_current_document(&doc);
    if (!result && swipe.data)
        swipe.data(swipe.param, SWIPE_OCR_CODELINE, DF_STRUCT, sizeof doc.data, &doc.data);
    return result;
}

RDR_API int TORRADORReader_SwipeRTE_OperateLED(int device, int status, int operation)
{
    int result = swipe_device(device, "SwipeRTE_OperateLED");
    if (!result) {
        swipe.led = status;
        swipe.led_operation = operation;
    }
    return result;
}

RDR_API int TORRADORReader_SwipeRTE_OperateBuzzer(int tone, unsigned time_ms)
{
    int result = not_ready(swipe.initialised, 0, "swipe", "SwipeRTE_OperateBuzzer");
    if (!result) {
        swipe.tone = tone;
        swipe.tone_ms = time_ms;
    }
    return result;
}

/* ---- UHF: the document on the window carries a tag ----------------------------------------
 * Its EPC is the document number, its TID the 8 bytes of the zone's hash, its user memory the
 * zone; its reserved bank (kill and access passwords) is 8 zero bytes. A UID given selects the
 * tag by its EPC. Each call gives its data, then the event callback the result. */

typedef struct { unsigned char bank[4][160]; int len[4]; } uhf_tag;
static int uhf_initialised;

RDR_API int TORRADORReader_UHFInitialise(void *settings)
{
    (void)settings;
    uhf_initialised = 1;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_UHFShutdown(void)
{
    uhf_initialised = 0;
    return NO_ERROR_OCCURRED;
}

RDR_API int TORRADORReader_UHFIsInitialised(void) { return uhf_initialised; }

static int uhf_find(const char *call, const unsigned char *uid, unsigned uid_len, uhf_tag *tag)
{
    rdr_document doc;
    int result = not_ready(uhf_initialised, 0, "UHF", call);
    if (!result) result = rdr_current_document(&doc);
    if (result) return result;
    uint64_t h = zone_hash(&doc);
    memset(tag, 0, sizeof *tag);
    tag->len[MB_RESERVED] = 8;
    tag->len[MB_EPC] = (int)strlen(doc.data.DocNumber);
    memcpy(tag->bank[MB_EPC], doc.data.DocNumber, tag->len[MB_EPC]);
    tag->len[MB_TID] = 8;
    for (int i = 0; i < 8; i++) tag->bank[MB_TID][i] = (unsigned char)(h >> (56 - 8 * i));
    tag->len[MB_USER] = doc.zone_len;
    memcpy(tag->bank[MB_USER], doc.zone, doc.zone_len);
    if (uid && uid_len && (uid_len != (unsigned)tag->len[MB_EPC] ||
                           memcmp(uid, tag->bank[MB_EPC], uid_len)))
        return rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: no tag with that EPC in the field", call);
    return NO_ERROR_OCCURRED;
}

/* Bytes of one bank of the tag (a byte count of 0: to the end of the bank). */
static int uhf_send(const char *call, int bank, unsigned offset, unsigned count,
                    const unsigned char *uid, unsigned uid_len, ll_data_cb data, void *param,
                    int sequence, ll_event_cb event)
{
    uhf_tag tag;
    int result = uhf_find(call, uid, uid_len, &tag);
    if (!result && (bank < 0 || bank > 3 || offset > (unsigned)tag.len[bank] ||
                    count > tag.len[bank] - offset))
        result = rdr_fail(UNKNOWN_ERROR_OCCURRED, "%s: bank %d has no bytes %u+%u", call, bank,
                          offset, count);
    if (!result && data)
        data(param, sequence, DF_BYTE_ARRAY, count ? (int)count : tag.len[bank] - (int)offset,
             tag.bank[bank] + offset);
    if (event) event(param, result);
    return result;
}

RDR_API int TORRADORReader_UHFGetEPC(int blocking, ll_data_cb data, void *param, int sequence,
                                     void *handle, ll_event_cb event)
{
    (void)blocking; (void)handle;
    return uhf_send("UHFGetEPC", MB_EPC, 0, 0, NULL, 0, data, param, sequence, event);
}

RDR_API int TORRADORReader_UHFGetTagID(int blocking, ll_data_cb data, void *param, int sequence,
                                       void *handle, ll_event_cb event, const unsigned char *uid,
                                       unsigned uid_len)
{
    (void)blocking; (void)handle;
    return uhf_send("UHFGetTagID", MB_TID, 0, 0, uid, uid_len, data, param, sequence, event);
}

RDR_API int TORRADORReader_UHFGetMemoryBankData(int blocking, int bank, unsigned offset,
                                                unsigned count, ll_data_cb data, void *param,
                                                int sequence, void *handle, ll_event_cb event,
                                                const unsigned char *uid, unsigned uid_len)
{
    (void)blocking; (void)handle;
    return uhf_send("UHFGetMemoryBankData", bank, offset, count, uid, uid_len, data, param,
                    sequence, event);
}

RDR_API int TORRADORReader_UHFGetMemoryFromMap(int blocking, const unsigned char *uid,
                                               unsigned uid_len, ll_data_cb data, void *param,
                                               int sequence, void *handle, ll_event_cb event)
{
    (void)blocking; (void)handle;
    return uhf_send("UHFGetMemoryFromMap", MB_USER, 0, 0, uid, uid_len, data, param, sequence,
                    event);
}

/* The EPC of each tag in the field: the one of the document on the window, or none. */
RDR_API int TORRADORReader_UHFGetTagsInField(int blocking, ll_data_cb data, void *param,
                                             int sequence, void *handle, ll_event_cb event)
{
    (void)blocking; (void)handle;
    int result = not_ready(uhf_initialised, 0, "UHF", "UHFGetTagsInField");
    if (result || TORRADORReader_IsDocumentOnWindow())
        return result ? result : uhf_send("UHFGetTagsInField", MB_EPC, 0, 0, NULL, 0, data,
                                          param, sequence, event);
    if (event) event(param, NO_ERROR_OCCURRED);
    return NO_ERROR_OCCURRED;
}
