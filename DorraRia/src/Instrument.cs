/*
 * Managed wrappers over a native instrument layer. Instrument holds a native instrument pointer
 * and forwards switch, readback, tune-parameter, mass-range, heater and licence calls to
 * Module1.NativeMethods, casting each managed enum to its native counterpart by value; it never
 * creates that pointer itself, and SimulatedInstrument allocates one in its constructor and
 * deletes it on dispose. InstrumentController is static and forwards state commands such as vent,
 * pumpDown, standby and operate after startController has received an Instrument's pointer through
 * getNative. InstrumentListener hands two callback pointers to a native listener, and
 * USBSerialDevice with its subclass MRAValve wraps a native serial device the same way.
 */
namespace DorraRia
{
	using System;
	using System.Runtime.InteropServices;

	public class DataProcessor

	{

	}

/// <summary>
/// The base class leaves instrument at its default null; only a subclass that assigns it, such as
/// SimulatedInstrument, gives the forwarding methods below a native object to work on.
/// </summary>
public class Instrument : IDisposable{
	  // ------------------------------
	  public void Dispose ()
	  {
	    Dispose (true) ;
	    GC.SuppressFinalize (this) ;
	  }
	  // ------------------------------
	  protected virtual void Dispose (bool disposing)
	  {
	    // XDispose here is private and empty, so disposing a plain Instrument releases nothing
	    // native; SimulatedInstrument does its own cleanup through its Dispose override.
	    if (disposing)
	    {
	      XDispose () ;
	    }
	  }
	  /// <summary>
	  /// Protected so a subclass can store its own native object here after casting it to
	  /// ObrinixCMS.Instrument*; getNative hands the same pointer to
	  /// InstrumentController.startController.
	  /// </summary>
	  protected unsafe ObrinixCMS.Instrument* instrument ;
	  // ------------------------------
	  private void XDispose ()
	  {
	  }
	  // ------------------------------
	  public enum InstrumentSwitch
	  {
	    /// <summary>
	    /// The cast in setInstrumentSwitchOn keeps the integer value, so members map to the native
	    /// enum by position: PositiveIon is 0 and UsingHelium is 9. Reordering members changes
	    /// which native switch is meant.
	    /// </summary>
	    PositiveIon = 0,
	    FullNebulizationGas,
	    StandbyNebulizationGas,
	    SourceGas,
	    CapillaryHeater,
	    SourceGasHeater,
	    TransferLineHeater,
	    PositiveCalibrant,
	    NegativeCalibrant,
	    UsingHelium,
	    /// <summary>
	    /// Follows the last real switch, so its value is the switch count, 10; it is a count, not a
	    /// switch.
	    /// </summary>
	    NumInstrumentSwitches,
	  } ;
	  // ------------------------------
	  public unsafe void setInstrumentSwitchOn (InstrumentSwitch id, bool value)
	  { Module1.NativeMethods.Instrument_setInstrumentSwitchOn( instrument, (ObrinixCMS.InstrumentSwitch) id, value) ; }
	  // ------------------------------
	  public enum BinaryReadback
	  {
	    /// <summary>
	    /// Starts at 0 and rises by one per member; getBinaryReadback passes the value to the
	    /// native enum unchanged, so position here is what selects the readback.
	    /// </summary>
	    CommunicationOK = 0,
	    FirmwareVersionOK,
	    PumpSpeedOK,
	    VacuumOK,
	    SafetySwitchOK,
	    FIASignal,
	    DigitalInput1,
	    DigitalInput2,
	    DigitalInput3,
	    DigitalInput4,
	    PumpPowerRB,
	    HighVoltagesRB,
	    /// <summary>
	    /// PositiveIonRB through UsingHeliumRB follow the same order as InstrumentSwitch, offset by
	    /// 12: SourceGas is 3 and SourceGasRB is 15.
	    /// </summary>
	    PositiveIonRB,
	    FullNebulizationGasRB,
	    StandbyNebulizationGasRB,
	    SourceGasRB,
	    CapillaryHeaterRB,
	    SourceGasHeaterRB,
	    TransferLineHeaterRB,
	    PositiveCalibrantRB,
	    NegativeCalibrantRB,
	    UsingHeliumRB,
	    PiraniCommStatusOK,
	    PumpCommStatusOK,
	    /// <summary>
	    /// Count value, 24.
	    /// </summary>
	    NumBinaryReadbacks,
	  } ;
	  // ------------------------------
	  public unsafe bool getBinaryReadback (BinaryReadback id)
	  { return Module1.NativeMethods.Instrument_getBinaryReadback( instrument, (ObrinixCMS.BinaryReadback) id) ; }
	  // ------------------------------
	  public enum TuneParameter
	  {
	    /// <summary>
	    /// setTuneParameter, getTuneParameter and the UserMin and UserMax getters all cast these
	    /// values to the native enum by number; CapillaryTemperature is 0 and DetectorVoltage is
	    /// 16.
	    /// </summary>
	    CapillaryTemperature = 0,
	    CapillaryVoltage,
	    SourceGasTemperature,
	    TransferLineTemperature,
	    ESIVoltage,
	    APCICoronaDischarge,
	    SourceVoltageOffset,
	    SourceVoltageSpan,
	    ExtractionElectrode,
	    HexapoleBias,
	    HexapoleRFOffset,
	    HexapoleRFSpan,
	    IonEnergyOffset,
	    IonEnergySpan,
	    ResolutionOffset,
	    ResolutionSpan,
	    DetectorVoltage,
	    /// <summary>
	    /// Count value, 17.
	    /// </summary>
	    NumTuneParameters,
	  } ;
	  // ------------------------------
	  public unsafe void setTuneParameter (TuneParameter id, double value)
	  { Module1.NativeMethods.Instrument_setTuneParameter( instrument, (ObrinixCMS.TuneParameter) id, value) ; }
	  // ------------------------------
	  public unsafe double getTuneParameter (TuneParameter id)
	  { return Module1.NativeMethods.Instrument_getTuneParameter( instrument, (ObrinixCMS.TuneParameter) id) ; }
	  // ------------------------------
	  public unsafe double getTuneParameterUserMin (TuneParameter id)
	  { return Module1.NativeMethods.Instrument_getTuneParameterUserMin( instrument, (ObrinixCMS.TuneParameter) id) ; }
	  // ------------------------------
	  public unsafe double getTuneParameterUserMax (TuneParameter id)
	  { return Module1.NativeMethods.Instrument_getTuneParameterUserMax( instrument, (ObrinixCMS.TuneParameter) id) ; }
	  // ------------------------------
	  public enum SourceType
	  {
	    /// <summary>
	    /// Used by getSourceType, getSourceGasTemperatureUserMax and SimulatedInstrument alike;
	    /// NO_SOURCE is 0, which is also the enum's default.
	    /// </summary>
	    NO_SOURCE = 0 ,
	    ESI_SOURCE ,
	    APCI_SOURCE ,
	    DART_SOURCE ,
	    VAPCI_SOURCE ,
	    ESI_OPSI_SOURCE ,
	  } ;
	  // ------------------------------
	  public unsafe double getSourceGasTemperatureUserMax (SourceType srcType)
	  { return Module1.NativeMethods.Instrument_getSourceGasTemperatureUserMax( instrument, (ObrinixCMS.SourceType) srcType) ; }
	  // ------------------------------
	  public enum NumberReadback
	  {
	    PiraniPressureRB = 0,
	    TurboSpeedRB,
	    CapillaryTemperatureRB,
	    SourceGasTemperatureRB,
	    TransferLineTemperatureRB,
	    CapillaryVoltageRB,
	    SourceVoltageRB,
	    ExtractionElectrodeRB,
	    HexapoleBiasRB,
	    PoleBiasRB,
	    HexapoleRFRB,
	    RectifiedRFRB,
	    ESIVoltageRB,
	    APCICurrentRB,
	    DetectorVoltageRB,
	    DynodeVoltageRB,
	    DC1RB,
	    DC2RB,
	    /// <summary>
	    /// Count value, 18; PiraniPressureRB is 0 and DC2RB is 17.
	    /// </summary>
	    NumNumberReadbacks,
	  } ;
	  // ------------------------------
	  public unsafe double getNumberReadback (NumberReadback id)
	  { return Module1.NativeMethods.Instrument_getNumberReadback( instrument, (ObrinixCMS.NumberReadback) id) ; }
	  // ------------------------------
	  public unsafe double readAnalogInput (int line)
	  { return Module1.NativeMethods.Instrument_readAnalogInput(instrument, line) ; }
	  // ------------------------------
	  public unsafe string getFirmwareVersion ()
	  {
	    // Copies the null-terminated native text into a managed string; unlike the
	    // InstrumentController string getters further down, no Module1.free follows.
	    return  new string (Module1.NativeMethods.Instrument_getFirmwareVersion( instrument)) ;
	  }
	  // ------------------------------
	  public unsafe string getSerialNumber ()
	  {
	    return new string (Module1.NativeMethods.Instrument_getSerialNumber( instrument)) ;
	  }
	  // ------------------------------
	  public unsafe double getMinMass ()
	  { return Module1.NativeMethods.Instrument_getMinMass( instrument) ; }
	  // ------------------------------
	  public unsafe double getMaxMass ()
	  { return Module1.NativeMethods.Instrument_getMaxMass( instrument) ; }
	  // ------------------------------
	  public unsafe double getMinInstrumentMass ()
	  { return Module1.NativeMethods.Instrument_getMinInstrumentMass( instrument) ; }
	  // ------------------------------
	  public unsafe double getMaxInstrumentMass ()
	  { return Module1.NativeMethods.Instrument_getMaxInstrumentMass( instrument) ; }
	  // ------------------------------
	  public unsafe double getMaxScanSpeed ()
	  { return Module1.NativeMethods.Instrument_getMaxScanSpeed( instrument) ; }
	  // ------------------------------
	  public enum HardwareType
	  {
	    /// <summary>
	    /// getHardwareType casts the native integer straight into this enum: CMS is 0 and CMS_C is
	    /// 6, and a native value outside that range still casts without error.
	    /// </summary>
	    CMS = 0,
	    CMS_S,
	    CMS_L,
	    CMS_OEM,
	    CMS_S_OEM,
	    CMS_L_OEM,
	    CMS_C,
	  } ;
	  // ------------------------------
	  public unsafe HardwareType getHardwareType ()
	  { return (HardwareType) Module1.NativeMethods.Instrument_getHardwareType( instrument) ; }
	  // ------------------------------
	  public unsafe SourceType getSourceType ()
	  { return (SourceType) Module1.NativeMethods.Instrument_getSourceType( instrument) ; }
	  // ------------------------------
	  public unsafe int getPumpDownRemainingSeconds ()
	  { return Module1.NativeMethods.Instrument_getPumpDownRemainingSeconds( instrument) ; }
	  // ------------------------------
	  public unsafe void ignoreRemainingPumpDownTime ()
	  { Module1.NativeMethods.Instrument_ignoreRemainingPumpDownTime( instrument) ; }
	  // ------------------------------
	  public unsafe string getDefaultTuneParameters (bool isEsi, bool isNegative)
	  {
	    // Both flags are forwarded as given, and the native text comes back copied into a managed
	    // string with no free afterwards.
	    return new string (Module1.NativeMethods.Instrument_getDefaultTuneParameters(instrument, isEsi, isNegative)) ;
	  }
	  // ------------------------------
	  public unsafe string getDefaultIonSourceOptimization (bool isEsi, bool isNegative)

