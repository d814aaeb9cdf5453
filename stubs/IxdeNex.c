/* Stand-in for the native data-set library IxdeNex, which can't be had here: plain C doing the work on plain files.
   A data set is a folder, one item a text file (a missing item reads as empty or 0):
     date, centroid (0 or 1), masses (number of masses), software, firmware, hardware, instrument (instrument ID),
     method.xml, experiment.xml, icpms-experiment.xml, icpms-settings.xml, scanmode, log (experiment log),
     spectra (a line a spectrum: retention time and TIC), segments (a line a segment: its start time),
     segment<i>.ion.xml and segment<i>.tune.xml (ion source optimization and tune parameters of segment i),
     channel<id> (a scalar channel: its name, the number of attributes, a line "name value" each, then a line
     "time value" a sample), and aux/<file> (auxiliary files; the type is the file's extension).
   A .datx file packs all of a data set's items into one: per item its name, a line, its length, a line, its text.
   Text crosses as UTF-16; returned text stays in a buffer of the calling thread until that thread's next call. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <uchar.h>
#include <unistd.h>

enum { IX_OK = 0, IX_WRITE_FAILED = 2, IX_CREATE_DATX = 4, IX_OPEN_DATX = 5, IX_NO_CHANNEL = 6, IX_NULL = 9,
	IX_PARSING = 10, IX_RANGE = 12, IX_NO_SPECTRA = 13 };

typedef struct Item { char *name, *text; } Item;
typedef struct DataReader {
	int n, ns, valid, delta;
	Item *it;
	double *rt, *tic, mean, threshold, minWidth, noise;
} DataReader;
typedef struct DataWriter { char *path; } DataWriter;

static char *utf8(const char16_t *s)
{
	size_t n = 0;
	while (s && s[n]) n++;
	char *d = malloc(3 * n + 1), *p = d;
	for (size_t i = 0; i < n; i++) {
		unsigned c = s[i];
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 63); }
		else { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
	}
	*p = 0;
	return d;
}

/* own: a malloc'ed copy for the caller to free, else the calling thread's buffer */
static char16_t *utf16(const char *s, int own)
{
	static __thread char16_t *buf;
	static __thread size_t cap;
	const unsigned char *q = (const unsigned char *) (s ? s : "");
	size_t n = strlen((const char *) q) + 1;
	if (!own && n > cap) buf = realloc(buf, 2 * (cap = n));
	char16_t *d = own ? malloc(2 * n) : buf, *p = d;
	while (*q) {
		unsigned c = *q++;
		if (c >= 0xE0 && q[0] && q[1]) { c = (c & 15) << 12 | (q[0] & 63) << 6 | (q[1] & 63); q += 2; }
		else if (c >= 0xC0 && *q) c = (c & 31) << 6 | (*q++ & 63);
		*p++ = c;
	}
	*p = 0;
	return d;
}

static char *slurp(const char *path, size_t *len)
{
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	rewind(f);
	char *s = malloc(n + 1);
	n = fread(s, 1, n, f);
	s[n] = 0;
	fclose(f);
	if (len) *len = n;
	return s;
}

static int put(const char *dir, const char *name, const char *text, const char *mode)
{
	char p[4096];
	snprintf(p, sizeof p, "%s/%s", dir, name);
	FILE *f = fopen(p, mode);
	if (!f) return IX_WRITE_FAILED;
	fputs(text, f);
	fclose(f);
	return IX_OK;
}

static void mkdirs(const char *path)
{
	char p[4096];
	snprintf(p, sizeof p, "%s", path);
	for (char *s = p + 1; *s; s++)
		if (*s == '/') { *s = 0; mkdir(p, 0777); *s = '/'; }
	mkdir(p, 0777);
}

static void add(DataReader *r, const char *name, char *text)
{
	r->it = realloc(r->it, (r->n + 1) * sizeof *r->it);
	r->it[r->n++] = (Item) { strdup(name), text };
}

