/* Stand-in for the QA reader's native library RTQAHighLevelAPI.dll: these machines have no QA
 * reader. Written from its callers in 002_TORRADORReadersQA (Interop/HighLevelAPI.cs, Reader.cs,
 * NonBlockingReader.cs, Interop/Marshaller.cs): it exports the RTQAHL_* entry points they reach,
 * with the argument and struct layouts they marshal (Cdecl; BSTRs as Mono marshals them: UTF-16
 * chars preceded by a 4-byte byte length). The "scanner" is a document folder
 * ($RTQA_DOCUMENT_DIR: vis.bmp, ir.bmp, uv.bmp, codeline.txt), read on the library's own thread;
 * the document-types file is the plain JSON form the README gives. PNG and JPEG are encoded by
 * libpng and libjpeg. */
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <jpeglib.h> /* after stdio.h, which it needs */
#include <png.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define API __attribute__((visibility("default")))

/* ErrorCode (Result.cs) and QAErrorCode (FullPage/QAErrorCode.cs) values used here */
enum {
  NO_ERROR_OCCURRED = 0, ERROR_NOT_INITIALISED = 4, ERROR_ALREADY_INITIALISED = 5,
  ERROR_INITIALISATION_FAILED = 6, ERROR_UNKNOWN_DATA_FORMAT = 10, ERROR_FILE_DOES_NOT_EXIST = 11,
  ERROR_READING_FILE = 12, ERROR_INVALID_CONFIG_FILE_FORMAT = 20, ERROR_PARAMETER_INVALID = 23,
  ERROR_STRING_BUFFER_TOO_SMALL = 25, ERROR_DATA_BUFFER_TOO_SMALL = 26,
  ERROR_IMAGE_WRONG_FORMAT = 28, ERROR_NO_DOC_ON_WINDOW = 141, ERROR_UNKNOWN_ERROR_CODE = 0x10001,
  ERROR_DOC_TYPE_NOT_FOUND = 0x10005, ERROR_QA_RESULT_SET_AT_INCORRECT_TIME = 0x1000E
};
static const struct { int code; const char *text; } error_texts[] = {
  {NO_ERROR_OCCURRED, "No error has occurred."},
  {ERROR_NOT_INITIALISED, "The library has not been initialised."},
  {ERROR_ALREADY_INITIALISED, "Initialise was called twice without Terminate."},
  {ERROR_INITIALISATION_FAILED, "Initialisation failed."},
  {ERROR_UNKNOWN_DATA_FORMAT, "The input data cannot be decoded."},
  {ERROR_FILE_DOES_NOT_EXIST, "The document types file does not exist."},
  {ERROR_READING_FILE, "A file cannot be read."},
  {ERROR_INVALID_CONFIG_FILE_FORMAT, "The document types file is not in the expected format."},
  {ERROR_PARAMETER_INVALID, "A parameter is invalid."},
  {ERROR_STRING_BUFFER_TOO_SMALL, "The string buffer is too small."},
  {ERROR_DATA_BUFFER_TOO_SMALL, "The data buffer is too small."},
  {ERROR_IMAGE_WRONG_FORMAT, "An image is not in a format that can be read."},
  {ERROR_NO_DOC_ON_WINDOW, "There is no document on the scanner."},
  {ERROR_DOC_TYPE_NOT_FOUND, "No document type matches the document's codeline."},
  {ERROR_QA_RESULT_SET_AT_INCORRECT_TIME, "The QA result was set when no document had been read."},
};

/* EventType, DataType, TestID, Result, ImageFormat values (002's FullPage enums) */
enum { EV_LOAD_DOCS_CONFIG, EV_LOAD_READER_CONFIG, EV_SETUP_READER, EV_INIT_COMPLETE,
       EV_DOC_TYPES_LIST_START, EV_DOC_TYPES_LIST_END, EV_READY_FOR_COMMAND, EV_DOC_ON_WINDOW,
       EV_DOC_OFF_WINDOW, EV_DOC_READ_START, EV_DOC_READ_END, EV_DOC_DATA_RESULTS_START,
       EV_DOC_DATA_RESULTS_END };
enum { DT_TRAVEL_DOC_TYPE_COUNT = 0, DT_TRAVEL_DOC_TYPE = 1, DT_IMAGE_IR = 2, DT_IMAGE_VIS = 3,
       DT_IMAGE_UV = 4, DT_MRZ_CODELINE_COUNT = 7, DT_CHAR_COUNT = 8, DT_TOP, DT_BOTTOM, DT_LEFT,
       DT_RIGHT, DT_SKEW, DT_OCR_RESULTS, DT_OCR_SCORES, DT_AVE_STROKE_WIDTH, DT_BAD_CHAR_COUNT,
       DT_BROKEN_CHAR_COUNT, DT_CHAR_HEIGHT, DT_WIDTH, DT_MIDDLE, DT_GAP_BELOW, DT_MRZ_Y_OFFSET,
       DT_MRZ_PIXEL_SIZE, DT_MRZ_CHECKDIGITS_VALIDATE = 26, DT_DECODED_DG1 = 66,
       DT_CODELINE_TEST_RESULT = 68, DT_TEST_RESULT = 69, DT_CODELINE_TEST_RESULT_COUNT = 70,
       DT_TEST_RESULT_COUNT = 71 };
enum { TID_IMAGE_VISIBLE = 0, TID_IMAGE_IR = 1, TID_IMAGE_UV = 2, TID_MRZ_VALID_CHECK_DIGITS = 110 };
enum { RESULT_FAIL = 0, RESULT_PASS = 1 };
enum { IF_GDIPLUSBITMAP, IF_JPEG, IF_PNG, IF_BMP };
#define MAX_CODELINE_LENGTH 200 /* Interop/Constants.cs */
#define MAX_LINES 3

/* The structs as the C# side marshals them (Sequential, natural alignment) */
typedef uint16_t *BSTR;
typedef struct { int32_t puID; BSTR puDocName; } TravelDocType;
typedef struct { int32_t puTestID; BSTR puTestGroupName; BSTR puName; int32_t puResult; } TestResult;
typedef struct { int32_t puTestID; int32_t puResult; int32_t puCodelineNum; } CodelineTestResult;
typedef struct { int32_t puCodelineNum; void *puData; } MRZCodelineData;
typedef struct {
  char *puType, *puNationality, *puLastName, *puFirstName, *puPassportNumber, *puGender,
       *puDateOfBirth, *puDateOfExpiry;
  char **puCodelines; int32_t puNumCodelines; char *puMRZData; char *puIssuingState;
} DecodedDG1Data;

