/* Stand-in for Kvaser's native kvmlib and the Memorator device with its memory card, written
   from the callers in src/KvmlibNative.cs. One handle is one open disk: a plain text file,
   one record a line, fields split by one space (see README.md). Every call reads the file anew,
   and a call that changes the disk writes it at once. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { OK = 0, ERR_PARAM = -3, END = -12, ERR_FILE_ERROR = -23, ERR_FILE_SYSTEM_CORRUPT = -28,
       ERR_FILE_NOT_FOUND = -33, ERR_NOT_FORMATTED = -34 };
enum { BAD, KMF, RTC, CONFIG, DBASE, CLOCK, MSG, TRIGGER, VERSION };
#define EVENTS (1 << CLOCK | 1 << MSG | 1 << TRIGGER | 1 << VERSION)

static const char *names[] = { "", "KMF", "RTC", "CONFIG", "DBASE", "CLOCK", "MSG", "TRIGGER", "VERSION" };
static const int fields[] = { 0, 4, 2, 2, 3, 3, 7, 6, 9 };

typedef struct { char *path; int next; } Disk;

/* One event, shared field for field with KvmlibNative.kvmLogEvent. */
typedef struct {
  long long timeStamp;
  int type, id, channel, dlc, flags, calendarTime, trigType, preTrigger, postTrigger, trigMask;
  unsigned lioMajor, lioMinor, fwMajor, fwMinor, fwBuild, serialNumber, eanHi, eanLo;
  unsigned char data[64];
} Event;

/* The record a line holds, or BAD for an unknown one or one with the wrong number of fields. */
static int kind(const char *line)
{
  int n = 1, k;
  for (const char *c = line; *c; c++) n += *c == ' ';
  for (k = KMF; k <= VERSION; k++) {
    size_t len = strlen(names[k]);
    if (!strncmp(line, names[k], len) && line[len] == ' ' && n == fields[k]) return k;
  }
  return BAD;
}

/* The whole file with a NUL after it, or NULL when it cannot be read. */
static char *load(const char *path, long *size)
{
  FILE *f = fopen(path, "rb");
  if (!f) return NULL;
  fseek(f, 0, SEEK_END);
  long n = ftell(f);
  char *s = calloc(n + 1, 1);
  rewind(f);
  n = fread(s, 1, n, f);
  fclose(f);
  if (size) *size = n;
  return s;
}

/* The nth line (from 0) of s whose record is one of want, or NULL. */
static char *find(char *s, int want, int nth)
{
  for (char *l = s ? strtok(s, "\n") : NULL; l; l = strtok(NULL, "\n"))
    if ((want >> kind(l) & 1) && nth-- == 0) return l;
  return NULL;
}

static void hex(char *out, const unsigned char *in, long n)
{
  for (long i = 0; i < n; i++) sprintf(out + 2 * i, "%02x", in[i]);
  out[2 * n] = 0;
}

/* Decodes at most max bytes of h into out (which may be h itself); returns how many. */
static int unhex(const char *h, unsigned char *out, int max)
{
  int i = 0;
  while (i < max && h[2 * i] && sscanf(h + 2 * i, "%2hhx", out + i) == 1) i++;
  return i;
}

/* Writes the disk again without the records in drop (-1: every line), then line if any. */
static int rewrite(Disk *d, int drop, const char *line)
{
  if (!d) return ERR_PARAM;
  char *s = load(d->path, NULL);
  FILE *f = fopen(d->path, "w");
  if (!f) { free(s); return ERR_FILE_ERROR; }
  for (char *l = s ? strtok(s, "\n") : NULL; l; l = strtok(NULL, "\n"))
    if (!(drop >> kind(l) & 1)) fprintf(f, "%s\n", l);
  if (line) fprintf(f, "%s\n", line);
  fclose(f);
  free(s);
  return OK;
}

/* OK when the first line is a KMF record and, with all set, every line is a record. */
static int check(Disk *d, int all)
{
  if (!d) return ERR_PARAM;
  char *s = load(d->path, NULL), *l = s ? strtok(s, "\n") : NULL;
  int status = l && kind(l) == KMF ? OK : ERR_NOT_FORMATTED;
  for (; l && all && status == OK; l = strtok(NULL, "\n"))
    if (kind(l) == BAD) status = ERR_FILE_SYSTEM_CORRUPT;
  free(s);
  return status;
}

int kvmInitialize(void) { return OK; }

void *kvmKmfOpen(const char *filename, int *status, int deviceType)
{
  Disk *d = NULL;
  FILE *f = fopen(filename, "r");
  *status = f ? OK : ERR_FILE_NOT_FOUND;
  if (f) fclose(f), d = calloc(1, sizeof *d), d->path = strdup(filename);
  return d;
}

int kvmClose(Disk *d)
{
  if (!d) return ERR_PARAM;
  free(d->path);
  free(d);
  return OK;
}

int kvmDeviceMountKmf(Disk *d) { return check(d, 0); }