static void load(DataReader *r, const char *dir, const char *prefix)
{
	DIR *d = opendir(dir);
	struct dirent *e;
	struct stat st;
	char p[4096], q[4096];
	while (d && (e = readdir(d))) {
		snprintf(p, sizeof p, "%s/%s", dir, e->d_name);
		snprintf(q, sizeof q, "%s%s", prefix, e->d_name);
		if (e->d_name[0] == '.' || stat(p, &st)) continue;
		if (S_ISDIR(st.st_mode)) load(r, p, strcat(q, "/"));
		else add(r, q, slurp(p, NULL));
	}
	if (d) closedir(d);
}

static int byName(const void *a, const void *b) { return strcmp(((const Item *) a)->name, ((const Item *) b)->name); }

static void clear(DataReader *r)
{
	for (int i = 0; i < r->n; i++) { free(r->it[i].name); free(r->it[i].text); }
	free(r->it);
	free(r->rt);
	free(r->tic);
}

static const char *item(DataReader *r, const char *name)
{
	for (int i = 0; r && i < r->n; i++)
		if (!strcmp(r->it[i].name, name)) return r->it[i].text;
	return "";
}

/* the k-th item whose name starts with prefix; *count: how many there are */
static Item *nth(DataReader *r, const char *prefix, int k, int *count)
{
	Item *found = NULL;
	int c = 0;
	for (int i = 0; r && i < r->n; i++)
		if (!strncmp(r->it[i].name, prefix, strlen(prefix)) && c++ == k) found = &r->it[i];
	if (count) *count = c;
	return found;
}

/* line k of s, or an empty text */
static const char *line(const char *s, int k)
{
	while (s && k-- > 0 && (s = strchr(s, '\n'))) s++;
	return s ? s : "";
}

static int lines(const char *s)
{
	int n = 0;
	while (s && (s = strchr(s, '\n'))) { s++; n++; }
	return n;
}

/* the text of s up to the first of stops */
static char16_t *upto(const char *s, const char *stops)
{
	char *t = strndup(s, strcspn(s, stops));
	char16_t *u = utf16(t, 0);
	free(t);
	return u;
}

DataReader *DataReader_new(const char16_t *path)
{
	DataReader *r = calloc(1, sizeof *r);
	char *p = utf8(path), *s, *q, *nl;
	size_t l = strlen(p), len, n;
	struct stat st;
	if (l > 5 && !strcmp(p + l - 5, ".datx")) {
		r->valid = (q = s = slurp(p, &len)) ? IX_OK : IX_OPEN_DATX;
		while (q && (nl = strchr(q, '\n'))) {
			char *name = q;
			*nl = 0;
			n = strtoul(nl + 1, &q, 10);
			if (*q++ != '\n' || n > len - (q - s)) break;
			add(r, name, strndup(q, n));
			q += n;
		}
		free(s);
	} else if (!stat(p, &st) && S_ISDIR(st.st_mode)) load(r, p, "");
	else r->valid = IX_OPEN_DATX;
	qsort(r->it, r->n, sizeof *r->it, byName);
	for (char *e, *t = (char *) item(r, "spectra"); ; r->ns++) {
		double rt = strtod(t, &e), tic = strtod(e, &t);
		if (e == t) break;
		r->rt = realloc(r->rt, (r->ns + 1) * sizeof *r->rt);
		r->tic = realloc(r->tic, (r->ns + 1) * sizeof *r->tic);
		r->rt[r->ns] = rt;
		r->tic[r->ns] = tic;
	}
	if (!r->valid && !r->ns) r->valid = IX_NO_SPECTRA;
	free(p);
	return r;
}

void DataReader_delete(DataReader *r, unsigned flags)
{
	if (r) clear(r);
	free(r);
}

