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

char16_t *Instrument_getFirmwareVersion(Instrument *I) { return utf16(I ? "2.1.0" : "", 0); }

char16_t *Instrument_getSerialNumber(Instrument *I)
{
	char b[16] = "";
	if (I) snprintf(b, sizeof b, "SIM%04d", I->serial);
	return utf16(b, 0);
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
	pthread_mutex_lock(&M);
	*d = (USBSerialDevice) { ++ports, 1 };
	pthread_mutex_unlock(&M);
	return d;
}

void MRAValve_delete(USBSerialDevice *d) { free(d); }
void USBSerialDevice_disconnect(USBSerialDevice *d) { if (d) d->connected = 0; }
int USBSerialDevice_isConnected(USBSerialDevice *d) { return d && d->connected; }
int USBSerialDevice_getCOMPort(USBSerialDevice *d) { return d ? d->port : 0; }
int MRAValve_turnOn(USBSerialDevice *d) { return USBSerialDevice_isConnected(d); }
int MRAValve_turnOff(USBSerialDevice *d) { return USBSerialDevice_isConnected(d); }
int MRAValve_setSplitFactor(USBSerialDevice *d, int factor) { return USBSerialDevice_isConnected(d) && factor >= 1; }