typedef void (*DataCb)(void *param, int type, int32_t len, void *ptr);
typedef void (*EventCb)(void *param, int event);
typedef void (*ErrorCb)(int code, const char *msg);
typedef void (*ProgressCb)(void *param, float pct);

typedef struct { int id; char name[256]; char format[16]; } DocType;
static const DocType builtin_types[] = {
  {1, "Passport (TD3)", "TD3"}, {2, "ID card (TD1)", "TD1"}, {3, "ID card (TD2)", "TD2"},
  {4, "Visa (MRV-A)", "MRVA"}, {5, "Visa (MRV-B)", "MRVB"}};

/* A document folder's state: each file's presence, size and modification time */
static const char *doc_files[] = {"vis.bmp", "ir.bmp", "uv.bmp", "codeline.txt"};
typedef struct { long long v[4][3]; } Sig;

static struct {
  pthread_mutex_t mtx; pthread_cond_t cv; pthread_t thread;
  int initialised, stop, init_events, want_list, want_read, qa_mode, qa_doctype, read_done;
  DataCb data; EventCb event; ErrorCb error; ProgressCb progress; void *param;
  DocType *types; int ntypes; char docdir[4096];
  Sig read_sig, held_sig;
} S = {PTHREAD_MUTEX_INITIALIZER, PTHREAD_COND_INITIALIZER};

/* ---- logging ---- */
static pthread_mutex_t log_mtx = PTHREAD_MUTEX_INITIALIZER;
static char *log_file, *audit_file;
static int log_level;
static const char *level_names[] = {"FATAL", "ERROR", "IMPORTANT", "WARNING", "INFO", "DEBUG"};
enum { L_FATAL, L_ERROR, L_IMPORTANT, L_WARNING, L_INFO, L_DEBUG };

static void append_line(const char *file, const char *tag, const char *fmt, va_list ap) {
  FILE *f = fopen(file, "a");
  if (!f) return;
  time_t t = time(NULL); char ts[32];
  strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime(&t));
  fprintf(f, "%s %s ", ts, tag); vfprintf(f, fmt, ap); fputc('\n', f);
  fclose(f);
}
static void log_line(int level, const char *fmt, ...) {
  va_list ap; va_start(ap, fmt);
  pthread_mutex_lock(&log_mtx);
  if (log_file && level <= log_level) append_line(log_file, level_names[level], fmt, ap);
  pthread_mutex_unlock(&log_mtx);
  va_end(ap);
}
static void audit_line(const char *fmt, ...) {
  va_list ap; va_start(ap, fmt);
  pthread_mutex_lock(&log_mtx);
  if (audit_file) append_line(audit_file, "AUDIT", fmt, ap);
  pthread_mutex_unlock(&log_mtx);
  va_end(ap);
}

/* ---- callbacks ---- */
static void send_event(int ev) {
  log_line(L_DEBUG, "event %d", ev);
  EventCb cb = S.event; if (cb) cb(S.param, ev);
}
static void send_data(int type, int32_t len, void *ptr) {
  DataCb cb = S.data; if (cb) cb(S.param, type, len, ptr);
}
static void send_int(int type, int32_t v) { send_data(type, sizeof v, &v); }
static void send_float(int type, float v) { send_data(type, sizeof v, &v); }
static void send_error(int code, const char *msg) {
  log_line(L_ERROR, "error 0x%x: %s", code, msg);
  ErrorCb cb = S.error; if (cb) cb(code, msg);
}
static void send_progress(float pct) { ProgressCb cb = S.progress; if (cb) cb(S.param, pct); }

static BSTR bstr_new(const char *s) {
  size_t n = strlen(s);
  uint32_t *p = malloc(4 + 2 * n + 2);
  p[0] = (uint32_t)(2 * n);
  BSTR w = (BSTR)(p + 1);
  for (size_t i = 0; i < n; i++) w[i] = (unsigned char)s[i];
  w[n] = 0;
  return w;
}
static void bstr_free(BSTR w) { free((uint32_t *)w - 1); }

/* ---- files ---- */
static unsigned char *read_all(const char *path, size_t *len, int *err) {
  FILE *f = fopen(path, "rb");
  if (!f) { *err = errno == ENOENT ? ERROR_FILE_DOES_NOT_EXIST : ERROR_READING_FILE; return NULL; }
  size_t cap = 65536, n = 0, r;
  unsigned char *b = malloc(cap + 1);
  while ((r = fread(b + n, 1, cap - n, f)) > 0) {
    n += r;
    if (n == cap) b = realloc(b, (cap *= 2) + 1);
  }
  int bad = ferror(f);
  fclose(f);
  if (bad) { free(b); *err = ERROR_READING_FILE; return NULL; }
  b[n] = 0; *len = n;
  return b;
}