	  {
	    return new string (Module1.NativeMethods.Instrument_getDefaultIonSourceOptimization(instrument, isEsi, isNegative)) ;
	  }
	  // ------------------------------
	  public enum HeaterId
	  {
	    /// <summary>
	    /// Values 0 to 2 follow the same order as CapillaryHeater, SourceGasHeater and
	    /// TransferLineHeater, which are 4 to 6 in InstrumentSwitch.
	    /// </summary>
	    CapillaryHeaterId = 0,
	    SourceGasHeaterId,
	    TransferLineHeaterId,
	  } ;
	
	  // ------------------------------
	  public unsafe bool isHeaterTemperatureEquilibrated (HeaterId id)
	  { return Module1.NativeMethods.Instrument_isHeaterTemperatureEquilibrated(instrument, (ObrinixCMS.HeaterId) id) ; }
	  // ------------------------------
	  public unsafe bool isHeaterTemperatureWithinMaximum (HeaterId id)
	  { return Module1.NativeMethods.Instrument_isHeaterTemperatureWithinMaximum(instrument, (ObrinixCMS.HeaterId) id) ; }
	  // ------------------------------
	  public enum LicensableUpgrade
	  {
	    /// <summary>
	    /// APCI_IonSource is 0 and Avant_HPLC_Peripheral is 6, with NumLicensableUpgrades, 7, as
	    /// the count; SimulatedInstrument uses this same numbering when it sets simulated licences.
	    /// </summary>
	    APCI_IonSource,
	    ASAP_IonSource,
	    ESI_OPSI_IonSource,
	    Plate_Express_Peripheral,
	    Isocratic_Pump_Peripheral,
	    MRA_Valve_Peripheral,
	    Avant_HPLC_Peripheral,
	    NumLicensableUpgrades,
	  } ;
	  // ------------------------------
	  public unsafe bool isLicensedUpgrade (LicensableUpgrade upgrade)
	  { return Module1.NativeMethods.Instrument_isLicensedUpgrade(instrument, (ObrinixCMS.LicensableUpgrade) upgrade) ; }
	  // ------------------------------
	  public  unsafe ObrinixCMS.Instrument* getNative () { return instrument ; }
	};


/// <summary>
/// All members are static and work on native controller state rather than on a managed instance;
/// only startController takes an Instrument.
/// </summary>
public class InstrumentController {
	    /// <summary>
	    /// getState casts the native integer straight into this enum: Fault is 0 and Operate is 5.
	    /// </summary>
	    public enum InstrumentState
	    {
	        Fault,
	        Initializing,
	        Vented,
	        PumpingDown,
	        Standby,
	        Operate
	    }
	    /// <summary>
	    /// getOperationMode casts into these values: Idle is 0 and Acquiring is 3.
	    /// </summary>
	    public enum OperationMode {
	        Idle,
	        Tuning,
	        AutoTuning,
	        Acquiring
	    }

