/* Stand-in for the native instrument driver ObrinixCMS (with ObrinixCommon's USB serial device), which can't be had
   here: plain C simulating the instrument, its one controller thread and the acquisition, which writes its data sets
   through the data-set stand-in's own code, included below.
   Result codes are IxdeNex's; a command that the present state refuses answers REFUSED.
   Errors reported to instrument listeners, as (code, severity): communication lost (1, 2), safety switch tripped
   (2, 2) and ion source lost (3, 2) while operating; a failed scan (4, 1). */
#define _GNU_SOURCE
#include "IxdeNex.c"
#include <math.h>
#include <pthread.h>
#include <time.h>

#define REFUSED 100
#define VERSION "1.0"
#define FIRMWARE "2.1.0"
enum { ERR_COMMUNICATION_LOST = 1, ERR_SAFETY_SWITCH_TRIPPED, ERR_ION_SOURCE_LOST, ERR_SCAN_FAILED };
enum { FAULT, INITIALIZING, VENTED, PUMPING_DOWN, STANDBY, OPERATE };
enum { PREVENTED, READY, WAITING, UNDERWAY, PAUSED };
enum { NTUNE = 17, DETECTOR = 16, PUMP_DOWN_SECONDS = 60, MODES = 8, BACKGROUND = 3, MAX_SCANS = 100000,
	MAX_MASSES = 20000, MIN_SCAN_MS = 50, MAX_SCAN_MS = 10000, MIN_DWELL_MS = 5, MAX_DWELL_MS = 1000 };

static const char *TUNE[NTUNE] = { "CapillaryTemperature", "CapillaryVoltage", "SourceGasTemperature",
	"TransferLineTemperature", "ESIVoltage", "APCICoronaDischarge", "SourceVoltageOffset", "SourceVoltageSpan",
	"ExtractionElectrode", "HexapoleBias", "HexapoleRFOffset", "HexapoleRFSpan", "IonEnergyOffset", "IonEnergySpan",
	"ResolutionOffset", "ResolutionSpan", "DetectorVoltage" };
/* per tune parameter: ESI positive default, user min, user max, 1 where negative polarity turns its sign */
static const double TD[NTUNE][4] = { { 250, 50, 350 }, { 180, -350, 350, 1 }, { 200, 50, 500 }, { 150, 50, 350 },
	{ 3500, -5000, 5000, 1 }, { 0, 0, 15 }, { 20, -100, 100, 1 }, { 0, -100, 100, 1 }, { 10, -100, 100, 1 },
	{ 5, -30, 30, 1 }, { 100, 0, 250 }, { 0, 0, 250 }, { 0, -10, 10 }, { 0, -10, 10 }, { 0, -50, 50 }, { 0, -50, 50 },
	{ 1200, 0, 2500 } };
/* the tune parameter that each number readback follows, or -1 */
static const int RB_TUNE[18] = { -1, -1, 0, 2, 3, 1, -1, 8, 9, -1, -1, -1, 4, -1, 16, -1, -1, -1 };
static const double GAS_MAX[6] = { 0, 400, 500, 450, 500, 400 };
/* per hardware type: min and max mass, min and max instrument mass, max scan speed */
static const double HW[7][5] = { { 10, 1200, 2, 1250, 10000 }, { 10, 1200, 2, 1250, 10000 },
	{ 10, 2000, 2, 2050, 15000 }, { 10, 1200, 2, 1250, 10000 }, { 10, 1200, 2, 1250, 10000 },
	{ 10, 2000, 2, 2050, 15000 }, { 10, 600, 2, 650, 5000 } };
static const char *HW_NAME[7] = { "CMS", "CMS_S", "CMS_L", "CMS_OEM", "CMS_S_OEM", "CMS_L_OEM", "CMS_C" };

typedef struct Instrument {
	int hw, src, comm, safety, fia, din[4], lic[7], fail, sw[10], changed, serial;
	double tune[NTUNE], pumpEnd;
} Instrument;

typedef struct Listener {
	void (*status)(void), (*error)(int, int), (*ready)(void), (*started)(void), (*scan)(int), (*finished)(void);
} Listener;

typedef struct USBSerialDevice { int port, connected; } USBSerialDevice;