/* ---- document types JSON: [ {"id": 1, "name": "Passport", "format": "TD3"}, ... ] ---- */
static void ws(const char **p) { while (**p == ' ' || **p == '\t' || **p == '\n' || **p == '\r') (*p)++; }
static int json_string(const char **p, char *out, size_t cap) {
  size_t n = 0;
  if (**p != '"') return 0;
  for ((*p)++; **p != '"'; (*p)++) {
    char c = **p;
    if (!c) return 0;
    if (c == '\\') {
      c = *++*p;
      if (c == 'n') c = '\n'; else if (c == 't') c = '\t'; else if (c == 'r') c = '\r';
      else if (c == 'b') c = '\b'; else if (c == 'f') c = '\f';
      else if (c == 'u') {
        unsigned v;
        if (sscanf(*p + 1, "%4x", &v) != 1) return 0;
        c = v < 0x80 ? (char)v : '?'; *p += 4;
      } else if (c != '"' && c != '\\' && c != '/') return 0;
    }
    if (n + 1 < cap) out[n++] = c;
  }
  (*p)++; out[n] = 0;
  return 1;
}
static int parse_types(const char *p, DocType **out, int *count) {
  DocType *t = NULL; int n = 0;
  ws(&p);
  if (*p++ != '[') goto bad;
  ws(&p);
  if (*p == ']') p++;
  else for (;;) {
    DocType d = {0}; int have_id = 0, have_name = 0; char key[64], sval[256];
    ws(&p);
    if (*p++ != '{') goto bad;
    for (;;) {
      ws(&p);
      if (!json_string(&p, key, sizeof key)) goto bad;
      ws(&p);
      if (*p++ != ':') goto bad;
      ws(&p);
      if (*p == '"') {
        if (!json_string(&p, sval, sizeof sval)) goto bad;
        if (!strcmp(key, "name")) { strcpy(d.name, sval); have_name = 1; }
        else if (!strcmp(key, "format")) snprintf(d.format, sizeof d.format, "%.15s", sval);
      } else {
        char *end; long v = strtol(p, &end, 10);
        if (end == p) goto bad;
        p = end;
        if (!strcmp(key, "id")) { d.id = (int)v; have_id = 1; }
      }
      ws(&p);
      if (*p == ',') { p++; continue; }
      if (*p++ == '}') break;
      goto bad;
    }
    if (!have_id || !have_name) goto bad;
    t = realloc(t, (n + 1) * sizeof *t); t[n++] = d;
    ws(&p);
    if (*p == ',') { p++; continue; }
    if (*p++ == ']') break;
    goto bad;
  }
  ws(&p);
  if (*p) goto bad;
  *out = t; *count = n;
  return NO_ERROR_OCCURRED;
bad:
  free(t);
  return ERROR_INVALID_CONFIG_FILE_FORMAT;
}

/* ---- images: BMP in, 8-bit grey / 24-bit RGB out ---- */
typedef struct { int w, h, ppm; unsigned char *rgb; } Img; /* top-down, 3 bytes a pixel */
static unsigned rd16(const unsigned char *b) { return b[0] | b[1] << 8; }
static uint32_t rd32(const unsigned char *b) { return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24; }
static int mask_value(uint32_t px, uint32_t mask) {
  if (!mask) return 0;
  int shift = 0; while (!(mask >> shift & 1)) shift++;
  uint32_t max = mask >> shift;
  return (int)(((px & mask) >> shift) * 255 / max);
}
static int bmp_decode(const unsigned char *b, size_t n, Img *im) {
  if (n < 54 || b[0] != 'B' || b[1] != 'M') return 0;
  uint32_t off = rd32(b + 10), hdr = rd32(b + 14), comp = rd32(b + 30), used = rd32(b + 46);
  int w = (int32_t)rd32(b + 18), h = (int32_t)rd32(b + 22), bpp = rd16(b + 28);
  int topdown = h < 0; if (topdown) h = -h;
  if (hdr < 40 || w <= 0 || h <= 0 || w > 30000 || h > 30000) return 0;
  if (!(comp == 0 || (comp == 3 && (bpp == 16 || bpp == 32)))) return 0;
  if (bpp != 1 && bpp != 4 && bpp != 8 && bpp != 16 && bpp != 24 && bpp != 32) return 0;
  size_t stride = ((size_t)w * bpp + 31) / 32 * 4;
  if (off > n || stride * h > n - off) return 0;
  uint32_t rm = 0x7C00, gm = 0x3E0, bm = 0x1F;
  if (bpp == 32) { rm = 0xFF0000; gm = 0xFF00; bm = 0xFF; }
  if (comp == 3) { rm = rd32(b + 54); gm = rd32(b + 58); bm = rd32(b + 62); }
  const unsigned char *pal = b + 14 + hdr;
  int ncol = bpp <= 8 ? (used ? (int)used : 1 << bpp) : 0;
  if (bpp <= 8 && (size_t)(pal - b) + 4 * (size_t)ncol > off) return 0;
  im->w = w; im->h = h; im->ppm = (int32_t)rd32(b + 38);
  if (im->ppm <= 0) im->ppm = 3780; /* no resolution recorded: 96 dpi, as GDI+ takes it */
  im->rgb = malloc((size_t)w * h * 3);
  for (int y = 0; y < h; y++) {
    const unsigned char *row = b + off + stride * (topdown ? y : h - 1 - y);
    unsigned char *o = im->rgb + (size_t)y * w * 3;
    for (int x = 0; x < w; x++, o += 3) {
      if (bpp <= 8) {
        int i = bpp == 8 ? row[x] : bpp == 4 ? row[x / 2] >> (x % 2 ? 0 : 4) & 15 : row[x / 8] >> (7 - x % 8) & 1;
        if (i >= ncol) i = 0;
        o[0] = pal[4 * i + 2]; o[1] = pal[4 * i + 1]; o[2] = pal[4 * i];
      } else if (bpp == 24) {
        o[0] = row[3 * x + 2]; o[1] = row[3 * x + 1]; o[2] = row[3 * x];
      } else {
        uint32_t px = bpp == 16 ? rd16(row + 2 * x) : rd32(row + 4 * x);
        o[0] = mask_value(px, rm); o[1] = mask_value(px, gm); o[2] = mask_value(px, bm);
      }
    }
  }
  return 1;
}
static int img_is_grey(const Img *im) {
  for (size_t i = 0; i < (size_t)im->w * im->h; i++)
    if (im->rgb[3 * i] != im->rgb[3 * i + 1] || im->rgb[3 * i] != im->rgb[3 * i + 2]) return 0;
  return 1;
}
static unsigned char *img_grey(const Img *im) {
  unsigned char *g = malloc((size_t)im->w * im->h);
  for (size_t i = 0; i < (size_t)im->w * im->h; i++)
    g[i] = (unsigned char)((299 * im->rgb[3 * i] + 587 * im->rgb[3 * i + 1] + 114 * im->rgb[3 * i + 2]) / 1000);
  return g;
}

typedef struct { unsigned char *p; size_t n, cap; } Buf;
static void buf_put(Buf *b, const void *d, size_t n) {
  if (b->n + n > b->cap) { b->cap = (b->n + n) * 2; b->p = realloc(b->p, b->cap); }
  memcpy(b->p + b->n, d, n); b->n += n;
}
static void put32(unsigned char *b, uint32_t v) { for (int i = 0; i < 4; i++) b[i] = v >> 8 * i; }

