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