static struct { Instrument *I; int state, last, run, out[4]; pthread_t thread; } C;
static pthread_mutex_t M = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static Listener **L;
static int nl, serials, ports = 2;

#define LOCKED(type, expr) { pthread_mutex_lock(&M); type r_ = (expr); pthread_mutex_unlock(&M); return r_; }
#define NOTIFY(f, ...) for (int i_ = 0; i_ < nl; i_++) if (L[i_]->f) L[i_]->f(__VA_ARGS__)

static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

static void defaults(double *v, int esi, int negative)
{
	for (int i = 0; i < NTUNE; i++) v[i] = TD[i][0] * (negative && TD[i][3] ? -1 : 1);
	if (!esi) { v[2] = 400; v[4] = 0; v[5] = 5; }
}

Instrument *SimulatedInstrument_new(void)
{
	Instrument *I = calloc(1, sizeof *I);
	I->src = I->comm = I->safety = 1;
	I->serial = ++serials;
	defaults(I->tune, 1, 0);
	return I;
}

void SimulatedInstrument_delete(Instrument *I) { free(I); }
void SimulatedInstrument_setHardwareType(Instrument *I, int v) { if (I && v >= 0 && v < 7) I->hw = v; }
int SimulatedInstrument_getHardwareType(Instrument *I) { return I ? I->hw : 0; }
void SimulatedInstrument_setSourceType(Instrument *I, int v) { if (I && v >= 0 && v < 6) I->src = v; }
int SimulatedInstrument_getSourceType(Instrument *I) { return I ? I->src : 0; }
void SimulatedInstrument_setLicensedUpgrade(Instrument *I, int u, int v) { if (I && u >= 0 && u < 7) I->lic[u] = v; }
int SimulatedInstrument_getLicensedUpgrade(Instrument *I, int u) { return I && u >= 0 && u < 7 && I->lic[u]; }
void SimulatedInstrument_setCommOK(Instrument *I, int v) { if (I) I->comm = v; }
int SimulatedInstrument_getCommOK(Instrument *I) { return I && I->comm; }
void SimulatedInstrument_setSafetySwitch(Instrument *I, int v) { if (I) I->safety = v; }
int SimulatedInstrument_getSafetySwitch(Instrument *I) { return I && I->safety; }
void SimulatedInstrument_setFiaSignal(Instrument *I, int v) { if (I) I->fia = v; }
int SimulatedInstrument_getFiaSignal(Instrument *I) { return I && I->fia; }
void SimulatedInstrument_setDigitalInput(Instrument *I, int i, int v) { if (I && i >= 1 && i <= 4) I->din[i - 1] = v; }
void SimulatedInstrument_forceScanFailure(Instrument *I) { if (I) I->fail = 1; }

/* the controller state an instrument is in: vented while no controller runs it */
static int state(Instrument *I) { return I == C.I ? C.state : VENTED; }

void Instrument_setInstrumentSwitchOn(Instrument *I, int id, int v) { if (I && id >= 0 && id < 10) I->sw[id] = v; }

int Instrument_getBinaryReadback(Instrument *I, int id)
{
	if (!I || id < 0 || id > 23) return 0;
	int s = state(I), v[12] = { I->comm, 1, s >= PUMPING_DOWN, s >= STANDBY, I->safety, I->fia, I->din[0], I->din[1],
		I->din[2], I->din[3], s >= PUMPING_DOWN, s == OPERATE };
	return id < 12 ? v[id] != 0 : id < 22 ? I->sw[id - 12] != 0 : I->comm != 0;
}

#define TUNE_ID (I && id >= 0 && id < NTUNE)
void Instrument_setTuneParameter(Instrument *I, int id, double v)
{
	if (TUNE_ID) { I->tune[id] = fmin(fmax(v, TD[id][1]), TD[id][2]); I->changed = 1; }
}
double Instrument_getTuneParameter(Instrument *I, int id) { return TUNE_ID ? I->tune[id] : 0; }
double Instrument_getTuneParameterUserMin(Instrument *I, int id) { return TUNE_ID ? TD[id][1] : 0; }
double Instrument_getTuneParameterUserMax(Instrument *I, int id) { return TUNE_ID ? TD[id][2] : 0; }
double Instrument_getSourceGasTemperatureUserMax(Instrument *I, int t) { return I && t >= 0 && t < 6 ? GAS_MAX[t] : 0; }

