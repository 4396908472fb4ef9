/*
 * Stand-in for the document reader device's native SDK, written for this project so that the
 * wrapper's own DllImport declarations (TORRADOR, library "TORRADORReaderHighLevelAPI")
 * load it unchanged. It is not the device: the reader's glass is a folder (the document
 * window) and a document is a NAME.mrz text file holding its machine-readable zone.
 *
 * This header is what the stand-in's files share: the numbers and layouts agreed with the C#
 * side (/tmp/spec.md, CodelineEnums.cs, RF.cs), the document on the window, the item store
 * and the last-error record. Only the TORRADORReader_* entry points are exported (they are
 * marked RDR_API); everything declared here stays inside the library.
 */
#ifndef READER_H
#define READER_H

#include <stddef.h>

#define RDR_API __attribute__((visibility("default")))

/* ErrorCode (TORRADOR.Readers.ErrorCode; the count the wrapper checks is 199). */
enum {
    NO_ERROR_OCCURRED = 0,
    UNKNOWN_ERROR_OCCURRED = 1,
    ERROR_STRING_BUFFER_TOO_SMALL = 2,
    ERROR_MISMATCH_IN_AN_ENUM = 3,
    ERROR_CODE_COUNT = 199
};

/* FullPage.DataType: the values the stand-in delivers, and the count the wrapper checks. */
enum {
    CD_CODELINE_DATA = 0,
    CD_IMAGEIR = 1,
    CD_IMAGEVIS = 2,
    CD_IMAGEPHOTO = 3,
    CD_CODELINE = 4,
    CD_SCDG1_CODELINE = 18,
    CD_SCDG2_PHOTO = 28,
    DATA_TYPE_COUNT = 199
};

/* FullPage.EventCode (one member) and FullPage.ReaderState. */
enum { SETTINGS_INITIALISED = 0, EVENT_CODE_COUNT = 1 };
enum {
    READER_NOT_INITIALISED = 0,
    READER_ERRORED = 1,
    READER_TERMINATED = 2,
    READER_SUSPENDED = 3,
    READER_ENABLED = 4
};

/* CodelineEnums.cs: CheckDigitType and CheckDigitResult. */
enum { CDT_DocID = 0, CDT_DOB = 1, CDT_Expiry = 2, CDT_OptionalData = 3, CDT_Overall = 4 };
enum { CDR_Invalid = 0, CDR_Valid = 1 };

/* RF.cs: AllowedPasswordMethods.ALLOWED_METHOD_MRZ, AccessControlPasswordMethod, CertType. */
enum { ALLOWED_METHOD_MRZ = 0 };
enum { PASSWORD_MRZ_REQUIRED_FIELDS_ONLY = 0 };
enum { CT_DOC_SIGNER_CERT = 1 };

/* Layouts: Pack = 1, ANSI fixed buffers, exactly as CodelineEnums.cs, Date.cs and RF.cs. */
#pragma pack(push, 1)
typedef struct { int Day, Month, Year; } rdr_date;                      /* 12 bytes */

typedef struct {
    int type;             /* CheckDigitType */
    int line;             /* 1-based line of the zone */
    int pos;              /* 1-based position of the check digit on that line */
    char expected, read;  /* computed and read digits */
    int result;           /* CheckDigitResult */
} rdr_check_digit;                                                     /* 18 bytes */

typedef struct {
    char Data[200];
    int LineCount;
    char Line1[200], Line2[200], Line3[200];
    char DocId[40], DocType[40], Surname[40], Forename[40], SecondName[40], Forenames[40];
    rdr_date DateOfBirth, ExpiryDate;
    char IssuingState[40], Nationality[40], DocNumber[40], Sex[40];
    unsigned char ShortSex;
    char OptionalData1[40], OptionalData2[40];
    rdr_check_digit CheckDigitDataList[5];
    int CheckDigitDataListCount;
    int CodelineValidationResult;
    char MrzOnRearSide, ExpiredDocumentFlag;
    int ImageSource;
} rdr_codeline_data;                                                   /* 1413 bytes */

typedef struct {
    char FullMRZ[200], DocNumber[40], DateOfBirth[40], DateOfExpiry[40], CardAccessNumber[10];
} rdr_rf_passwords;                                                    /* 330 bytes */

typedef struct { int X, Y, W, H; float Angle; } rdr_auth_rect;         /* 20 bytes */
#pragma pack(pop)

_Static_assert(sizeof(rdr_codeline_data) == 1413, "CodelineData must be 1413 bytes");
_Static_assert(sizeof(rdr_rf_passwords) == 330, "RFAccessControlPasswords must be 330 bytes");