int DataReader_setDeltaBackgroundParameters(DataReader *r, double startTime, double endTime, double threshold, double minWidth, int noiseOffset)
{
	if (!r) return IX_NULL;
	if (endTime < startTime || minWidth < 0 || noiseOffset < 0) return IX_RANGE;
	double sum = 0;
	int n = 0;
	for (int i = 0; i < r->ns; i++)
		if (r->rt[i] >= startTime && r->rt[i] <= endTime) { sum += r->tic[i]; n++; }
	r->mean = n ? sum / n : 0;
	r->threshold = threshold;
	r->minWidth = minWidth;
	r->noise = noiseOffset;
	r->delta = 1;
	return IX_OK;
}

int DataReader_getDataSetValidity(DataReader *r) { return r ? r->valid : IX_NULL; }
char16_t *DataReader_getDate(DataReader *r) { return utf16(item(r, "date"), 0); }
int DataReader_getIsCentroid(DataReader *r) { return atoi(item(r, "centroid")) != 0; }
int DataReader_getNumMasses(DataReader *r) { return atoi(item(r, "masses")); }
int DataReader_getNumSpectra(DataReader *r) { return r ? r->ns : 0; }
float DataReader_getTIC(DataReader *r, int i) { return r && i >= 0 && i < r->ns ? r->tic[i] : 0; }

static double above(DataReader *r, int i) { return r->tic[i] - r->mean - r->noise; }

/* before the delta background parameters the TIC; after them the TIC above the background, 0 where it is below
   the threshold or stays above it for less than the minimum width */
float DataReader_getDeltaIC(DataReader *r, int i)
{
	if (!r || i < 0 || i >= r->ns) return 0;
	if (!r->delta) return r->tic[i];
	int a = i, b = i;
	if (above(r, i) < r->threshold) return 0;
	while (a > 0 && above(r, a - 1) >= r->threshold) a--;
	while (b < r->ns - 1 && above(r, b + 1) >= r->threshold) b++;
	return r->rt[b] - r->rt[a] < r->minWidth ? 0 : above(r, i);
}

char16_t *DataReader_getSoftwareVersion(DataReader *r) { return utf16(item(r, "software"), 0); }
char16_t *DataReader_getFirmwareVersion(DataReader *r) { return utf16(item(r, "firmware"), 0); }
char16_t *DataReader_getHardwareType(DataReader *r) { return utf16(item(r, "hardware"), 0); }
char16_t *DataReader_getInstrumentID(DataReader *r) { return utf16(item(r, "instrument"), 0); }
char16_t *DataReader_getMethodXML(DataReader *r) { return utf16(item(r, "method.xml"), 0); }
char16_t *DataReader_getExperimentXML(DataReader *r) { return utf16(item(r, "experiment.xml"), 0); }
char16_t *DataReader_getIcpmsExperimentXML(DataReader *r) { return utf16(item(r, "icpms-experiment.xml"), 0); }
char16_t *DataReader_getIcpmsInstrumentSettingsXML(DataReader *r) { return utf16(item(r, "icpms-settings.xml"), 0); }
int DataReader_getScanModeIndex(DataReader *r) { return atoi(item(r, "scanmode")); }
char16_t *DataReader_getExperimentLog(DataReader *r) { return utf16(item(r, "log"), 0); }
int DataReader_getNumSegments(DataReader *r) { return lines(item(r, "segments")); }
double DataReader_getSegmentTime(DataReader *r, int i) { return i < 0 ? 0 : atof(line(item(r, "segments"), i)); }

static char16_t *segment(DataReader *r, int i, const char *kind)
{
	char name[64];
	snprintf(name, sizeof name, "segment%d.%s.xml", i, kind);
	return utf16(item(r, name), 0);
}

char16_t *DataReader_getIonSourceOptimizationXML(DataReader *r, int i) { return segment(r, i, "ion"); }
char16_t *DataReader_getTuneParametersXML(DataReader *r, int i) { return segment(r, i, "tune"); }

static const char *channel(DataReader *r, int i)
{
	Item *c = nth(r, "channel", i, NULL);
	return c ? c->text : "";
}