/* pressure and turbo speed follow the vacuum; a temperature its set point while its heater is on (else 25),
   another readback with a tune parameter of its name its set point while operating */
double Instrument_getNumberReadback(Instrument *I, int id)
{
	if (!I || id < 0 || id > 17) return 0;
	int s = state(I), t = RB_TUNE[id];
	if (id < 2) return id ? 100.0 * (s >= PUMPING_DOWN) : s >= STANDBY ? 1e-5 : s == PUMPING_DOWN ? 1e-2 : 1000;
	if (id < 5) return I->sw[id + 2] ? I->tune[t] : 25;
	return t >= 0 && s == OPERATE ? I->tune[t] : 0;
}

/* line 0 reads the FIA signal, lines 1-4 the digital inputs: 5 V when on */
double Instrument_readAnalogInput(Instrument *I, int line)
{
	return !I || line < 0 || line > 4 ? 0 : 5.0 * ((line ? I->din[line - 1] : I->fia) != 0);
}

char16_t *Instrument_getFirmwareVersion(Instrument *I) { return utf16(I ? FIRMWARE : "", 0); }

static char *serial(char *b, Instrument *I)
{
	snprintf(b, 16, "SIM%04d", I->serial);
	return b;
}

char16_t *Instrument_getSerialNumber(Instrument *I)
{
	char b[16];
	return utf16(I ? serial(b, I) : "", 0);
}

double Instrument_getMinMass(Instrument *I) { return I ? HW[I->hw][0] : 0; }
double Instrument_getMaxMass(Instrument *I) { return I ? HW[I->hw][1] : 0; }
double Instrument_getMinInstrumentMass(Instrument *I) { return I ? HW[I->hw][2] : 0; }
double Instrument_getMaxInstrumentMass(Instrument *I) { return I ? HW[I->hw][3] : 0; }
double Instrument_getMaxScanSpeed(Instrument *I) { return I ? HW[I->hw][4] : 0; }
int Instrument_getHardwareType(Instrument *I) { return I ? I->hw : 0; }
int Instrument_getSourceType(Instrument *I) { return I ? I->src : 0; }
int Instrument_getPumpDownRemainingSeconds(Instrument *I) { return I && I->pumpEnd > now() ? ceil(I->pumpEnd - now()) : 0; }
void Instrument_ignoreRemainingPumpDownTime(Instrument *I) { if (I) I->pumpEnd = 0; }

/* the ion source optimization (the source's tune parameters) or the other tune parameters as XML */
static void xml(char *b, const double *v, int ionSource)
{
	b += sprintf(b, "<%s", ionSource ? "ionSourceOptimization" : "tuneParameters");
	for (int i = ionSource ? 0 : 6; i < (ionSource ? 6 : NTUNE); i++) b += sprintf(b, " %s=\"%g\"", TUNE[i], v[i]);
	strcpy(b, "/>");
}

static char16_t *defaultXML(Instrument *I, int esi, int negative, int ionSource)
{
	char b[1024] = "";
	double v[NTUNE];
	defaults(v, esi, negative);
	if (I) xml(b, v, ionSource);
	return utf16(b, 0);
}

char16_t *Instrument_getDefaultTuneParameters(Instrument *I, int esi, int negative) { return defaultXML(I, esi, negative, 0); }
char16_t *Instrument_getDefaultIonSourceOptimization(Instrument *I, int esi, int negative) { return defaultXML(I, esi, negative, 1); }

/* heaters 0-2: capillary, source gas, transfer line */
int Instrument_isHeaterTemperatureEquilibrated(Instrument *I, int h)
{
	return I && h >= 0 && h < 3 && I->sw[h + 4] && Instrument_getNumberReadback(I, h + 2) == I->tune[h ? h + 1 : 0];
}

int Instrument_isHeaterTemperatureWithinMaximum(Instrument *I, int h)
{
	int t = h ? h + 1 : 0;
	return I && h >= 0 && h < 3 && I->tune[t] <= (h == 1 ? GAS_MAX[I->src] : TD[t][2]);
}

int Instrument_isLicensedUpgrade(Instrument *I, int u) { return SimulatedInstrument_getLicensedUpgrade(I, u); }