/* Callbacks (cdecl; the only convention on x86-64). Every C# bool is an int here. */
typedef void (*rdr_data_cb)(void *param, int data_type, int len, void *data);
typedef void (*rdr_event_cb)(void *param, int event_code);
typedef void (*rdr_error_cb)(int error_code, const char *message);
typedef void (*rdr_warning_cb)(int warning_code, const char *message);
typedef int (*rdr_certificate_cb)(int cert_type, unsigned char *buffer, int *length);
typedef int (*rdr_sign_request_cb)(const unsigned char *data, int data_len,
                                   unsigned char *signature, int *signature_len);
typedef int (*rdr_rf_password_cb)(void *param, int sequence_num, rdr_rf_passwords *passwords,
                                  int allowed_methods, int *method_out, int *chip_removed_out);
typedef int (*rdr_skip_plugin_cb)(void *param, const char *plugin_name);
typedef void (*rdr_auth_image_cb)(void *param, int data_type, void *snippet1, unsigned len1,
                                  const char *thresh1, void *snippet2, unsigned len2,
                                  const char *thresh2);
typedef void (*rdr_auth_result_cb)(void *param, int result_type, const char *result);
typedef void (*rdr_auth_image_ex_cb)(void *param, void *image, unsigned len,
                                     const char *process_name, const char *item_name,
                                     rdr_auth_rect rect, int light_source);

/* Everything the reader was given to call back; rdr_callbacks() copies it under the lock. */
typedef struct {
    void *param;
    rdr_data_cb data;
    rdr_event_cb event;
    rdr_error_cb error;
    rdr_certificate_cb certificate;
    rdr_warning_cb warning;
    rdr_sign_request_cb sign_request;
    rdr_rf_password_cb rf_password;
    rdr_skip_plugin_cb skip_plugin;
    rdr_auth_image_cb auth_image;
    rdr_auth_result_cb auth_result;
    rdr_auth_image_ex_cb auth_image_ex;
} rdr_callback_set;
void rdr_callbacks(rdr_callback_set *out);

/* A document: its file, its zone and the zone parsed into the wrapper's CodelineData. */
typedef struct {
    char path[4096];
    char name[256];          /* file name without ".mrz" */
    int line_count;          /* 2 or 3 */
    int line_len;            /* 30, 36 or 44 */
    char lines[3][45];
    char zone[140];          /* the lines joined with '\n' */
    int zone_len;            /* strlen(zone) */
    rdr_codeline_data data;
} rdr_document;

/* The window folder: $TORRADOR_WINDOW at the time of the call, else ./window. */
const char *rdr_window_dir(char *buf, size_t size);
/* Loads and parses one NAME.mrz file; NO_ERROR_OCCURRED, or an error recorded as last error. */
int rdr_load_document(const char *path, rdr_document *doc);
/* The document on the window now (the newest NAME.mrz not ejected), loaded and parsed. */
int rdr_current_document(rdr_document *doc);
/* Parses a zone (mrz.c): fills doc->lines/zone/data from text; 0 when it is a TD1/TD2/TD3 zone. */
int rdr_parse_zone(const char *text, rdr_document *doc, char *why, size_t why_size);

/* Items a read or a capture delivers; the store keeps those of the last read for GetData. */
typedef struct rdr_item rdr_item;
typedef struct { rdr_item *head, *tail; } rdr_items;
void rdr_items_add(rdr_items *list, int data_type, const void *data, int len);  /* copies */
/* Adds data the item owns as it is (e.g. an image pointer): release(data) runs when dropped. */
void rdr_items_add_owned(rdr_items *list, int data_type, void *data, int len,
                         void (*release)(void *));
/*
 * Images of a document under a light (a DataType such as CD_IMAGEVIS): a read calls it after
 * the codeline items, CaptureImage calls it alone. image.c defines it (reader.c keeps a weak
 * default that adds nothing).
 */
int rdr_capture_images(const rdr_document *doc, int light, rdr_items *list);
/* What else a read gives (image.c, modules.c): the authentication callbacks' snippets and
 * results, and, when it opened the chip, the chip's items (CD_SCDG1_CODELINE, CD_SCDG2_PHOTO). */
void rdr_authenticate(const rdr_document *doc, const rdr_callback_set *c);
void rdr_chip_items(const rdr_document *doc, rdr_items *list);

/* Records code and message as the last error (and in the log); returns code. */
int rdr_fail(int code, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
/* The size protocol: copies text when *len (chars, no NUL) is enough, else asks for more. */
int rdr_put_string(const char *text, char *buf, int *len);

#endif
