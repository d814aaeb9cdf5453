/*
 * Declares empty structs and enums that serve only as typed handles and value types for P/Invoke
 * signatures, then binds the native ObrinixCMS library's flat exports into Module1.NativeMethods.
 * Exports follow a Type_method pattern and take their object handle as the first pointer argument,
 * with _new and _delete pairs for the objects the managed side creates. The InstrumentController_
 * and AcquisitionManager_ functions, apart from startController, take no handle, so they act on
 * one controller and acquisition held inside the library, which startController attaches to an
 * instrument. Most operations report an int status, and text comes back as char* pointers.
 */
namespace ObrinixCMS
{
	// Handles of the native instrument driver; the enums cross as ints and need no members here.
	public struct Instrument {}
	/// <summary>
	/// Empty structs are never used by value; only pointers to them appear in the signatures below,
	/// so each handle kind is told apart at compile time while its data stays in native memory.
	/// </summary>
	public struct SimulatedInstrument {}
	public struct MRAValve {}
	public enum InstrumentSwitch {}
	public enum BinaryReadback {}
	public enum TuneParameter {}
	public enum SourceType {}
	public enum NumberReadback {}
	public enum HardwareType {}
	public enum HeaterId {}
	public enum LicensableUpgrade {}
}

namespace ObrinixCommon
{
	/// <summary>
	/// USBSerialDevice sits in another namespace but is bound from the same ObrinixCMS library
	/// through the USBSerialDevice_ entries below.
	/// </summary>
	public struct USBSerialDevice {}
}

namespace DorraRia
{
	using System;
	using System.Runtime.InteropServices;
	using CMS = ObrinixCMS;

	/// <summary>
	/// Only pointers to these listener handles are held on the managed side; they come from the
	/// NativeInstrumentListener_new and NativeAcquisitionListener_new entries.
	/// </summary>
	public struct NativeInstrumentListener {}
	public struct NativeAcquisitionListener {}