int DataReader_getNumScalarChannels(DataReader *r) { int n; nth(r, "channel", -1, &n); return n; }
char16_t *DataReader_getScalarChannelName(DataReader *r, int i) { return upto(channel(r, i), "\n"); }
int DataReader_getScalarChannelNumAttributes(DataReader *r, int i) { return atoi(line(channel(r, i), 1)); }

int DataReader_getScalarChannelNumSamples(DataReader *r, int i)
{
	int n = lines(channel(r, i)) - 2 - DataReader_getScalarChannelNumAttributes(r, i);
	return n > 0 ? n : 0;
}

static const char *attribute(DataReader *r, int i, int k)
{
	return k < 0 || k >= DataReader_getScalarChannelNumAttributes(r, i) ? "" : line(channel(r, i), 2 + k);
}

char16_t *DataReader_getScalarChannelAttributeName(DataReader *r, int i, int k) { return upto(attribute(r, i, k), " \n"); }

double DataReader_getScalarChannelAttributeValue(DataReader *r, int i, int k)
{
	const char *a = attribute(r, i, k);
	return atof(a + strcspn(a, " \n"));
}

static Item *aux(DataReader *r, int i) { return i < 0 ? NULL : nth(r, "aux/", i, NULL); }

int DataReader_getNumAuxFiles(DataReader *r) { int n; nth(r, "aux/", -1, &n); return n; }
char16_t *DataReader_getAuxFileName(DataReader *r, int i) { return utf16(aux(r, i) ? aux(r, i)->name + 4 : "", 0); }
char16_t *DataReader_getAuxFileText(DataReader *r, int i) { return utf16(aux(r, i) ? aux(r, i)->text : "", 0); }

char16_t *DataReader_getAuxFileType(DataReader *r, int i)
{
	const char *dot = aux(r, i) ? strrchr(aux(r, i)->name + 4, '.') : NULL;
	return utf16(dot ? dot + 1 : "", 0);
}

DataWriter *DataWriter_new(const char16_t *path)
{
	DataWriter *w = malloc(sizeof *w);
	mkdirs(w->path = utf8(path));
	return w;
}

void DataWriter_delete(DataWriter *w, unsigned flags)
{
	if (w) free(w->path);
	free(w);
}

int DataWriter_writeScanModeIndex(DataWriter *w, int i)
{
	char b[16];
	if (!w) return IX_NULL;
	if (i < 0) return IX_RANGE;
	snprintf(b, sizeof b, "%d\n", i);
	return put(w->path, "scanmode", b, "w");
}

/* appends a sample to a channel that the data set in dir defines */
static int scalar(const char *dir, int id, double time, double value)
{
	char name[32], p[4096], b[64];
	snprintf(name, sizeof name, "channel%d", id);
	snprintf(p, sizeof p, "%s/%s", dir, name);
	if (access(p, F_OK)) return IX_NO_CHANNEL;
	snprintf(b, sizeof b, "%.9g %.9g\n", time, value);
	return put(dir, name, b, "a");
}

int DataWriter_writeScalarEntry(DataWriter *w, int id, double time, double value)
{
	return w ? scalar(w->path, id, time, value) : IX_NULL;
}

int DataWriter_createDatxFile(DataWriter *w)
{
	char p[4096];
	DataReader r = { 0 };
	if (!w) return IX_NULL;
	snprintf(p, sizeof p, "%s", w->path);
	for (size_t l = strlen(p); l > 1 && p[l - 1] == '/'; ) p[--l] = 0;
	strcat(p, ".datx");
	FILE *f = fopen(p, "wb");
	if (f) {
		load(&r, w->path, "");
		for (int i = 0; i < r.n; i++) fprintf(f, "%s\n%zu\n%s", r.it[i].name, strlen(r.it[i].text), r.it[i].text);
		fclose(f);
		clear(&r);
	}
	return f ? IX_OK : IX_CREATE_DATX;
}