static void bmp_encode(const Img *im, int grey, Buf *out) {
  int bpp = grey ? 8 : 24, ncol = grey ? 256 : 0;
  size_t stride = ((size_t)im->w * bpp + 31) / 32 * 4, off = 54 + 4 * ncol;
  unsigned char h[54] = {'B', 'M'};
  put32(h + 2, (uint32_t)(off + stride * im->h)); put32(h + 10, (uint32_t)off);
  put32(h + 14, 40); put32(h + 18, im->w); put32(h + 22, im->h);
  h[26] = 1; h[28] = bpp; put32(h + 38, im->ppm); put32(h + 42, im->ppm); put32(h + 46, ncol);
  buf_put(out, h, 54);
  for (int i = 0; i < ncol; i++) { unsigned char e[4] = {i, i, i, 0}; buf_put(out, e, 4); }
  unsigned char *g = grey ? img_grey(im) : NULL, *row = calloc(stride, 1);
  for (int y = im->h - 1; y >= 0; y--) {
    for (int x = 0; x < im->w; x++) {
      const unsigned char *s = im->rgb + ((size_t)y * im->w + x) * 3;
      if (grey) row[x] = g[(size_t)y * im->w + x];
      else { row[3 * x] = s[2]; row[3 * x + 1] = s[1]; row[3 * x + 2] = s[0]; }
    }
    buf_put(out, row, stride);
  }
  free(g); free(row);
}
static void png_to_buf(png_structp png, png_bytep d, png_size_t n) { buf_put(png_get_io_ptr(png), d, n); }
static void png_encode(const Img *im, int grey, Buf *out) {
  /* grey goes out as a 256-entry grey palette, which GDI+ loads as 8bpp indexed */
  png_structp png = png_create_write_struct(PNG_LIBPNG_VER_STRING, NULL, NULL, NULL);
  png_infop info = png_create_info_struct(png);
  png_set_write_fn(png, out, png_to_buf, NULL);
  png_set_IHDR(png, info, im->w, im->h, 8, grey ? PNG_COLOR_TYPE_PALETTE : PNG_COLOR_TYPE_RGB,
               PNG_INTERLACE_NONE, PNG_COMPRESSION_TYPE_DEFAULT, PNG_FILTER_TYPE_DEFAULT);
  png_color pal[256];
  for (int i = 0; i < 256; i++) pal[i].red = pal[i].green = pal[i].blue = i;
  if (grey) png_set_PLTE(png, info, pal, 256);
  if (im->ppm > 0) png_set_pHYs(png, info, im->ppm, im->ppm, PNG_RESOLUTION_METER);
  png_write_info(png, info);
  unsigned char *g = grey ? img_grey(im) : NULL;
  for (int y = 0; y < im->h; y++)
    png_write_row(png, grey ? g + (size_t)y * im->w : im->rgb + (size_t)y * im->w * 3);
  png_write_end(png, NULL);
  png_destroy_write_struct(&png, &info);
  free(g);
}
static void jpeg_encode(const Img *im, int grey, Buf *out) {
  struct jpeg_compress_struct c; struct jpeg_error_mgr e;
  unsigned char *mem = NULL; unsigned long len = 0;
  c.err = jpeg_std_error(&e);
  jpeg_create_compress(&c);
  jpeg_mem_dest(&c, &mem, &len);
  c.image_width = im->w; c.image_height = im->h;
  c.input_components = grey ? 1 : 3; c.in_color_space = grey ? JCS_GRAYSCALE : JCS_RGB;
  jpeg_set_defaults(&c);
  jpeg_set_quality(&c, 90, TRUE);
  if (im->ppm > 0) { c.density_unit = 2; c.X_density = c.Y_density = (UINT16)((im->ppm + 50) / 100); }
  jpeg_start_compress(&c, TRUE);
  unsigned char *g = grey ? img_grey(im) : NULL;
  while (c.next_scanline < c.image_height) {
    JSAMPROW row = grey ? g + (size_t)c.next_scanline * im->w : im->rgb + (size_t)c.next_scanline * im->w * 3;
    jpeg_write_scanlines(&c, &row, 1);
  }
  jpeg_finish_compress(&c);
  jpeg_destroy_compress(&c);
  buf_put(out, mem, len);
  free(mem); free(g);
}

