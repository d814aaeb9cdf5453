/*
 * Wraps a native acquisition engine for managed callers. AcquisitionListener binds four delegates
 * to its own virtual handlers, turns them into function pointers and hands them to a native
 * listener object, so a subclass that overrides onAcquisitionReady, onAcquisitionStarted,
 * onScanCompleted or onAcquisitionFinished receives those native events until Dispose deletes the
 * native listener. AcquisitionManager is a set of static pass-through calls into
 * Module1.NativeMethods that start, pause, resume, extend and stop a run and read scan results,
 * turning integers into ErrorCode, AcquisitionState or AcquisitionScanMode by plain casts. The
 * only managed state is the listener's native pointer and its delegates.
 */
namespace DorraRia {
	using System ;
	using System.Runtime.InteropServices ;

	public partial class AcquisitionListener : IDisposable
	{
	  // ------------------------------
	  public void Dispose()
	  {
	    // Runs the shared cleanup path with disposing set to true, which is the path that deletes
	    // the native listener; the finalizer is then suppressed because that cleanup has already
	    // happened.
	    Dispose (true) ;
	    GC.SuppressFinalize (this) ;
	  }
	  // ------------------------------
	  protected virtual void Dispose (bool disposing)
	  {
	    // Only the explicit Dispose path deletes the native listener; a call with disposing false
	    // leaves the native object in place.
	    if (disposing)
	    {
	      XDispose () ;
	    }
	  }
	  // ------------------------------
	  private delegate void AcquisitionReadyDelegate () ;
	  private delegate void AcquisitionStartedDelegate () ;
	  /// <summary>
	  /// These delegate types fix the signatures native code calls back with; ScanCompletedDelegate
	  /// carries one 32-bit index, which matches the int parameter of onScanCompleted.
	  /// </summary>
	  private delegate void ScanCompletedDelegate (System.Int32 index) ;
	  private delegate void AcquisitionFinishedDelegate () ;
	  // ------------------------------
	  private AcquisitionReadyDelegate readyDelegate ;
	  /// <summary>
	  /// The delegates live in fields so they stay reachable as long as this object does; native
	  /// code holds only raw function pointers made from them, and a collected delegate would leave
	  /// those pointers dangling.
	  /// </summary>
	  private AcquisitionStartedDelegate startedDelegate ;
	  private ScanCompletedDelegate scanDelegate ;
	  private AcquisitionFinishedDelegate finishedDelegate ;
	  // ------------------------------
	  private unsafe NativeAcquisitionListener* listener ;
	  // ------------------------------
	  public unsafe AcquisitionListener ()
	  {
	    // A delegate created from a virtual instance method binds to the most derived override, so
	    // a subclass's handlers are the ones native code reaches, even though the wiring happens
	    // in this base constructor.
	    readyDelegate = new AcquisitionReadyDelegate (onAcquisitionReady) ;
	    startedDelegate = new AcquisitionStartedDelegate (onAcquisitionStarted) ;
	    scanDelegate = new ScanCompletedDelegate (onScanCompleted) ;
	    finishedDelegate = new AcquisitionFinishedDelegate (onAcquisitionFinished) ;
	    // The four pointers go in a fixed order: ready, started, scan completed, finished. The
	    // returned native listener is owned by this object until XDispose deletes it.
	    listener = Module1.NativeMethods.NativeAcquisitionListener_new (Marshal.GetFunctionPointerForDelegate (readyDelegate),
	      Marshal.GetFunctionPointerForDelegate (startedDelegate), Marshal.GetFunctionPointerForDelegate (scanDelegate),
	      Marshal.GetFunctionPointerForDelegate (finishedDelegate)) ;
	  }
	  // ------------------------------
	  private unsafe void XDispose ()
	  {
	    // Deletes the native listener first, then clears the pointer so this object no longer
	    // refers to released native memory.
	    Module1.NativeMethods.NativeAcquisitionListener_delete (listener) ;
	    listener = null ;
	  }
	  // ------------------------------
	  protected virtual void onAcquisitionReady ()
	  {
	  }
	  // ------------------------------
	  protected virtual void onAcquisitionStarted ()
	  {
	  }
	  // ------------------------------
	  protected virtual void onScanCompleted (int index)
	  {
	  }
	  // ------------------------------
	  protected virtual void onAcquisitionFinished ()
	  {
	  }
	  // ------------------------------
	}