	    /// <summary>
	    /// Single-bit flags that combine in the uint from getOperatePreventers; test each with a
	    /// bitwise AND. For example 0x0A means PumpOff (0x02) and VacuumTooHigh (0x08) are both
	    /// set, and 0 means none is.
	    /// </summary>
	    public enum OperatePreventer
	    {
	        NoCommunication = 0x01,
	        PumpOff = 0x02,
	        PumpSpeedTooLow = 0x04,
	        VacuumTooHigh = 0x08,
	        WaitingAfterPumpDown = 0x10,
	        NoIonSource = 0x20,
	        SafetySwitchTripped = 0x40,
	        IncompatibleFirmware = 0x80
	    }

	    /// <summary>
	    /// Passes the pointer from instrument.getNative, so the Instrument must hold a native
	    /// object; a plain Instrument, or a SimulatedInstrument after Dispose, hands over null.
	    /// </summary>
	    public static unsafe ErrorCode startController(Instrument instrument)
		{ return (ErrorCode) Module1.NativeMethods.InstrumentController_startController( instrument.getNative()) ; }
	  // ------------------------------
	    public static ErrorCode stopController () {
	        return (ErrorCode) Module1.NativeMethods.InstrumentController_stopController();
	    }
	  // ------------------------------
	  public static ErrorCode vent ()
	  { return (ErrorCode) Module1.NativeMethods.InstrumentController_vent() ; }
	  // ------------------------------
	  public static ErrorCode pumpDown ()
	  { return (ErrorCode) Module1.NativeMethods.InstrumentController_pumpDown() ; }
	  // ------------------------------
	  public static ErrorCode operate ()
	  { return (ErrorCode) Module1.NativeMethods.InstrumentController_operate() ; }
	  // ------------------------------
	  public static ErrorCode standby ()
	  { return (ErrorCode) Module1.NativeMethods.InstrumentController_standby() ; }
	  // ------------------------------
	  public unsafe static string getIonSourceOptimization ()
	  {
	    // This buffer is released here: the text is copied into a managed string first, and only
	    // then is the pointer passed to Module1.free, since reading it after the free would touch
	    // released memory.
	    char* nativeString = Module1.NativeMethods.InstrumentController_getIonSourceOptimization() ;
	    string s = new String(nativeString);
	    Module1.free(nativeString) ;
	    return s ;
	  }
	  // ------------------------------
	  public unsafe static string getTuneParameters ()
	  {
	    // Same copy-then-free order as getIonSourceOptimization.
	    char* nativeString = Module1.NativeMethods.InstrumentController_getTuneParameters() ;
	    string s = new String(nativeString) ;
	    Module1.free(nativeString) ;
	    return s ;
	  }
	  // ------------------------------
	  public static bool canOperate () {
	    // Returns a plain yes or no; getOperatePreventers below returns a bitmask to be read with
	    // the OperatePreventer flags.
	    return Module1.NativeMethods.InstrumentController_canOperate();
	  }
	  // ------------------------------
	  public static uint getOperatePreventers () {
	    return Module1.NativeMethods.InstrumentController_getOperatePreventers();
	  }
	  // ------------------------------
	  public static bool canStandby () {
	    return Module1.NativeMethods.InstrumentController_canStandby();
	  }
	  // ------------------------------
	  public static bool canVent () {
	    return Module1.NativeMethods.InstrumentController_canVent();
	  }
	  // ------------------------------
	  public static bool canPumpDown () {
	    return Module1.NativeMethods.InstrumentController_canPumpDown();
	  }
	  // ------------------------------
	  public static InstrumentState getState ()
	  { return (InstrumentState) Module1.NativeMethods.InstrumentController_getState() ; }
	  // ------------------------------
	  public static OperationMode getOperationMode ()
	  { return (OperationMode) Module1.NativeMethods.InstrumentController_getOperationMode() ; }
	  // ------------------------------
	  public unsafe static string getSoftwareVersion ()
	  {
	    // Copied into a managed string with no Module1.free afterwards, unlike the two getters
	    // above.
	    return new string (Module1.NativeMethods.InstrumentController_getSoftwareVersion()) ;
	  }
	  // ------------------------------
	  public static ErrorCode configureDigitalOutputOnStandby (int channel,  bool value)