/* ---- MRZ: formats, ICAO 9303 check digits, fields ---- */
typedef struct { int line, start, len; } Range;
typedef struct { int type, line, pos; Range r[4]; } CheckDigit; /* type: QACheckDigitType */
typedef struct { int line, pos, len; } Field;
typedef struct {
  const char *name; int lines, len; char first; CheckDigit cd[5]; int ncd;
  Field number, nat, dob, sex, exp, names;
} Format;
static const Format formats[] = {
  {"TD3", 2, 44, 0, {{0, 2, 9, {{2, 0, 9}}}, {1, 2, 19, {{2, 13, 6}}}, {2, 2, 27, {{2, 21, 6}}},
    {3, 2, 42, {{2, 28, 14}}}, {4, 2, 43, {{2, 0, 10}, {2, 13, 7}, {2, 21, 22}}}}, 5,
   {2, 0, 9}, {2, 10, 3}, {2, 13, 6}, {2, 20, 1}, {2, 21, 6}, {1, 5, 39}},
  {"MRVA", 2, 44, 'V', {{0, 2, 9, {{2, 0, 9}}}, {1, 2, 19, {{2, 13, 6}}}, {2, 2, 27, {{2, 21, 6}}}}, 3,
   {2, 0, 9}, {2, 10, 3}, {2, 13, 6}, {2, 20, 1}, {2, 21, 6}, {1, 5, 39}},
  {"TD2", 2, 36, 0, {{0, 2, 9, {{2, 0, 9}}}, {1, 2, 19, {{2, 13, 6}}}, {2, 2, 27, {{2, 21, 6}}},
    {4, 2, 35, {{2, 0, 10}, {2, 13, 7}, {2, 21, 14}}}}, 4,
   {2, 0, 9}, {2, 10, 3}, {2, 13, 6}, {2, 20, 1}, {2, 21, 6}, {1, 5, 31}},
  {"MRVB", 2, 36, 'V', {{0, 2, 9, {{2, 0, 9}}}, {1, 2, 19, {{2, 13, 6}}}, {2, 2, 27, {{2, 21, 6}}}}, 3,
   {2, 0, 9}, {2, 10, 3}, {2, 13, 6}, {2, 20, 1}, {2, 21, 6}, {1, 5, 31}},
  {"TD1", 3, 30, 0, {{0, 1, 14, {{1, 5, 9}}}, {1, 2, 6, {{2, 0, 6}}}, {2, 2, 14, {{2, 8, 6}}},
    {4, 2, 29, {{1, 5, 25}, {2, 0, 7}, {2, 8, 7}, {2, 18, 11}}}}, 4,
   {1, 5, 9}, {2, 15, 3}, {2, 0, 6}, {2, 7, 1}, {2, 8, 6}, {3, 0, 30}},
};
static const Format *detect_format(char lines[][MAX_CODELINE_LENGTH + 1], int n) {
  for (size_t f = 0; f < sizeof formats / sizeof *formats; f++) {
    const Format *F = &formats[f];
    if (n != F->lines) continue;
    int ok = 1;
    for (int i = 0; i < n; i++) ok &= (int)strlen(lines[i]) == F->len;
    if (ok && (!F->first || lines[0][0] == F->first)) {
      if (!F->first && f + 1 < sizeof formats / sizeof *formats && formats[f + 1].first &&
          lines[0][0] == formats[f + 1].first) continue; /* a visa line of the same size */
      return F;
    }
  }
  return NULL;
}
static int cd_value(char c) { return c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : 0; }
static int check_digit(char lines[][MAX_CODELINE_LENGTH + 1], const CheckDigit *cd) {
  static const int weight[3] = {7, 3, 1};
  int sum = 0, k = 0;
  for (int r = 0; r < 4 && cd->r[r].len; r++)
    for (int i = 0; i < cd->r[r].len; i++, k++)
      sum += cd_value(lines[cd->r[r].line - 1][cd->r[r].start + i]) * weight[k % 3];
  return sum % 10;
}
static char *field(char lines[][MAX_CODELINE_LENGTH + 1], Field f) {
  char *s = calloc(f.len + 1, 1);
  memcpy(s, lines[f.line - 1] + f.pos, f.len);
  for (int i = f.len - 1; i >= 0 && s[i] == '<'; i--) s[i] = 0;
  for (char *c = s; *c; c++) if (*c == '<') *c = ' ';
  return s;
}

/* ---- the codelines' position on the image: bands of dark rows, the last ones on the page ---- */
typedef struct { int top, bottom, left, right; float skew, stroke; } Band;
static int find_bands(const unsigned char *g, int w, int h, Band *out, int want) {
  int n = 0, start = -1;
  Band *all = malloc(sizeof(Band) * (h / 2 + 1));
  for (int y = 0; y <= h; y++) {
    int dark = 0;
    for (int x = 0; y < h && x < w && !dark; x++) dark = g[(size_t)y * w + x] < 128;
    if (dark && start < 0) start = y;
    if (!dark && start >= 0) { all[n].top = start; all[n].bottom = y - 1; n++; start = -1; }
  }
  int first = n > want ? n - want : 0;
  for (int i = first; i < n; i++) {
    Band *b = &all[i];
    long count = 0, runs = 0; double sx = 0, sy = 0, sxx = 0, sxy = 0; int cols = 0;
    b->left = w; b->right = -1;
    for (int x = 0; x < w; x++) {
      long cnt = 0; double ysum = 0;
      for (int y = b->top; y <= b->bottom; y++)
        if (g[(size_t)y * w + x] < 128) { cnt++; ysum += y; }
      if (!cnt) continue;
      if (x < b->left) b->left = x;
      b->right = x;
      double cy = ysum / cnt; sx += x; sy += cy; sxx += (double)x * x; sxy += x * cy; cols++;
    }
    for (int y = b->top; y <= b->bottom; y++)
      for (int x = 0; x < w; x++)
        if (g[(size_t)y * w + x] < 128) { count++; if (x == 0 || g[(size_t)y * w + x - 1] >= 128) runs++; }
    double den = cols * sxx - sx * sx;
    b->skew = den > 0 ? (float)(atan((cols * sxy - sx * sy) / den) * 180 / M_PI) : 0;
    b->stroke = runs ? (float)count / runs : 0;
  }
  memcpy(out, all + first, sizeof(Band) * (n - first));
  free(all);
  return n - first;
}