static Listener *enlist(Listener l)
{
	Listener *p = malloc(sizeof *p);
	*p = l;
	pthread_mutex_lock(&M);
	L = realloc(L, (nl + 1) * sizeof *L);
	L[nl++] = p;
	pthread_mutex_unlock(&M);
	return p;
}

Listener *NativeInstrumentListener_new(void (*status)(void), void (*error)(int, int))
{
	return enlist((Listener) { .status = status, .error = error });
}

Listener *NativeAcquisitionListener_new(void (*ready)(void), void (*started)(void), void (*scan)(int), void (*finished)(void))
{
	return enlist((Listener) { .ready = ready, .started = started, .scan = scan, .finished = finished });
}

void NativeInstrumentListener_delete(Listener *p)
{
	pthread_mutex_lock(&M);
	for (int i = 0; i < nl; i++)
		if (L[i] == p) L[i--] = L[--nl];
	pthread_mutex_unlock(&M);
	free(p);
}

void NativeAcquisitionListener_delete(Listener *p) { NativeInstrumentListener_delete(p); }

USBSerialDevice *MRAValve_new(void)
{
	USBSerialDevice *d = malloc(sizeof *d);
	*d = (USBSerialDevice) { ++ports, 1 };
	return d;
}

void MRAValve_delete(USBSerialDevice *d) { free(d); }
void USBSerialDevice_disconnect(USBSerialDevice *d) { if (d) d->connected = 0; }
int USBSerialDevice_isConnected(USBSerialDevice *d) { return d && d->connected; }
int USBSerialDevice_getCOMPort(USBSerialDevice *d) { return d ? d->port : 0; }
int MRAValve_turnOn(USBSerialDevice *d) { return USBSerialDevice_isConnected(d); }
int MRAValve_turnOff(USBSerialDevice *d) { return USBSerialDevice_isConnected(d); }
int MRAValve_setSplitFactor(USBSerialDevice *d, int factor) { return USBSerialDevice_isConnected(d) && factor >= 1; }

static unsigned preventers(void)
{
	Instrument *I = C.I;
	int s = C.state;
	return !I ? 1 : (!I->comm) | (s < PUMPING_DOWN) * 6 | (s < STANDBY) << 3 | (s == PUMPING_DOWN) << 4 | !I->src << 5
		| !I->safety << 6;
}

/* whether a command would be taken now: 0 pump down, 1 standby, 2 operate, 3 vent */
static int can(int c)
{
	int s = C.I ? C.state : -1;
	return c == 0 ? s == VENTED : c == 1 ? s == OPERATE : c == 2 ? s == STANDBY && !preventers()
		: s == STANDBY || s == PUMPING_DOWN;
}

static int command(int c, int to)
{
	pthread_mutex_lock(&M);
	int ok = can(c);
	if (ok) C.state = to;
	if (ok && to <= PUMPING_DOWN) C.I->pumpEnd = to == PUMPING_DOWN ? now() + PUMP_DOWN_SECONDS : 0;
	pthread_mutex_unlock(&M);
	return ok ? IX_OK : REFUSED;
}

int InstrumentController_pumpDown(void) { return command(0, PUMPING_DOWN); }
int InstrumentController_standby(void) { return command(1, STANDBY); }
int InstrumentController_operate(void) { return command(2, OPERATE); }
int InstrumentController_vent(void) { return command(3, VENTED); }
int InstrumentController_canPumpDown(void) LOCKED(int, can(0))
int InstrumentController_canStandby(void) LOCKED(int, can(1))
int InstrumentController_canOperate(void) LOCKED(int, can(2))
int InstrumentController_canVent(void) LOCKED(int, can(3))
unsigned InstrumentController_getOperatePreventers(void) LOCKED(unsigned, preventers())
int InstrumentController_getState(void) { return C.state; }
char16_t *InstrumentController_getSoftwareVersion(void) { return utf16(VERSION, 0); }

static char16_t *current(int ionSource)
{
	char b[1024] = "";
	if (C.I) xml(b, C.I->tune, ionSource);
	return utf16(b, 1);
}

char16_t *InstrumentController_getIonSourceOptimization(void) LOCKED(char16_t *, current(1))
char16_t *InstrumentController_getTuneParameters(void) LOCKED(char16_t *, current(0))