	  { return (ErrorCode) Module1.NativeMethods.InstrumentController_configureDigitalOutputOnStandby(channel, value) ; }
	}

	// ------------------------------
public partial class InstrumentListener : IDisposable{
	  // ------------------------------
	  private delegate void ErrorReportedDelegate (System.Int32 code, System.Int32 severity) ;
	  // ------------------------------
	  private StatusUpdatedDelegate statusDelegate ;

	  /// <summary>
	  /// The field above uses this type before its declaration; C# allows members in any order
	  /// within a class, so this has no effect.
	  /// </summary>
	  private delegate void StatusUpdatedDelegate () ;

	  /// <summary>
	  /// Both delegate fields keep their delegates reachable for this object's lifetime, since
	  /// native code only holds the raw function pointers made from them.
	  /// </summary>
	  private ErrorReportedDelegate errorDelegate ;
	  /// <summary>
	  /// Owned by this object from the constructor until XDispose deletes it.
	  /// </summary>
	  private unsafe NativeInstrumentListener* listener ;
	  // ------------------------------
	  public unsafe InstrumentListener ()
	  {
	    // Delegates bound to virtual methods call the most derived override; the status pointer is
	    // passed first and the error pointer second.
	    statusDelegate = new StatusUpdatedDelegate (onStatusUpdated) ;
	    errorDelegate = new ErrorReportedDelegate (onErrorReported) ;
	    listener = Module1.NativeMethods.NativeInstrumentListener_new (Marshal.GetFunctionPointerForDelegate (statusDelegate),
	      Marshal.GetFunctionPointerForDelegate (errorDelegate)) ;
	  }
	  // ------------------------------
	  private unsafe void XDispose ()
	  {
	    // Deletes the native listener, then clears the pointer so it no longer refers to released
	    // memory.
	    Module1.NativeMethods.NativeInstrumentListener_delete (listener) ;
	    listener = null ;
	  }
	  // ------------------------------
	  protected virtual void onStatusUpdated ()
	  {
	  }
	  // ------------------------------
	  protected virtual void onErrorReported (int code, int severity)
	  {
	  }
	  // ------------------------------
	  public void Dispose ()
	  {
	    Dispose (true) ;
	    GC.SuppressFinalize (this) ;
	  }
	  // ------------------------------
	  protected virtual void Dispose (bool disposing)
	  {
	    // Only the disposing path deletes the native listener.
	    if (disposing)
	    {
	      XDispose () ;
	    }
	  }
	};
}