/* ---- the QA read of the document folder ---- */
static int load_image(const char *name, Img *im) {
  char path[4200]; size_t len; int err;
  snprintf(path, sizeof path, "%s/%s", S.docdir, name);
  unsigned char *b = read_all(path, &len, &err);
  if (!b) return 0;
  int ok = bmp_decode(b, len, im);
  free(b);
  if (!ok) { snprintf(path, sizeof path, "%s: not a BMP image this reader can read", name); send_error(ERROR_IMAGE_WRONG_FORMAT, path); }
  return ok;
}
static void send_line_int(int type, int line, int32_t v) {
  MRZCodelineData d = {line, &v}; send_data(type, sizeof d, &d);
}
static void send_line_float(int type, int line, float v) {
  MRZCodelineData d = {line, &v}; send_data(type, sizeof d, &d);
}
static void do_read(int expected) {
  static const char *img_files[3] = {"vis.bmp", "ir.bmp", "uv.bmp"};
  static const int img_types[3] = {DT_IMAGE_VIS, DT_IMAGE_IR, DT_IMAGE_UV};
  static const int img_tests[3] = {TID_IMAGE_VISIBLE, TID_IMAGE_IR, TID_IMAGE_UV};
  static const char *img_names[3] = {"Visible image present", "IR image present", "UV image present"};
  Img im[3] = {{0}}; int have[3];
  char lines[MAX_LINES][MAX_CODELINE_LENGTH + 1]; int nlines = 0;

  send_event(EV_DOC_ON_WINDOW);
  send_event(EV_DOC_READ_START);
  send_progress(0);
  for (int i = 0; i < 3; i++) { have[i] = load_image(img_files[i], &im[i]); send_progress(20.0f * (i + 1)); }
  char path[4200]; size_t len; int err;
  snprintf(path, sizeof path, "%s/codeline.txt", S.docdir);
  char *text = (char *)read_all(path, &len, &err);
  for (char *l = text ? strtok(text, "\r\n") : NULL; l && nlines < MAX_LINES; l = strtok(NULL, "\r\n")) {
    while (*l == ' ') l++;
    size_t n = strlen(l);
    while (n && l[n - 1] == ' ') n--;
    if (!n) continue;
    if (n > MAX_CODELINE_LENGTH) n = MAX_CODELINE_LENGTH;
    memcpy(lines[nlines], l, n); lines[nlines++][n] = 0;
  }
  free(text);
  send_progress(80);
  const Img *mrz_img = have[1] ? &im[1] : have[0] ? &im[0] : NULL; /* the MRZ is read in IR */
  Band bands[MAX_LINES] = {{0}}; int nb = 0;
  unsigned char *g = NULL;
  if (mrz_img) { g = img_grey(mrz_img); nb = find_bands(g, mrz_img->w, mrz_img->h, bands, nlines); }
  send_progress(100);
  send_event(EV_DOC_READ_END);
  send_event(EV_DOC_DATA_RESULTS_START);

  const Format *F = detect_format(lines, nlines);
  const DocType *match = NULL;
  for (int i = 0; F && i < S.ntypes && !match; i++)
    if (!strcmp(S.types[i].format, F->name) && (!expected || S.types[i].id == expected)) match = &S.types[i];
  if (match) {
    TravelDocType t = {match->id, bstr_new(match->name)};
    send_data(DT_TRAVEL_DOC_TYPE, sizeof t, &t);
    bstr_free(t.puDocName);
  } else {
    snprintf(path, sizeof path, "no document type for codeline format %s", F ? F->name : "(unknown)");
    send_error(ERROR_DOC_TYPE_NOT_FOUND, path);
  }
  for (int i = 0; i < 3; i++) {
    if (!have[i]) continue;
    Buf b = {0};
    bmp_encode(&im[i], 1, &b); /* the scanner delivers 8-bit grey */
    send_data(img_types[i], (int32_t)b.n, b.p);
    free(b.p);
  }
  if (mrz_img) {
    if (nb) send_float(DT_MRZ_Y_OFFSET, (float)bands[0].top);
    send_float(DT_MRZ_PIXEL_SIZE, 1e6f / mrz_img->ppm);
  }
  send_int(DT_MRZ_CODELINE_COUNT, nlines);
  for (int i = 0; i < nlines; i++) {
    int ln = i + 1, bad = 0, broken = 0, n = (int)strlen(lines[i]);
    uint16_t ocr[MAX_CODELINE_LENGTH] = {0}; int32_t scores[MAX_CODELINE_LENGTH] = {0};
    for (int k = 0; k < n; k++) {
      char c = lines[i][k];
      int valid = (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '<';
      ocr[k] = (unsigned char)c;
      if (c == '?') broken++; else if (!valid) bad++;
      scores[k] = valid ? 100 : c == '?' ? 0 : 50;
    }
    /* bands pair with the last lines; a line without one (no image, no dark band) has no
       position figures */
    int bi = i - (nlines - nb);
    Band b = bi >= 0 ? bands[bi] : (Band){0};
    MRZCodelineData d;
    send_line_int(DT_CHAR_COUNT, ln, n);
    if (bi >= 0) {
      send_line_float(DT_TOP, ln, (float)b.top);
      send_line_float(DT_BOTTOM, ln, (float)b.bottom);
      send_line_float(DT_LEFT, ln, (float)b.left);
      send_line_float(DT_RIGHT, ln, (float)b.right);
      send_line_float(DT_SKEW, ln, b.skew);
    }
    d = (MRZCodelineData){ln, ocr}; send_data(DT_OCR_RESULTS, sizeof d, &d);
    d = (MRZCodelineData){ln, scores}; send_data(DT_OCR_SCORES, sizeof d, &d);
    if (bi >= 0) send_line_float(DT_AVE_STROKE_WIDTH, ln, b.stroke);
    send_line_int(DT_BAD_CHAR_COUNT, ln, bad);
    send_line_int(DT_BROKEN_CHAR_COUNT, ln, broken);
    if (bi >= 0) {
      send_line_float(DT_CHAR_HEIGHT, ln, (float)(b.bottom - b.top + 1));
      send_line_float(DT_WIDTH, ln, (float)(b.right - b.left + 1));
      send_line_float(DT_MIDDLE, ln, (b.top + b.bottom) / 2.0f);
      send_line_float(DT_GAP_BELOW, ln, (float)(bi + 1 < nb ? bands[bi + 1].top - b.bottom - 1 : mrz_img->h - 1 - b.bottom));
    }
  }
  free(g);

  CodelineTestResult cr[5]; int ncd = F ? F->ncd : 0, all_pass = ncd > 0;
  for (int i = 0; i < ncd; i++) {
    const CheckDigit *cd = &F->cd[i];
    char got = lines[cd->line - 1][cd->pos];
    int pass = (got == '<' || (got >= '0' && got <= '9')) && (got == '<' ? 0 : got - '0') == check_digit(lines, cd);
    cr[i] = (CodelineTestResult){TID_MRZ_VALID_CHECK_DIGITS, pass ? RESULT_PASS : RESULT_FAIL, cd->line};
    all_pass &= pass;
  }
  unsigned char valid = all_pass && match;
  send_data(DT_MRZ_CHECKDIGITS_VALIDATE, 1, &valid);
  send_int(DT_CODELINE_TEST_RESULT_COUNT, ncd);
  for (int i = 0; i < ncd; i++) send_data(DT_CODELINE_TEST_RESULT, sizeof cr[i], &cr[i]);
  send_int(DT_TEST_RESULT_COUNT, 3);
  for (int i = 0; i < 3; i++) {
    TestResult t = {img_tests[i], bstr_new("Images"), bstr_new(img_names[i]), have[i] ? RESULT_PASS : RESULT_FAIL};
    send_data(DT_TEST_RESULT, sizeof t, &t);
    bstr_free(t.puTestGroupName); bstr_free(t.puName);
  }
  if (F) {
    char *cl[MAX_LINES], mrz[MAX_LINES * (MAX_CODELINE_LENGTH + 1)] = "";
    for (int i = 0; i < nlines; i++) { cl[i] = lines[i]; strcat(mrz, lines[i]); }
    char *names = field(lines, F->names), *sep = strstr(names, "  ");
    if (sep) *sep = 0;
    DecodedDG1Data d = {field(lines, (Field){1, 0, 2}), field(lines, F->nat), strdup(names),
      strdup(sep ? sep + 2 : ""), field(lines, F->number), field(lines, F->sex), field(lines, F->dob),
      field(lines, F->exp), cl, nlines, mrz, field(lines, (Field){1, 2, 3})};
    send_data(DT_DECODED_DG1, sizeof d, &d);
    char **s[] = {&d.puType, &d.puNationality, &d.puLastName, &d.puFirstName, &d.puPassportNumber,
                  &d.puGender, &d.puDateOfBirth, &d.puDateOfExpiry, &d.puIssuingState};
    for (size_t i = 0; i < sizeof s / sizeof *s; i++) free(*s[i]);
    free(names);
  }
  audit_line("document read: format %s, type %s, %d codeline(s), check digits %s, images vis=%d ir=%d uv=%d",
             F ? F->name : "unknown", match ? match->name : "none", nlines, all_pass ? "valid" : "invalid",
             have[0], have[1], have[2]);
  send_event(EV_DOC_DATA_RESULTS_END);
  for (int i = 0; i < 3; i++) free(im[i].rgb);
}

/* ---- the library's thread: watches the document folder, sends events and data ---- */
static int doc_sig(Sig *s) {
  int present = 0; char path[4200]; struct stat st;
  memset(s, 0, sizeof *s);
  for (int i = 0; i < 4; i++) {
    snprintf(path, sizeof path, "%s/%s", S.docdir, doc_files[i]);
    if (stat(path, &st) || !S_ISREG(st.st_mode)) continue;
    present = 1;
    s->v[i][0] = st.st_size + 1; s->v[i][1] = st.st_mtim.tv_sec; s->v[i][2] = st.st_mtim.tv_nsec;
  }
  return present;
}
static void *worker(void *arg) {
  Sig last = {0}, sig; int was_present = 0;
  (void)arg;
  pthread_mutex_lock(&S.mtx);
  while (!S.stop) {
    if (S.init_events) {
      S.init_events = 0;
      pthread_mutex_unlock(&S.mtx);
      for (int ev = EV_LOAD_DOCS_CONFIG; ev <= EV_INIT_COMPLETE; ev++) send_event(ev);
      send_event(EV_READY_FOR_COMMAND);
      pthread_mutex_lock(&S.mtx);
    }
    if (S.want_list) {
      S.want_list = 0;
      pthread_mutex_unlock(&S.mtx);
      send_event(EV_DOC_TYPES_LIST_START);
      send_int(DT_TRAVEL_DOC_TYPE_COUNT, S.ntypes);
      for (int i = 0; i < S.ntypes; i++) {
        TravelDocType t = {S.types[i].id, bstr_new(S.types[i].name)};
        send_data(DT_TRAVEL_DOC_TYPE, sizeof t, &t);
        bstr_free(t.puDocName);
      }
      send_event(EV_DOC_TYPES_LIST_END);
      pthread_mutex_lock(&S.mtx);
    }
    int present = doc_sig(&sig), stable = !memcmp(&sig, &last, sizeof sig);
    last = sig;
    if (was_present && !present) {
      memset(&S.read_sig, 0, sizeof(Sig)); memset(&S.held_sig, 0, sizeof(Sig)); S.read_done = 0;
      pthread_mutex_unlock(&S.mtx);
      send_event(EV_DOC_OFF_WINDOW);
      pthread_mutex_lock(&S.mtx);
    }
    was_present = present;
    /* QA mode reads a document once it lies still, once per placement; a failed QA result
       holds that placement back even when QA is asked again */
    int go = present && (S.want_read ||
               (S.qa_mode && stable && memcmp(&sig, &S.read_sig, sizeof sig) && memcmp(&sig, &S.held_sig, sizeof sig)));
    S.want_read = 0;
    if (go) {
      S.read_sig = sig; S.read_done = 1;
      int expected = S.qa_doctype;
      pthread_mutex_unlock(&S.mtx);
      do_read(expected);
      pthread_mutex_lock(&S.mtx);
      continue;
    }
    struct timespec until; clock_gettime(CLOCK_REALTIME, &until);
    until.tv_nsec += 30 * 1000000;
    if (until.tv_nsec >= 1000000000) { until.tv_sec++; until.tv_nsec -= 1000000000; }
    pthread_cond_timedwait(&S.cv, &S.mtx, &until);
  }
  pthread_mutex_unlock(&S.mtx);
  return NULL;
}

/* ---- exported entry points ---- */
API int RTQAHL_NBM_Initialise(const char *types_path, DataCb data, EventCb event, ErrorCb error,
                              ProgressCb progress, void *param) {
  pthread_mutex_lock(&S.mtx);
  if (S.initialised) { pthread_mutex_unlock(&S.mtx); return ERROR_ALREADY_INITIALISED; }
  int rc = NO_ERROR_OCCURRED;
  if (types_path) {
    size_t len; unsigned char *text = read_all(types_path, &len, &rc);
    if (text) { rc = strlen((char *)text) == len ? parse_types((char *)text, &S.types, &S.ntypes) : ERROR_INVALID_CONFIG_FILE_FORMAT; free(text); }
  } else {
    S.ntypes = sizeof builtin_types / sizeof *builtin_types;
    S.types = malloc(sizeof builtin_types); memcpy(S.types, builtin_types, sizeof builtin_types);
  }
  if (rc != NO_ERROR_OCCURRED) {
    pthread_mutex_unlock(&S.mtx);
    log_line(L_ERROR, "Initialise: document types file %s: error %d", types_path, rc);
    return rc;
  }
  const char *dir = getenv("RTQA_DOCUMENT_DIR");
  snprintf(S.docdir, sizeof S.docdir, "%s", dir && *dir ? dir : "document");
  S.data = data; S.event = event; S.error = error; S.progress = progress; S.param = param;
  S.stop = 0; S.init_events = 1; S.want_list = S.want_read = S.qa_mode = S.qa_doctype = S.read_done = 0;
  memset(&S.read_sig, 0, sizeof(Sig)); memset(&S.held_sig, 0, sizeof(Sig));
  if (pthread_create(&S.thread, NULL, worker, NULL)) {
    free(S.types); S.types = NULL;
    pthread_mutex_unlock(&S.mtx);
    return ERROR_INITIALISATION_FAILED;
  }
  S.initialised = 1;
  pthread_mutex_unlock(&S.mtx);
  log_line(L_INFO, "Initialise: %d document type(s) from %s, document folder %s", S.ntypes,
           types_path ? types_path : "the built-in list", S.docdir);
  return NO_ERROR_OCCURRED;
}

API int RTQAHL_Terminate(void) {
  pthread_mutex_lock(&S.mtx);
  if (!S.initialised) { pthread_mutex_unlock(&S.mtx); return ERROR_NOT_INITIALISED; }
  S.stop = 1; S.initialised = 0;
  pthread_cond_signal(&S.cv);
  pthread_mutex_unlock(&S.mtx);
  if (pthread_equal(pthread_self(), S.thread)) pthread_detach(S.thread); /* from a callback */
  else { pthread_join(S.thread, NULL); free(S.types); S.types = NULL; S.ntypes = 0; }
  log_line(L_INFO, "Terminate");
  return NO_ERROR_OCCURRED;
}

/* runs body with the lock held when initialised, else returns ERROR_NOT_INITIALISED */
#define WHEN_INITIALISED(name, body) do { int rc_ = NO_ERROR_OCCURRED; \
    pthread_mutex_lock(&S.mtx); \
    if (!S.initialised) rc_ = ERROR_NOT_INITIALISED; else { body } \
    pthread_cond_signal(&S.cv); pthread_mutex_unlock(&S.mtx); \
    log_line(rc_ ? L_WARNING : L_DEBUG, "%s: %d", name, rc_); return rc_; } while (0)