int InstrumentController_configureDigitalOutputOnStandby(int channel, int v)
{
	if (channel < 1 || channel > 4) return IX_RANGE;
	C.out[channel - 1] = v;
	return IX_OK;
}

typedef struct Mode { int sim, n, background; double start, end, seconds, *mass, *y, *sum; } Mode;
static struct {
	int run, started, finalize, stop, pause, prev, nm, sources, k, done, pending, mode, source, segments, bins, writeBins;
	double total, t, at, next, rt;
	char folder[2048], name[512];
	Mode m[MODES];
} A = { .bins = 10, .writeBins = 10 };

static int astate(void) { return A.run ? (A.pause ? A.pause : UNDERWAY) : C.I && C.state == OPERATE ? READY : PREVENTED; }

static char *currentName(char *b, int source, int mode)
{
	if (A.sources * A.nm == 1) strcpy(b, A.name);
	else sprintf(b, "%s_%d_%d", A.name, source, mode);
	return b;
}

/* data set i: ion source i / nm, scan mode i % nm */
static char *dataSet(char *d, int i)
{
	char b[600];
	snprintf(d, 4096, "%s/%s", A.folder, currentName(b, i / A.nm, i % A.nm));
	return d;
}

static void putAll(const char *name, const char *text, const char *mode)
{
	char d[4096];
	for (int i = 0; i < A.sources * A.nm; i++) put(dataSet(d, i), name, text, mode);
}

static void newSegment(double t)
{
	char b[1024], name[32];
	snprintf(b, sizeof b, "%.9g\n", t);
	putAll("segments", b, A.segments ? "a" : "w");
	for (int k = 0; k < 2; k++) {
		snprintf(name, sizeof name, "segment%d.%s.xml", A.segments, k ? "ion" : "tune");
		xml(b, C.I->tune, k);
		putAll(name, b, "w");
	}
	A.segments++;
}

static double xic(Mode *s, double a, double b, int delta)
{
	double v = 0;
	for (int j = 0; j < s->n; j++)
		if (s->mass[j] >= a && s->mass[j] <= b) v += s->y[j] - (delta && s->background ? s->sum[j] / s->background : 0);
	return v;
}

/* the next scan: scan modes in turn, then the next ion source; the sample is a fixed function of mass and time */
static void scan(void)
{
	int i = A.k % (A.nm * A.sources);
	Mode *s = &A.m[i % A.nm];
	double rt = A.next, tic = 0;
	char d[4096], b[64];
	A.next += A.m[++A.k % A.nm].seconds;
	if (C.I->fail) {
		C.I->fail = 0;
		NOTIFY(error, ERR_SCAN_FAILED, 1);
		return;
	}
	if (C.I->changed) { C.I->changed = 0; newSegment(rt); }
	for (int j = 0; j < s->n; j++) {
		tic += s->y[j] = C.I->tune[DETECTOR] / 1000 * (2 + sin(s->mass[j] + rt));
		if (s->background < BACKGROUND) s->sum[j] += s->y[j];
	}
	s->background += s->background < BACKGROUND;
	A.mode = i % A.nm;
	A.source = i / A.nm;
	A.rt = rt;
	A.done++;
	A.pending++;
	snprintf(b, sizeof b, "%.9g %.9g\n", rt, tic);
	put(dataSet(d, i), "spectra", b, "a");
	NOTIFY(scan, A.done - 1);
	A.pending--;
}

static void finish(void)
{
	if (!A.run) return;
	A.run = A.finalize = A.stop = A.pause = 0;
	NOTIFY(finished);
}

static void acquire(void)
{
	double t = now(), dt = t - A.at;
	int s = astate();
	A.at = t;
	if (s == READY && A.prev != READY) NOTIFY(ready);
	A.prev = s;
	if (!A.run) return;
	if (A.started) { A.started = 0; NOTIFY(started); }
	if (A.finalize) { finish(); return; }
	if (A.pause == WAITING && C.I->din[0]) A.pause = 0;
	if (!A.pause) A.t = fmin(A.t + dt, A.total);
	while (!A.pause && A.next <= A.t && A.done < MAX_SCANS) scan();
	A.finalize = A.stop || A.t >= A.total || A.done >= MAX_SCANS || C.state != OPERATE;
}