namespace DorraRia
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Holds a native serial-device pointer that it never allocates; subclasses such as MRAValve
	/// assign usbDevice and free it, while disconnect, isConnected and getCOMPort forward whatever
	/// pointer is there.
	/// </summary>
	public class USBSerialDevice : IDisposable {


		public unsafe USBSerialDevice()
		{
			// The base constructor runs before any subclass constructor, so this null is replaced
			// when MRAValve stores its native valve.
			this.usbDevice = null;
		}
		/// <summary>
		/// Empty, so disposing a plain USBSerialDevice frees nothing native.
		/// </summary>
		private void XDispose()
		{
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// MarshalAs on a parameter only affects interop marshaling; for an ordinary managed call
		/// it changes nothing.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.XDispose();
			}
		}
		public unsafe void disconnect()
		{
			Module1.NativeMethods.USBSerialDevice_disconnect( this.usbDevice);
		}
		public unsafe bool isConnected()
		{
			return Module1.NativeMethods.USBSerialDevice_isConnected( this.usbDevice);
		}
		public unsafe int getCOMPort()
		{
			return Module1.NativeMethods.USBSerialDevice_getCOMPort(this.usbDevice);
		}
		/// <summary>
		/// Protected so subclasses can set it; it is typed as the common device base, and MRAValve
		/// casts it back to its own native type for each call.
		/// </summary>
		protected unsafe ObrinixCommon.USBSerialDevice* usbDevice;
	}
}