API int RTQAHL_NBM_RequestTravelDocList(void) {
  WHEN_INITIALISED("RequestTravelDocList", S.want_list = 1;);
}
API int RTQAHL_NBM_QADocumentsPlacedOnScanner(int doc_type) {
  WHEN_INITIALISED("QADocumentsPlacedOnScanner", {
    int known = !doc_type;
    for (int i = 0; i < S.ntypes; i++) known |= S.types[i].id == doc_type;
    if (!known) rc_ = ERROR_PARAMETER_INVALID;
    else { S.qa_mode = 1; S.qa_doctype = doc_type; memset(&S.read_sig, 0, sizeof(Sig)); }
  });
}
API int RTQAHL_NBM_IgnoreDocumentsPlacedOnScanner(void) {
  WHEN_INITIALISED("IgnoreDocumentsPlacedOnScanner", S.qa_mode = 0;);
}
API int RTQAHL_NBM_SetDocumentQAResult(int pass) {
  WHEN_INITIALISED("SetDocumentQAResult", {
    if (!S.read_done) rc_ = ERROR_QA_RESULT_SET_AT_INCORRECT_TIME;
    else {
      S.read_done = 0;
      if (pass) memset(&S.held_sig, 0, sizeof(Sig)); else S.held_sig = S.read_sig;
      audit_line("QA result: %s", pass ? "pass" : "fail");
    }
  });
}
API int RTQAHL_NBM_ForceRead(void) {
  WHEN_INITIALISED("ForceRead", {
    Sig s;
    if (!doc_sig(&s)) rc_ = ERROR_NO_DOC_ON_WINDOW; else S.want_read = 1;
  });
}
API int RTQAHL_NBM_ChangeCallbacks(DataCb data, EventCb event, ErrorCb error, ProgressCb progress, void *param) {
  WHEN_INITIALISED("ChangeCallbacks",
    S.data = data; S.event = event; S.error = error; S.progress = progress; S.param = param;);
}