static void report(void)
{
	if (C.state != C.last) { C.last = C.state; NOTIFY(status); }
}

/* reports a command's change of state, then the controller's own */
static void tick(void)
{
	Instrument *I = C.I;
	report();
	if (!I->comm) {
		if (C.state == OPERATE) NOTIFY(error, ERR_COMMUNICATION_LOST, 2);
		C.state = FAULT;
	} else if (C.state < VENTED) C.state = VENTED;
	else if (C.state == PUMPING_DOWN && I->pumpEnd <= now()) C.state = STANDBY;
	else if (C.state == OPERATE && (!I->safety || !I->src)) {
		NOTIFY(error, I->safety ? ERR_ION_SOURCE_LOST : ERR_SAFETY_SWITCH_TRIPPED, 2);
		C.state = STANDBY;
	}
	report();
	acquire();
}

static void *run(void *arg)
{
	pthread_mutex_lock(&M);
	while (C.run) {
		tick();
		pthread_mutex_unlock(&M);
		usleep(10000);
		pthread_mutex_lock(&M);
	}
	finish();
	C.I = NULL;
	C.state = FAULT;
	pthread_mutex_unlock(&M);
	return arg;
}

int InstrumentController_startController(Instrument *I)
{
	pthread_mutex_lock(&M);
	int r = !I ? IX_NULL : C.run ? REFUSED : IX_OK;
	if (!r) {
		C.I = I;
		C.state = INITIALIZING;
		C.last = -1;
		C.run = 1;
		A.prev = PREVENTED;
		A.at = now();
		pthread_create(&C.thread, NULL, run, NULL);
	}
	pthread_mutex_unlock(&M);
	return r;
}

int InstrumentController_stopController(void)
{
	pthread_mutex_lock(&M);
	int r = C.run ? IX_OK : REFUSED;
	C.run = 0;
	pthread_mutex_unlock(&M);
	if (!r) pthread_join(C.thread, NULL);
	return r;
}

int InstrumentController_getOperationMode(void) { return A.run ? 3 : 0; }

/* the value of attribute name in the element at e */
static const char *at(const char *e, const char *name)
{
	char k[64];
	snprintf(k, sizeof k, " %s=\"", name);
	const char *a = strstr(e, k), *end = strchr(e, '>');
	return a && end && a < end ? a + strlen(k) : NULL;
}

static double num(const char *e, const char *name)
{
	const char *a = at(e, name);
	return a ? atof(a) : 0;
}

static int scanMode(Mode *s, const char *e, double lo, double hi)
{
	const char *type = at(e, "type"), *p = at(e, "masses");
	char *q;
	double v, time;
	int bad = 0;
	if ((s->sim = type && !strncmp(type, "SIM", 3))) {
		for (; p && (v = strtod(p, &q), q != p); p = q) {
			s->mass = realloc(s->mass, (s->n + 1) * sizeof *s->mass);
			s->mass[s->n++] = v;
			bad |= v < lo || v > hi;
		}
		time = num(e, "dwellTime");
		if (!s->n) return IX_PARSING;
		if (bad || time < MIN_DWELL_MS || time > MAX_DWELL_MS) return IX_RANGE;
		s->seconds = time * s->n / 1000;
	} else {
		s->start = num(e, "startMass");
		s->end = num(e, "endMass");
		time = num(e, "scanTime");
		if (time < MIN_SCAN_MS || time > MAX_SCAN_MS || s->start < lo || s->end > hi || s->end <= s->start
			|| (s->end - s->start) * A.bins + 1 > MAX_MASSES) return IX_RANGE;
		s->n = (s->end - s->start) * A.bins + 1;
		s->mass = malloc(s->n * sizeof *s->mass);
		for (int j = 0; j < s->n; j++) s->mass[j] = s->start + (double) j / A.bins;
		s->seconds = time / 1000;
	}
	s->y = calloc(s->n, sizeof *s->y);
	s->sum = calloc(s->n, sizeof *s->sum);
	return IX_OK;
}