namespace DorraRia

{
	using System;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	public partial class MRAValve : USBSerialDevice
	{
		/// <summary>
		/// Runs after USBSerialDevice has set usbDevice to null and stores the new native valve as
		/// the base device pointer; a C# pointer cast keeps the address unchanged.
		/// </summary>
		public unsafe MRAValve()
		{
			this.usbDevice = (ObrinixCommon.USBSerialDevice*)Module1.NativeMethods.MRAValve_new();
		}
		/// <summary>
		/// Private, so it does not replace USBSerialDevice's XDispose; only this class's Dispose
		/// override reaches it.
		/// </summary>
		private unsafe void XDispose()
		{
			// Casts the stored pointer back to the valve type before deleting, then nulls it so
			// any later call forwards null.
			Module1.NativeMethods.MRAValve_delete((ObrinixCMS.MRAValve*)this.usbDevice);
			this.usbDevice = null;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool turnOn()
		{
			// Each valve call casts usbDevice back to the valve type; after Dispose that pointer
			// is null and the null is what gets forwarded.
			return Module1.NativeMethods.MRAValve_turnOn( (ObrinixCMS.MRAValve*)this.usbDevice);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool turnOff()
		{
			return Module1.NativeMethods.MRAValve_turnOff( (ObrinixCMS.MRAValve*)this.usbDevice);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool setSplitFactor(int factor)
		{
			return Module1.NativeMethods.MRAValve_setSplitFactor( (ObrinixCMS.MRAValve*)this.usbDevice, factor);
		}
		/// <summary>
		/// On .NET Framework this attribute lets corrupted-state exceptions, such as access
		/// violations from native code, reach this method's handlers.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					// The native delete runs first; the finally makes sure base.Dispose(true)
					// still runs if it throws.
					this.XDispose();
				}
				finally
				{
					// Reaches USBSerialDevice's own empty XDispose, not the private one in this
					// class, so the valve is deleted only by the call above.
					base.Dispose(true);
				}
				// Returns so the base is not disposed a second time with false.
				return;
			}
			// The non-disposing path frees nothing native, here or in the base.
			base.Dispose(false);
		}
	}
}
namespace DorraRia
{
	using System;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	public partial class SimulatedInstrument : Instrument
	{
		/// <summary>
		/// Instrument's constructor runs first and leaves the pointer null; this replaces it with a
		/// native simulated instrument, which getNative then hands to
		/// InstrumentController.startController.
		/// </summary>
		public unsafe SimulatedInstrument()
		{
			this.instrument = (ObrinixCMS.Instrument*)Module1.NativeMethods.SimulatedInstrument_new();
		}
		/// <summary>
		/// Private and separate from Instrument's empty XDispose; only the Dispose override below
		/// calls it.
		/// </summary>
		private unsafe void XDispose()
		{
			// Deletes through the simulated type, then nulls the pointer so getNative returns null
			// afterwards.
			Module1.NativeMethods.SimulatedInstrument_delete((ObrinixCMS.SimulatedInstrument*)this.instrument);
			this.instrument = null;
		}
		public unsafe void setHardwareType(Instrument.HardwareType hwType)
		{
			// setHardwareType and setSimulatedHardwareType call the same native setter with the
			// same cast.
			Module1.NativeMethods.SimulatedInstrument_setHardwareType((ObrinixCMS.SimulatedInstrument*)this.instrument, (ObrinixCMS.HardwareType)hwType);
		}
		public unsafe void setSourceType(Instrument.SourceType srcType)
		{
			// setSourceType and setSimulatedSourceType likewise call the same native setter.
			Module1.NativeMethods.SimulatedInstrument_setSourceType((ObrinixCMS.SimulatedInstrument*)this.instrument, (ObrinixCMS.SourceType)srcType);
		}
		public unsafe void setSimulatedHardwareType(Instrument.HardwareType hwType)
		{
			Module1.NativeMethods.SimulatedInstrument_setHardwareType((ObrinixCMS.SimulatedInstrument*)this.instrument, (ObrinixCMS.HardwareType)hwType);
		}
		public unsafe Instrument.HardwareType getSimulatedHardwareType()
		{
			// The native value is cast straight into Instrument.HardwareType by number.
			return (Instrument.HardwareType)Module1.NativeMethods.SimulatedInstrument_getHardwareType((ObrinixCMS.SimulatedInstrument*)this.instrument);
		}
		public unsafe void setSimulatedSourceType(Instrument.SourceType srcType)
		{
			Module1.NativeMethods.SimulatedInstrument_setSourceType((ObrinixCMS.SimulatedInstrument*)this.instrument, (ObrinixCMS.SourceType)srcType);
		}
		public unsafe Instrument.SourceType getSimulatedSourceType()
		{
			return (Instrument.SourceType)Module1.NativeMethods.SimulatedInstrument_getSourceType((ObrinixCMS.SimulatedInstrument*)this.instrument);
		}
		public unsafe void setSimulatedLicensedUpgrade(Instrument.LicensableUpgrade upgrade, [MarshalAs(UnmanagedType.U1)] bool value)
		{
			// Uses the same LicensableUpgrade numbering as Instrument.isLicensedUpgrade.
			Module1.NativeMethods.SimulatedInstrument_setLicensedUpgrade((ObrinixCMS.SimulatedInstrument*)this.instrument, (ObrinixCMS.LicensableUpgrade)upgrade, value);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool getSimulatedLicensedUpgrade(Instrument.LicensableUpgrade upgrade)
		{
			return Module1.NativeMethods.SimulatedInstrument_getLicensedUpgrade((ObrinixCMS.SimulatedInstrument*)this.instrument, (ObrinixCMS.LicensableUpgrade) upgrade);
		}
		public unsafe void setCommOK([MarshalAs(UnmanagedType.U1)] bool value)
		{
			Module1.NativeMethods.SimulatedInstrument_setCommOK( (ObrinixCMS.SimulatedInstrument*)this.instrument, value);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool getCommOK()
		{
			return Module1.NativeMethods.SimulatedInstrument_getCommOK( (ObrinixCMS.SimulatedInstrument*)this.instrument);
		}
		public unsafe void setSafetySwitch([MarshalAs(UnmanagedType.U1)] bool value)
		{
			Module1.NativeMethods.SimulatedInstrument_setSafetySwitch( (ObrinixCMS.SimulatedInstrument*)this.instrument, value);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool getSafetySwitch()
		{
			return Module1.NativeMethods.SimulatedInstrument_getSafetySwitch( (ObrinixCMS.SimulatedInstrument*)this.instrument);
		}
		public unsafe void setFiaSignal([MarshalAs(UnmanagedType.U1)] bool value)
		{
			Module1.NativeMethods.SimulatedInstrument_setFiaSignal( (ObrinixCMS.SimulatedInstrument*)this.instrument, value);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public  unsafe bool getFiaSignal()
		{
			return Module1.NativeMethods.SimulatedInstrument_getFiaSignal( (ObrinixCMS.SimulatedInstrument*)this.instrument);
		}
		public unsafe void setDigitalInput(int index, [MarshalAs(UnmanagedType.U1)] bool value)
		{
			Module1.NativeMethods.SimulatedInstrument_setDigitalInput( (ObrinixCMS.SimulatedInstrument*)this.instrument, index, value);
		}
		public unsafe void forceScanFailure()
		{
			// Takes no arguments and returns nothing, so any effect shows up only through later
			// native calls.
			Module1.NativeMethods.SimulatedInstrument_forceScanFailure( (ObrinixCMS.SimulatedInstrument*)this.instrument);
		}
		/// <summary>
		/// Lets corrupted-state exceptions from the native delete reach the try and finally below
		/// on .NET Framework.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					// The native delete comes first; the finally still runs base.Dispose(true),
					// which reaches Instrument's own empty XDispose.
					this.XDispose();
				}
				finally
				{
					base.Dispose(true);
				}
				// Stops here so base.Dispose(false) does not also run.
				return;
			}
			base.Dispose(false);
		}
	}
}