static int set_log(char **slot, unsigned char enabled, const char *file) {
  pthread_mutex_lock(&log_mtx);
  free(*slot);
  *slot = enabled && file ? strdup(file) : NULL;
  pthread_mutex_unlock(&log_mtx);
  return NO_ERROR_OCCURRED;
}
API int RTQAHL_EnableLogging(unsigned char enabled, int level, int mask, const char *file) {
  (void)mask; /* one logger here: the mask selects nothing */
  if (!enabled) log_line(L_INFO, "logging disabled");
  log_level = level;
  set_log(&log_file, enabled, file);
  log_line(L_INFO, "logging enabled at level %d", level);
  return NO_ERROR_OCCURRED;
}
API int RTQAHL_EnableAuditLogging(unsigned char enabled, const char *file) {
  return set_log(&audit_file, enabled, file);
}

API int RTQAHL_GetErrorMessage(int code, char *buf, int *len) {
  for (size_t i = 0; i < sizeof error_texts / sizeof *error_texts; i++) {
    if (error_texts[i].code != code) continue;
    int need = (int)strlen(error_texts[i].text);
    if (!buf || *len < need) { *len = need; return ERROR_STRING_BUFFER_TOO_SMALL; }
    memcpy(buf, error_texts[i].text, need + 1);
    *len = need;
    return NO_ERROR_OCCURRED;
  }
  return ERROR_UNKNOWN_ERROR_CODE;
}

API int RTQAHL_ImageConvertFormat(int format, const unsigned char *in, int in_len, unsigned char *out, int *out_len) {
  Img im;
  if (format < IF_GDIPLUSBITMAP || format > IF_BMP) return ERROR_PARAMETER_INVALID;
  if (!in || in_len <= 0 || !bmp_decode(in, (size_t)in_len, &im)) return ERROR_UNKNOWN_DATA_FORMAT;
  Buf b = {0};
  int grey = img_is_grey(&im);
  if (format == IF_JPEG) jpeg_encode(&im, grey, &b);
  else if (format == IF_PNG) png_encode(&im, grey, &b);
  else bmp_encode(&im, format == IF_BMP && grey, &b); /* a GDI+ bitmap is 24-bit RGB */
  free(im.rgb);
  int rc = NO_ERROR_OCCURRED;
  if (out && *out_len < (int)b.n) rc = ERROR_DATA_BUFFER_TOO_SMALL;
  else if (out) memcpy(out, b.p, b.n);
  *out_len = (int)b.n;
  free(b.p);
  log_line(L_DEBUG, "ImageConvertFormat %d: %d bytes in, %d bytes out, %d", format, in_len, *out_len, rc);
  return rc;
}