/* each <scalarChannel id name attribute...> becomes channel<id> in every data set */
static void channels(const char *x)
{
	for (const char *e = x; (e = strstr(e + 1, "<scalarChannel")); ) {
		char k[64], v[256], name[256] = "", attributes[2048] = "", b[2600], file[32];
		int n = 0, id = 0, used;
		for (const char *p = e + 14; sscanf(p, " %63[^=> ]=\"%255[^\"]\"%n", k, v, &used) == 2; p += used)
			if (!strcmp(k, "id")) id = atoi(v);
			else if (!strcmp(k, "name")) strcpy(name, v);
			else snprintf(attributes + strlen(attributes), sizeof attributes - strlen(attributes), "%s %s\n", k, v), n++;
		snprintf(b, sizeof b, "%s\n%d\n%s", name, n, attributes);
		snprintf(file, sizeof file, "channel%d", id);
		putAll(file, b, "w");
	}
}

int AcquisitionManager_start(const char16_t *method, const char16_t *folder, const char16_t *name)
{
	pthread_mutex_lock(&M);
	char *x = utf8(method), *e = x, *m = strstr(x, "<method"), d[4096], date[32], id[16], masses[16], index[16];
	Mode modes[MODES] = { 0 };
	int nm = 0, sources = m && at(m, "ionSources") ? num(m, "ionSources") : 1;
	int r = astate() != READY ? REFUSED : !m || !strstr(x, "<scanMode") ? IX_PARSING
		: num(m, "runTime") <= 0 || sources < 1 || sources > 2 ? IX_RANGE : IX_OK;
	while (!r && (e = strstr(e + 1, "<scanMode")))
		r = nm == MODES ? IX_RANGE : scanMode(&modes[nm++], e, Instrument_getMinMass(C.I), Instrument_getMaxMass(C.I));
	for (int i = 0; i < (r ? nm : A.nm); i++) {
		Mode *s = r ? &modes[i] : &A.m[i];
		free(s->mass);
		free(s->y);
		free(s->sum);
	}
	if (!r) {
		char *f = utf8(folder), *n = utf8(name);
		time_t now = time(NULL);
		strftime(date, sizeof date, "%Y-%m-%d %H:%M:%S", localtime(&now));
		snprintf(A.folder, sizeof A.folder, "%s", f);
		snprintf(A.name, sizeof A.name, "%s", n);
		free(f);
		free(n);
		memcpy(A.m, modes, sizeof modes);
		A.nm = nm;
		A.sources = sources;
		A.total = num(m, "runTime");
		A.t = A.k = A.done = A.segments = A.pause = A.stop = A.finalize = 0;
		A.next = A.m[0].seconds;
		A.run = A.started = 1;
		C.I->changed = 0;
		for (int i = 0; i < sources * nm; i++) {
			Mode *s = &A.m[i % nm];
			snprintf(masses, sizeof masses, "%d\n", s->sim ? s->n : (int) ((s->end - s->start) * A.writeBins + 1));
			snprintf(index, sizeof index, "%d\n", i % nm);
			const char *items[][2] = { { "method.xml", x }, { "date", date }, { "software", VERSION },
				{ "firmware", FIRMWARE }, { "hardware", HW_NAME[C.I->hw] }, { "instrument", serial(id, C.I) },
				{ "centroid", s->sim ? "1" : "0" }, { "masses", masses }, { "scanmode", index }, { "spectra", "" } };
			mkdirs(dataSet(d, i));
			for (int k = 0; k < 10; k++) put(d, items[k][0], items[k][1], "w");
		}
		newSegment(0);
		channels(x);
	}
	free(x);
	pthread_mutex_unlock(&M);
	return r;
}