int kvmKmfValidate(Disk *d) { return check(d, 1); }

int kvmDeviceFormatDisk(Disk *d, int fs, unsigned reserveSpace, unsigned dbaseSpace)
{
  char line[48];
  if (fs != 0 && fs != 1) return ERR_PARAM;
  sprintf(line, "KMF %d %u %u", fs, reserveSpace, dbaseSpace);
  return rewrite(d, -1, line);
}

int kvmDeviceFlashLeds(Disk *d) { return d ? OK : ERR_PARAM; }

int kvmDeviceSetRTC(Disk *d, unsigned t)
{
  char line[16];
  sprintf(line, "RTC %u", t);
  return rewrite(d, 1 << RTC, line);
}

int kvmLogFileReadEvent(Disk *d, Event *e)
{
  if (!d) return ERR_PARAM;
  char *s = load(d->path, NULL), *l = find(s, EVENTS, d->next);
  memset(e, 0, sizeof *e);
  if (l) {
    int k = kind(l);
    e->type = k - DBASE;
    d->next++;
    if (k == MSG) {
      sscanf(l, "MSG %lld %d %d %d %d", &e->timeStamp, &e->channel, &e->id, &e->flags, &e->dlc);
      e->dlc = unhex(strrchr(l, ' ') + 1, e->data, e->dlc < 64 ? e->dlc : 64);
    } else if (k == CLOCK)
      sscanf(l, "CLOCK %lld %d", &e->timeStamp, &e->calendarTime);
    else if (k == TRIGGER)
      sscanf(l, "TRIGGER %lld %d %d %d %d", &e->timeStamp, &e->trigType, &e->preTrigger, &e->postTrigger, &e->trigMask);
    else
      sscanf(l, "VERSION %u %u %u %u %u %u %u %u", &e->lioMajor, &e->lioMinor, &e->fwMajor, &e->fwMinor,
             &e->fwBuild, &e->serialNumber, &e->eanHi, &e->eanLo);
  }
  free(s);
  return l ? OK : END;
}

void kvmLogFileDismount(Disk *d)
{
  if (d) d->next = 0;
}

int kvmLogFileDeleteAll(Disk *d) { return rewrite(d, EVENTS, NULL); }

int kvmKmfReadConfig(Disk *d, unsigned char *buf, unsigned buflen, unsigned *actualLen)
{
  *actualLen = 0;
  if (!d) return ERR_PARAM;
  char *s = load(d->path, NULL), *l = find(s, 1 << CONFIG, 0);
  if (l) *actualLen = strlen(l += 7) / 2, unhex(l, buf, buflen);
  free(s);
  return OK;
}

int kvmKmfWriteConfig(Disk *d, const unsigned char *buf, unsigned buflen)
{
  char *line = malloc(2 * buflen + 8);
  hex(strcpy(line, "CONFIG ") + 7, buf, buflen);
  int status = rewrite(d, 1 << CONFIG, line);
  free(line);
  return status;
}

int kvmKmfPutDbaseFile(Disk *d, const char *filename)
{
  long n;
  char *s = load(filename, &n), *name = strrchr(filename, '/'), *line;
  if (!s) return ERR_FILE_NOT_FOUND;
  name = name ? name + 1 : (char *)filename;
  line = malloc(strlen(name) + 2 * n + 8);
  hex(line + sprintf(line, "DBASE %s ", name), (unsigned char *)s, n);
  int status = rewrite(d, 1 << DBASE, line);
  free(line);
  free(s);
  return status;
}

int kvmKmfGetDbaseFile(Disk *d, const char *path, char *filenamebuf, int buflen)
{
  if (!d) return ERR_PARAM;
  char *s = load(d->path, NULL), *l = find(s, 1 << DBASE, 0), *bytes, *file;
  int status = l ? OK : ERR_FILE_NOT_FOUND;
  if (l) {
    bytes = strchr(l + 6, ' ');
    *bytes++ = 0;
    file = malloc(strlen(path) + strlen(l + 6) + 2);
    sprintf(file, "%s/%s", path, l + 6);
    FILE *f = fopen(file, "wb");
    if (f) fwrite(bytes, 1, unhex(bytes, (unsigned char *)bytes, strlen(bytes) / 2), f), fclose(f);
    else status = ERR_FILE_ERROR;
    snprintf(filenamebuf, buflen, "%s", l + 6);
    free(file);
  }
  free(s);
  return status;
}

int kvmKmfEraseDbaseFile(Disk *d) { return rewrite(d, 1 << DBASE, NULL); }

void *kvmKmeOpenFile(const char *filename, int *status, int fileType)
{
  int known = fileType >= 0 && fileType <= 3;
  FILE *f = known ? fopen(filename, "rb") : NULL;
  *status = !known ? ERR_PARAM : f ? OK : ERR_FILE_NOT_FOUND;
  return f;
}

int kvmKmeCloseFile(FILE *f) { return f ? (fclose(f), OK) : ERR_PARAM; }