	// ------------------------------
	public class AcquisitionManager
	{
	  // ------------------------------
	    public enum AcquisitionState
	    {
	        /// <summary>
	        /// getState casts the native integer straight into this enum, so these numbers decide
	        /// how native results are read; changing them changes the meaning of every state
	        /// returned.
	        /// </summary>
	        Prevented = 0,
	        Ready, // 1
	        Waiting, // 2
	        Underway, // 3
	        Paused, // 4
	    }
	  public enum AcquisitionScanMode
	  {
	    /// <summary>
	    /// getScanMode casts the native integer into these explicit values; ASM_Unknown is 0, which
	    /// is also the enum's default.
	    /// </summary>
	    ASM_Unknown = 0,
	    ASM_CMS_SIM = 1,
	    ASM_CMS_Range = 2,
	  } ;
	  // ------------------------------
	  public static bool canPerformSwitching () {
	    // Every static member of this class forwards straight to the native AcquisitionManager
	    // entry point of the same name and keeps no managed state, so each result reflects native
	    // state at the moment of the call.
	    return Module1.NativeMethods.AcquisitionManager_canPerformSwitching();
	  }
	  // ------------------------------
	  public static bool canCalculateDeltaData () {
	    return Module1.NativeMethods.AcquisitionManager_canCalculateDeltaData();
	  }
	  // ------------------------------
	  public static int getMinRangeScanTime () {
	    return Module1.NativeMethods.AcquisitionManager_getMinRangeScanTime();
	  }
	  // ------------------------------
	  public static int getMinSIMDwellTime () {
	    return Module1.NativeMethods.AcquisitionManager_getMinSIMDwellTime();
	  }
	  // ------------------------------
	  public static int getMaxRangeScanTime () {
	    return Module1.NativeMethods.AcquisitionManager_getMaxRangeScanTime();
	  }
	  // ------------------------------
	  public static int getMaxSIMDwellTime () {
	    return Module1.NativeMethods.AcquisitionManager_getMaxSIMDwellTime();
	  }
	  // ------------------------------
	  public static ErrorCode start (string method, string folder, string name)
	  { return (ErrorCode) Module1.NativeMethods.AcquisitionManager_start(method, folder, name) ; }
	  // ------------------------------
	  public static ErrorCode stop () {
	    // The native status integer is cast to ErrorCode with no check; a value with no named
	    // ErrorCode member still casts and comes back as an unnamed value.
	    return (ErrorCode) Module1.NativeMethods.AcquisitionManager_stop() ;
	  }
	  // ------------------------------
	  public static ErrorCode pause (bool resumeOnDigitalInput) {
	    // resumeOnDigitalInput is forwarded as given; resume below is the explicit call that ends
	    // a pause.
	    return (ErrorCode) Module1.NativeMethods.AcquisitionManager_pause(resumeOnDigitalInput) ;
	  }
	  // ------------------------------
	  public static ErrorCode resume () {
	    return (ErrorCode) Module1.NativeMethods.AcquisitionManager_resume() ;
	  }
	  // ------------------------------
	  public static int extend (int seconds) {
	    // Returns the native int as is rather than converting it to an ErrorCode like the other
	    // run-control calls.
	    return Module1.NativeMethods.AcquisitionManager_extend(seconds) ;
	  }
	  // ------------------------------
	  public static bool isFinalizingData () {
	    return Module1.NativeMethods.AcquisitionManager_isFinalizingData();
	  }
	  // ------------------------------
	  public static ErrorCode writeScalarEntry (int id, double time, double value)
	  { return (ErrorCode) Module1.NativeMethods.AcquisitionManager_writeScalarEntry(id, time, value) ; }
	  // ------------------------------
	  public static AcquisitionState getState ()
	  { return (AcquisitionState) Module1.NativeMethods.AcquisitionManager_getState() ; }
	  // ------------------------------
	  public static bool isUsingTwoIonSources () {
	    return Module1.NativeMethods.AcquisitionManager_isUsingTwoIonSources();
	  }
	  // ------------------------------
	  public static int getNumScanModes () {
	    return Module1.NativeMethods.AcquisitionManager_getNumScanModes();
	  }
	  // ------------------------------
	  public static AcquisitionScanMode getScanMode (int scanModeIndex)
	  { return (AcquisitionScanMode) Module1.NativeMethods.AcquisitionManager_getScanMode(scanModeIndex) ; }
	  // ------------------------------
	    public unsafe static string getCurrentName(int ionSourceIndex, int scanModeIndex)  {
	        // The native string is copied into a managed string and the pointer is not freed here.
	        // new string(char*) reads up to the first null character, so the native text must be
	        // null terminated.
	        return new string(Module1.NativeMethods.AcquisitionManager_getCurrentName(ionSourceIndex, scanModeIndex)) ;
	    }
	    // ------------------------------
	    public static String getCurrentName (int ionSourceIndex) {
	        // Passes scan mode index 0, so this overload reads the name for the first scan mode of
	        // the given ion source.
	        return getCurrentName(ionSourceIndex, 0);
	    }
	  // ------------------------------
	  public unsafe static string getCurrentFolder ()
	  {
	    // Copies the null-terminated native text into a managed string in the same way
	    // getCurrentName does.
	    return new string (Module1.NativeMethods.AcquisitionManager_getCurrentFolder()) ;
	  }
	  // ------------------------------
	  public static int getMaxNumScans () {
	    return Module1.NativeMethods.AcquisitionManager_getMaxNumScans();
	  }
	  // ------------------------------
	  public static int getMaxNumMasses () {
	    return Module1.NativeMethods.AcquisitionManager_getMaxNumMasses();
	  }
	  // ------------------------------
	  public static double getRuntime () {
	    return Module1.NativeMethods.AcquisitionManager_getRuntime();
	  }
	  // ------------------------------
	  public static double getTotalRunTime () {
	    return Module1.NativeMethods.AcquisitionManager_getTotalRunTime();
	  }
	  // ------------------------------
	  public static int getNumScansDone () {
	    return Module1.NativeMethods.AcquisitionManager_getNumScansDone();
	  }
	  // ------------------------------
	  public static int getLastScanIndex () {
	    // Each getLast call queries native state on its own; nothing here reads them together as
	    // one snapshot.
	    return Module1.NativeMethods.AcquisitionManager_getLastScanIndex();
	  }
	  // ------------------------------
	  public static int getLastScanModeIndex () {
	    return Module1.NativeMethods.AcquisitionManager_getLastScanModeIndex();
	  }
	  // ------------------------------
	  public static int getLastScanIonSource () {
	    return Module1.NativeMethods.AcquisitionManager_getLastScanIonSource();
	  }
	  // ------------------------------
	  public static double getLastRetentionTime () {
	    return Module1.NativeMethods.AcquisitionManager_getLastRetentionTime();
	  }
	  // ------------------------------
	  public static int getLastNumMasses () {
	    return Module1.NativeMethods.AcquisitionManager_getLastNumMasses();
	  }
	  // ------------------------------
	  public static double getLastTIC () {
	    return Module1.NativeMethods.AcquisitionManager_getLastTIC();
	  }
	  // ------------------------------
	  public static double getLastXIC (double startMass, double endMass)
	  { return Module1.NativeMethods.AcquisitionManager_getLastXIC(startMass, endMass) ; }
	  // ------------------------------
	  public static double getLastDeltaIC () {
	    return Module1.NativeMethods.AcquisitionManager_getLastDeltaIC();
	  }
	  // ------------------------------
	  public static double getLastDeltaXIC (double startMass, double endMass)
	  { return Module1.NativeMethods.AcquisitionManager_getLastDeltaXIC( startMass, endMass) ; }
	  // ------------------------------
	  public static double getLastAnalogOutput (int line, bool returnProcessed)
	  { return Module1.NativeMethods.AcquisitionManager_getLastAnalogOutput(line, returnProcessed) ; }
	  // ------------------------------
	  public static int getDeltaBackgroundSize (int scanModeIndex)
	  { return Module1.NativeMethods.AcquisitionManager_getDeltaBackgroundSize(scanModeIndex) ; }
	  // ------------------------------
	  public static int getWriteBinsPerAMU ()
	  {return Module1.NativeMethods.AcquisitionManager_getWriteBinsPerAMU() ;}
	  // ------------------------------
	  public static ErrorCode setWriteBinsPerAMU (int binsPerAMU)
	  { return (ErrorCode) Module1.NativeMethods.AcquisitionManager_setWriteBinsPerAMU(binsPerAMU) ; }
	  // ------------------------------
	  public static int getAcquisitionBinsPerAMU ()
	  {return Module1.NativeMethods.AcquisitionManager_getAcquisitionBinsPerAMU() ;}
	  // ------------------------------
	  public static ErrorCode setAcquisitionBinsPerAMU (int binsPerAMU)
	  { return (ErrorCode) Module1.NativeMethods.AcquisitionManager_setAcquisitionBinsPerAMU(binsPerAMU) ; }
	  // ------------------------------
	  public static int getNumPendingScanCompletedNotifications () {
	    // Returns the native count unchanged; no managed queue sits between it and the caller.
	    return Module1.NativeMethods.AcquisitionManager_getNumPendingScanCompletedNotifications();
	  }
	}

}