	/// <summary>
	/// unsafe is required because nearly every import passes or returns raw pointers. The free
	/// import binds the C runtime's free from libc so memory from the C allocator can be released
	/// from C#; like every DllImport it is resolved on first call, so a platform without that
	/// library fails only then.
	/// </summary>
	internal static unsafe class Module1
	{
	  // ------------------------------
	  [DllImport ("libc")]
	  public static extern void free (void* p) ;
	  // ------------------------------
	  internal static class NativeMethods
	  {
	    /// <summary>
	    /// Every import in NativeMethods names this library, so a renamed native binary needs only
	    /// this constant changed; the runtime adds the platform's prefix and extension when
	    /// probing.
	    /// </summary>
	    const string L = "ObrinixCMS" ;
	    // ------------------------------
	    [DllImport (L)] public static extern CMS.SimulatedInstrument* SimulatedInstrument_new () ;
	    [DllImport (L)] public static extern void SimulatedInstrument_delete (CMS.SimulatedInstrument* p) ;
	    [DllImport (L)] public static extern void SimulatedInstrument_setHardwareType (CMS.SimulatedInstrument* p, CMS.HardwareType v) ;
	    /// <summary>
	    /// Setters take the enum but getters return a bare int, so callers cast the result back to
	    /// HardwareType or SourceType.
	    /// </summary>
	    [DllImport (L)] public static extern int SimulatedInstrument_getHardwareType (CMS.SimulatedInstrument* p) ;
	    [DllImport (L)] public static extern void SimulatedInstrument_setSourceType (CMS.SimulatedInstrument* p, CMS.SourceType v) ;
	    [DllImport (L)] public static extern int SimulatedInstrument_getSourceType (CMS.SimulatedInstrument* p) ;
	    [DllImport (L)] public static extern void SimulatedInstrument_setLicensedUpgrade (CMS.SimulatedInstrument* p, CMS.LicensableUpgrade u, bool v) ;
	    [DllImport (L)] public static extern bool SimulatedInstrument_getLicensedUpgrade (CMS.SimulatedInstrument* p, CMS.LicensableUpgrade u) ;
	    /// <summary>
	    /// These setters drive interlock and fault inputs: the controller tests switch the safety
	    /// switch off to fall from Operate to Standby and turn communication off to reach the Fault
	    /// state.
	    /// </summary>
	    [DllImport (L)] public static extern void SimulatedInstrument_setCommOK (CMS.SimulatedInstrument* p, bool v) ;
	    [DllImport (L)] public static extern bool SimulatedInstrument_getCommOK (CMS.SimulatedInstrument* p) ;
	    [DllImport (L)] public static extern void SimulatedInstrument_setSafetySwitch (CMS.SimulatedInstrument* p, bool v) ;
	    [DllImport (L)] public static extern bool SimulatedInstrument_getSafetySwitch (CMS.SimulatedInstrument* p) ;
	    [DllImport (L)] public static extern void SimulatedInstrument_setFiaSignal (CMS.SimulatedInstrument* p, bool v) ;
	    [DllImport (L)] public static extern bool SimulatedInstrument_getFiaSignal (CMS.SimulatedInstrument* p) ;
	    [DllImport (L)] public static extern void SimulatedInstrument_setDigitalInput (CMS.SimulatedInstrument* p, int index, bool v) ;
	    /// <summary>
	    /// The acquisition tests call this before start and then expect error code 4 to be reported
	    /// while scans still complete.
	    /// </summary>
	    [DllImport (L)] public static extern void SimulatedInstrument_forceScanFailure (CMS.SimulatedInstrument* p) ;
	    // ------------------------------
	    [DllImport (L)] public static extern void Instrument_setInstrumentSwitchOn (CMS.Instrument* p, CMS.InstrumentSwitch id, bool v) ;
	    /// <summary>
	    /// Readbacks, tune parameters and heaters are chosen by an enum id, so one entry point per
	    /// kind covers every channel of that kind.
	    /// </summary>
	    [DllImport (L)] public static extern bool Instrument_getBinaryReadback (CMS.Instrument* p, CMS.BinaryReadback id) ;
	    [DllImport (L)] public static extern void Instrument_setTuneParameter (CMS.Instrument* p, CMS.TuneParameter id, double v) ;
	    [DllImport (L)] public static extern double Instrument_getTuneParameter (CMS.Instrument* p, CMS.TuneParameter id) ;
	    /// <summary>
	    /// Limits are queried per parameter id, and the source gas temperature maximum per source
	    /// type, so that limit can differ when the ion source changes.
	    /// </summary>
	    [DllImport (L)] public static extern double Instrument_getTuneParameterUserMin (CMS.Instrument* p, CMS.TuneParameter id) ;
	    [DllImport (L)] public static extern double Instrument_getTuneParameterUserMax (CMS.Instrument* p, CMS.TuneParameter id) ;
	    [DllImport (L)] public static extern double Instrument_getSourceGasTemperatureUserMax (CMS.Instrument* p, CMS.SourceType t) ;
	    [DllImport (L)] public static extern double Instrument_getNumberReadback (CMS.Instrument* p, CMS.NumberReadback id) ;
	    [DllImport (L)] public static extern double Instrument_readAnalogInput (CMS.Instrument* p, int line) ;
	    /// <summary>
	    /// C# char is a 16-bit unit, so these results are read as UTF-16 text, the same encoding
	    /// AcquisitionManager_start uses for the strings it passes in.
	    /// </summary>
	    [DllImport (L)] public static extern char* Instrument_getFirmwareVersion (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern char* Instrument_getSerialNumber (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern double Instrument_getMinMass (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern double Instrument_getMaxMass (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern double Instrument_getMinInstrumentMass (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern double Instrument_getMaxInstrumentMass (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern double Instrument_getMaxScanSpeed (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern int Instrument_getHardwareType (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern int Instrument_getSourceType (CMS.Instrument* p) ;
	    /// <summary>
	    /// Returns whole seconds; the controller tests expect it above zero right after pumpDown,
	    /// and ignoreRemainingPumpDownTime lets the controller go on to Standby at once.
	    /// </summary>
	    [DllImport (L)] public static extern int Instrument_getPumpDownRemainingSeconds (CMS.Instrument* p) ;
	    [DllImport (L)] public static extern void Instrument_ignoreRemainingPumpDownTime (CMS.Instrument* p) ;
	    /// <summary>
	    /// The two flags pick the ion source kind and the polarity, so four default sets can be
	    /// requested.
	    /// </summary>
	    [DllImport (L)] public static extern char* Instrument_getDefaultTuneParameters (CMS.Instrument* p, bool isEsi, bool isNegative) ;
	    [DllImport (L)] public static extern char* Instrument_getDefaultIonSourceOptimization (CMS.Instrument* p, bool isEsi, bool isNegative) ;
	    [DllImport (L)] public static extern bool Instrument_isHeaterTemperatureEquilibrated (CMS.Instrument* p, CMS.HeaterId id) ;
	    [DllImport (L)] public static extern bool Instrument_isHeaterTemperatureWithinMaximum (CMS.Instrument* p, CMS.HeaterId id) ;
	    [DllImport (L)] public static extern bool Instrument_isLicensedUpgrade (CMS.Instrument* p, CMS.LicensableUpgrade u) ;
	    // ------------------------------
	    [DllImport (L)] public static extern int InstrumentController_startController (CMS.Instrument* p) ;
	    /// <summary>
	    /// Transitions return an int status; the tests compare it with IXDENEX_OK and expect a
	    /// nonzero code for a transition the current state forbids, such as vent or operate while
	    /// Vented.
	    /// </summary>
	    [DllImport (L)] public static extern int InstrumentController_stopController () ;
	    [DllImport (L)] public static extern int InstrumentController_vent () ;
	    [DllImport (L)] public static extern int InstrumentController_pumpDown () ;
	    [DllImport (L)] public static extern int InstrumentController_operate () ;
	    [DllImport (L)] public static extern int InstrumentController_standby () ;
	    [DllImport (L)] public static extern char* InstrumentController_getIonSourceOptimization () ;
	    [DllImport (L)] public static extern char* InstrumentController_getTuneParameters () ;
	    /// <summary>
	    /// The can* queries let callers check a transition first; when canOperate is false,
	    /// getOperatePreventers returns the reasons as bit flags that the tests combine with | and
	    /// test with &amp;.
	    /// </summary>
	    [DllImport (L)] public static extern bool InstrumentController_canOperate () ;
	    [DllImport (L)] public static extern uint InstrumentController_getOperatePreventers () ;
	    [DllImport (L)] public static extern bool InstrumentController_canStandby () ;
	    [DllImport (L)] public static extern bool InstrumentController_canVent () ;
	    [DllImport (L)] public static extern bool InstrumentController_canPumpDown () ;
	    /// <summary>
	    /// getState and getOperationMode return ints that the wrappers expose as InstrumentState
	    /// and OperationMode.
	    /// </summary>
	    [DllImport (L)] public static extern int InstrumentController_getState () ;
	    [DllImport (L)] public static extern int InstrumentController_getOperationMode () ;
	    [DllImport (L)] public static extern char* InstrumentController_getSoftwareVersion () ;
	    /// <summary>
	    /// The channel is checked by the library: the tests get OK for channel 4 and
	    /// IXDENEX_PARAMETER_OUT_OF_RANGE for 5.
	    /// </summary>
	    [DllImport (L)] public static extern int InstrumentController_configureDigitalOutputOnStandby (int channel, bool v) ;
	    // ------------------------------
	    [DllImport (L)] public static extern NativeInstrumentListener* NativeInstrumentListener_new (IntPtr status, IntPtr error) ;
	    [DllImport (L)] public static extern void NativeInstrumentListener_delete (NativeInstrumentListener* p) ;
	    [DllImport (L)] public static extern NativeAcquisitionListener* NativeAcquisitionListener_new (IntPtr ready, IntPtr started, IntPtr scan, IntPtr finished) ;
	    [DllImport (L)] public static extern void NativeAcquisitionListener_delete (NativeAcquisitionListener* p) ;
	    // ------------------------------
	    [DllImport (L, CharSet = CharSet.Unicode)] public static extern int AcquisitionManager_start (string method, string folder, string name) ;
	    [DllImport (L)] public static extern bool AcquisitionManager_canPerformSwitching () ;
	    [DllImport (L)] public static extern bool AcquisitionManager_canCalculateDeltaData () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getMinRangeScanTime () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getMinSIMDwellTime () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getMaxRangeScanTime () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getMaxSIMDwellTime () ;
	    [DllImport (L)] public static extern int AcquisitionManager_stop () ;
	    /// <summary>
	    /// With resumeOnDigitalInput true the state becomes Waiting until a digital input is
	    /// raised; with false it stays Paused until resume, and getRuntime does not advance while
	    /// paused.
	    /// </summary>
	    [DllImport (L)] public static extern int AcquisitionManager_pause (bool resumeOnDigitalInput) ;
	    [DllImport (L)] public static extern int AcquisitionManager_resume () ;
	    /// <summary>
	    /// Returns an int that the tests read as the new total run time: extend(10) on a method
	    /// with runTime 60 gives 70.
	    /// </summary>
	    [DllImport (L)] public static extern int AcquisitionManager_extend (int seconds) ;
	    [DllImport (L)] public static extern bool AcquisitionManager_isFinalizingData () ;
	    /// <summary>
	    /// id must match a scalarChannel id in the running method; the tests get
	    /// IXDENEX_CHANNEL_NOT_DEFINED for id 9 when only channel 1 exists.
	    /// </summary>
	    [DllImport (L)] public static extern int AcquisitionManager_writeScalarEntry (int id, double time, double value) ;
	    [DllImport (L)] public static extern int AcquisitionManager_getState () ;
	    [DllImport (L)] public static extern bool AcquisitionManager_isUsingTwoIonSources () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getNumScanModes () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getScanMode (int scanModeIndex) ;
	    /// <summary>
	    /// Data sets are named per ion source and scan mode: with name "scans" the tests expect
	    /// "scans_0_0" and "scans_0_1" for ion source 0 and modes 0 and 1, under getCurrentFolder.
	    /// </summary>
	    [DllImport (L)] public static extern char* AcquisitionManager_getCurrentName (int ionSourceIndex, int scanModeIndex) ;
	    [DllImport (L)] public static extern char* AcquisitionManager_getCurrentFolder () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getMaxNumScans () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getMaxNumMasses () ;
	    [DllImport (L)] public static extern double AcquisitionManager_getRuntime () ;
	    [DllImport (L)] public static extern double AcquisitionManager_getTotalRunTime () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getNumScansDone () ;
	    /// <summary>
	    /// After a run the tests expect getLastScanIndex to equal getNumScansDone minus 1, so scan
	    /// indexes count from 0 across all scan modes.
	    /// </summary>
	    [DllImport (L)] public static extern int AcquisitionManager_getLastScanIndex () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getLastScanModeIndex () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getLastScanIonSource () ;
	    [DllImport (L)] public static extern double AcquisitionManager_getLastRetentionTime () ;
	    [DllImport (L)] public static extern int AcquisitionManager_getLastNumMasses () ;
	    [DllImport (L)] public static extern double AcquisitionManager_getLastTIC () ;
	    /// <summary>
	    /// The tests expect getLastXIC(0, 150) plus getLastXIC(150.01, 2000) to equal getLastTIC to
	    /// six decimals, so the two mass bounds are inclusive windows on the last scan.
	    /// </summary>
	    [DllImport (L)] public static extern double AcquisitionManager_getLastXIC (double startMass, double endMass) ;
	    [DllImport (L)] public static extern double AcquisitionManager_getLastDeltaIC () ;
	    [DllImport (L)] public static extern double AcquisitionManager_getLastDeltaXIC (double startMass, double endMass) ;
	    /// <summary>
	    /// With returnProcessed false the tests expect the output line numbered like the last scan
	    /// mode to carry that scan's TIC.
	    /// </summary>
	    [DllImport (L)] public static extern double AcquisitionManager_getLastAnalogOutput (int line, bool returnProcessed) ;
	    [DllImport (L)] public static extern int AcquisitionManager_getDeltaBackgroundSize (int scanModeIndex) ;
	    [DllImport (L)] public static extern int AcquisitionManager_getWriteBinsPerAMU () ;
	    [DllImport (L)] public static extern int AcquisitionManager_setWriteBinsPerAMU (int binsPerAMU) ;
	    [DllImport (L)] public static extern int AcquisitionManager_getAcquisitionBinsPerAMU () ;
	    /// <summary>
	    /// Bins per AMU set how many mass points a range scan has: at 10 bins, 100 to 300 gives
	    /// (300 - 100) × 10 + 1 = 2001. The tests expect setting it to fail while acquiring,
	    /// leaving 10.
	    /// </summary>
	    [DllImport (L)] public static extern int AcquisitionManager_setAcquisitionBinsPerAMU (int binsPerAMU) ;
	    [DllImport (L)] public static extern int AcquisitionManager_getNumPendingScanCompletedNotifications () ;
	    // ------------------------------
	    [DllImport (L)] public static extern void USBSerialDevice_disconnect (ObrinixCommon.USBSerialDevice* p) ;
	    [DllImport (L)] public static extern bool USBSerialDevice_isConnected (ObrinixCommon.USBSerialDevice* p) ;
	    [DllImport (L)] public static extern int USBSerialDevice_getCOMPort (ObrinixCommon.USBSerialDevice* p) ;
	    /// <summary>
	    /// The MRA valve is its own handle with a _new/_delete pair, and its turnOn, turnOff and
	    /// setSplitFactor report success as bool rather than an int status.
	    /// </summary>
	    [DllImport (L)] public static extern CMS.MRAValve* MRAValve_new () ;
	    [DllImport (L)] public static extern void MRAValve_delete (CMS.MRAValve* p) ;
	    [DllImport (L)] public static extern bool MRAValve_turnOn (CMS.MRAValve* p) ;
	    [DllImport (L)] public static extern bool MRAValve_turnOff (CMS.MRAValve* p) ;
	    [DllImport (L)] public static extern bool MRAValve_setSplitFactor (CMS.MRAValve* p, int factor) ;
	  }
	}
}
