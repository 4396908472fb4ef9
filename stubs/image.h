/*
 * Stand-in for the document reader device's native SDK, written for this project so that the
 * wrapper's own DllImport declarations load it unchanged; it is not the device.
 *
 * image.h: the stand-in's pictures (image.c), shared with the module entry points (modules.c).
 * An image is a libgdiplus GpImage, the pointer the wrapper's Imaging.PtrToBitmap takes on Mono.
 */
#ifndef IMAGE_H
#define IMAGE_H

#include "reader.h"

/* FullPage.DataFormat, the format of the module calls' data callbacks. */
enum { DF_STRING_ASCII = 0, DF_IMAGE = 2, DF_INT = 3, DF_BYTE_ARRAY = 5, DF_FLOAT = 7, DF_STRUCT = 8 };

/* FullPage.Authentication's numbers. */
enum { AUTH_VIS_PATTERN = 10, AUTH_LIGHT_VISIBLE = 1 };
enum { AUTH_RESULT_FAILS = 0, AUTH_RESULT_SUCCESS = 1, AUTH_RESULT_DOCUMENT_ID = 3,
       AUTH_RESULT_DOCUMENT_NAME = 4, AUTH_RESULT_CONFIDENCE = 5 };

/* Callbacks of the module calls (FullPage.LowLevel delegates). */
typedef void (*ll_data_cb)(void *param, int sequence, int format, int len, const void *data);
typedef void (*ll_event_cb)(void *param, int result);

/* Who keeps the images a module hands out: they stay valid until that module shuts down. */
enum { HOLD_CAMERA, HOLD_IMAGING, HOLD_RF, HOLD_OWNERS };

/* Regions of a document picture that the crops cut out. */
enum { REGION_CODELINE, REGION_PHOTO };

/* The picture beside the document's NAME.mrz (.png, .bmp or .jpg); 0 when there is none. */
int img_picture_path(const rdr_document *doc, char *path, size_t size);
/* Loads the document's picture; an error (recorded) when it has none or it cannot be read. */
int img_document(const rdr_document *doc, void **image);
/* The byte length a data callback is given with an image: its whole allocation. */
int img_len(void *image);
/* NO_ERROR_OCCURRED when the pointer is an image libgdiplus answers for. */
int img_check(void *image, const char *call);
void img_free(void *image);
/* A new image: a copy of the whole image, or the region of it. */
int img_clone(void *image, void **copy);
int img_crop(void *image, int region, void **part);
/* The mean grey level (0-255) of an image, the threshold the stand-in's reads use. */
int img_mean_grey(void *image);
/* An image file's bytes in another format (0 BMP, 1 JPEG, 2 PNG, 3 TIFF, 4 GIF) under the
 * size protocol: without out (or with *out_len too small) only the size is answered. */
int img_convert(int format, const void *in, int in_len, void *out, int *out_len);
/* Keeps an image for its owner until img_release(owner). */
void img_hold(int owner, void *image);
void img_release(int owner);

/* The reader's own entry point, used by the modules to wait for documents. */
int TORRADORReader_IsDocumentOnWindow(void);

#endif