int AcquisitionManager_stop(void) LOCKED(int, A.run ? (A.stop = 1, IX_OK) : REFUSED)
int AcquisitionManager_pause(int digital) LOCKED(int, astate() == UNDERWAY ? (A.pause = digital ? WAITING : PAUSED, IX_OK) : REFUSED)
int AcquisitionManager_resume(void) LOCKED(int, A.pause ? (A.pause = 0, IX_OK) : REFUSED)
int AcquisitionManager_extend(int seconds) LOCKED(int, A.run ? A.total += seconds : A.total)
int AcquisitionManager_getState(void) LOCKED(int, astate())
int AcquisitionManager_isFinalizingData(void) { return A.finalize; }
int AcquisitionManager_canPerformSwitching(void) { return C.I && C.I->src == 5; }
int AcquisitionManager_canCalculateDeltaData(void) { return A.done && A.m[A.mode].background >= BACKGROUND; }
int AcquisitionManager_getMinRangeScanTime(void) { return MIN_SCAN_MS; }
int AcquisitionManager_getMaxRangeScanTime(void) { return MAX_SCAN_MS; }
int AcquisitionManager_getMinSIMDwellTime(void) { return MIN_DWELL_MS; }
int AcquisitionManager_getMaxSIMDwellTime(void) { return MAX_DWELL_MS; }
int AcquisitionManager_getMaxNumScans(void) { return MAX_SCANS; }
int AcquisitionManager_getMaxNumMasses(void) { return MAX_MASSES; }
int AcquisitionManager_isUsingTwoIonSources(void) { return A.sources == 2; }
int AcquisitionManager_getNumScanModes(void) { return A.nm; }
#define MODE_ID (i >= 0 && i < A.nm)
int AcquisitionManager_getScanMode(int i) { return MODE_ID ? 2 - A.m[i].sim : 0; }
int AcquisitionManager_getDeltaBackgroundSize(int i) { return MODE_ID ? BACKGROUND : 0; }

char16_t *AcquisitionManager_getCurrentName(int source, int i)
{
	char b[600] = "";
	pthread_mutex_lock(&M);
	if (MODE_ID && source >= 0 && source < A.sources) currentName(b, source, i);
	pthread_mutex_unlock(&M);
	return utf16(b, 0);
}

char16_t *AcquisitionManager_getCurrentFolder(void) LOCKED(char16_t *, utf16(A.folder, 0))
double AcquisitionManager_getRuntime(void) { return A.t; }
double AcquisitionManager_getTotalRunTime(void) { return A.total; }
int AcquisitionManager_getNumScansDone(void) { return A.done; }
int AcquisitionManager_getLastScanIndex(void) { return A.done - 1; }
int AcquisitionManager_getLastScanModeIndex(void) { return A.mode; }
int AcquisitionManager_getLastScanIonSource(void) { return A.source; }
double AcquisitionManager_getLastRetentionTime(void) { return A.rt; }
int AcquisitionManager_getLastNumMasses(void) LOCKED(int, A.done ? A.m[A.mode].n : 0)
static double last(double a, double b, int delta) { return A.done ? xic(&A.m[A.mode], a, b, delta) : 0; }
double AcquisitionManager_getLastTIC(void) LOCKED(double, last(-INFINITY, INFINITY, 0))
double AcquisitionManager_getLastXIC(double a, double b) LOCKED(double, last(a, b, 0))
double AcquisitionManager_getLastDeltaIC(void) LOCKED(double, last(-INFINITY, INFINITY, 1))
double AcquisitionManager_getLastDeltaXIC(double a, double b) LOCKED(double, last(a, b, 1))

/* analog output line i carries the TIC of scan mode i, processed: less its background */
double AcquisitionManager_getLastAnalogOutput(int i, int processed)
	LOCKED(double, MODE_ID ? xic(&A.m[i], -INFINITY, INFINITY, processed) : 0)

static int bins(int *p, int b) LOCKED(int, A.run ? REFUSED : b < 1 ? IX_RANGE : (*p = b, IX_OK))
int AcquisitionManager_getWriteBinsPerAMU(void) { return A.writeBins; }
int AcquisitionManager_setWriteBinsPerAMU(int b) { return bins(&A.writeBins, b); }
int AcquisitionManager_getAcquisitionBinsPerAMU(void) { return A.bins; }
int AcquisitionManager_setAcquisitionBinsPerAMU(int b) { return bins(&A.bins, b); }
int AcquisitionManager_getNumPendingScanCompletedNotifications(void) { return A.pending; }

int AcquisitionManager_writeScalarEntry(int id, double time, double value)
{
	char d[4096];
	pthread_mutex_lock(&M);
	int r = A.run ? IX_OK : REFUSED;
	for (int i = 0; A.run && i < A.sources * A.nm; i++) {
		int e = scalar(dataSet(d, i), id, time, value);
		if (e) r = e;
	}
	pthread_mutex_unlock(&M);
	return r;
}
