/*
 * xUnit tests of the instrument controller's state machine on a simulated instrument. Running
 * starts the controller in its constructor, waits for Vented, records every status update and
 * error, and offers ToStandby and ToOperate so tests reach a state the same way; its Dispose stops
 * the controller. Because the native controller is one shared instance, both test classes join one
 * collection with parallelization off.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using DorraRia;
using SolviVio;
using Xunit;
using State = DorraRia.InstrumentController.InstrumentState;
using Preventer = DorraRia.InstrumentController.OperatePreventer;

/// <summary>
/// DisableParallelization keeps this collection from running at the same time as any other
/// collection, since all of them drive the one controller.
/// </summary>
[CollectionDefinition("Controller", DisableParallelization = true)]
public class ControllerCollection {}

// A simulated instrument under the running controller, and a listener recording what it hears.
sealed class Running : InstrumentListener
{
	/// <summary>
	/// Owned by Running and disposed only after the controller is stopped.
	/// </summary>
	public readonly SimulatedInstrument Sim = new SimulatedInstrument();
	public readonly ConcurrentQueue<string> Heard = new ConcurrentQueue<string>();

	/// <summary>
	/// Starting here, after the listener exists, lets Heard begin with Initializing; waiting for
	/// Vented makes every test begin from that state.
	/// </summary>
	public Running() { Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.startController(Sim)); Await(State.Vented); }
	/// <summary>
	/// Records the state read when the callback runs, not a value passed by the callback.
	/// </summary>
	protected override void onStatusUpdated() => Heard.Enqueue(InstrumentController.getState().ToString());
	protected override void onErrorReported(int code, int severity) => Heard.Enqueue($"error {code}");

	/// <summary>
	/// Polls up to 500 times at 10 ms, about five seconds, then asserts, so a timeout fails the
	/// test instead of hanging.
	/// </summary>
	public static void WaitFor(Func<bool> condition)
	{
		for (int i = 0; i < 500 && !condition(); i++) Thread.Sleep(10);
		Assert.True(condition());
	}

	public static void Await(State state) => WaitFor(() => InstrumentController.getState() == state);

	public void ToStandby()
	{
		// ignoreRemainingPumpDownTime ends the simulated pump-down so Standby follows without the
		// real wait.
		Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.pumpDown());
		Sim.ignoreRemainingPumpDownTime();
		Await(State.Standby);
	}

	public void ToOperate()
	{
		ToStandby();
		Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.operate());
		// Operate counts as reached only once the acquisition manager is Ready, so tests can start
		// at once.
		WaitFor(() => AcquisitionManager.getState() == AcquisitionManager.AcquisitionState.Ready);
	}

	/// <summary>
	/// Stops the controller first, so it is stopped while the listener and the simulated instrument
	/// it uses still exist.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		InstrumentController.stopController();
		base.Dispose(disposing);
		Sim.Dispose();
	}
}

[Collection("Controller")]
public class ControllerTests
{
	[Fact]
	public void VentedToOperateAndBackWithStatusUpdates()
	{
		using var run = new Running();
		Assert.True(InstrumentController.canPumpDown());
		Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.pumpDown());
		Assert.Equal(State.PumpingDown, InstrumentController.getState());
		Assert.True(run.Sim.getPumpDownRemainingSeconds() > 0);
		// While pumping down, vacuum too high and the post-pump-down wait must be the only
		// preventers.
		Assert.Equal((uint) (Preventer.VacuumTooHigh | Preventer.WaitingAfterPumpDown), InstrumentController.getOperatePreventers());
		run.Sim.ignoreRemainingPumpDownTime();
		Running.Await(State.Standby);
		Assert.True(run.Sim.getBinaryReadback(Instrument.BinaryReadback.VacuumOK));
		Assert.Equal(0.0, run.Sim.getNumberReadback(Instrument.NumberReadback.DetectorVoltageRB));
		Assert.True(InstrumentController.canOperate());
		Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.operate());
		// Five updates: Initializing, Vented, PumpingDown, Standby and Operate.
		Running.WaitFor(() => run.Heard.Count == 5);
		Assert.True(run.Sim.getBinaryReadback(Instrument.BinaryReadback.HighVoltagesRB));
		// Entering Operate raises the detector voltage readback from 0 to 1200.
		Assert.Equal(1200.0, run.Sim.getNumberReadback(Instrument.NumberReadback.DetectorVoltageRB));
		Assert.True(InstrumentController.canStandby());
		Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.standby());
		Running.WaitFor(() => run.Heard.Count == 6);
		Assert.True(InstrumentController.canVent());
		Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.vent());
		Running.WaitFor(() => run.Heard.Count == 7);
		Assert.Equal(new[] { "Initializing", "Vented", "PumpingDown", "Standby", "Operate", "Standby", "Vented" }, run.Heard);
	}

	[Fact]
	public void CurrentTextsFollowTheTuneParameters()
	{
		using var run = new Running();
		run.Sim.setTuneParameter(Instrument.TuneParameter.DetectorVoltage, 1500);
		run.Sim.setTuneParameter(Instrument.TuneParameter.ESIVoltage, 3000);
		Assert.Contains("DetectorVoltage=\"1500\"", InstrumentController.getTuneParameters());
		Assert.Contains("ESIVoltage=\"3000\"", InstrumentController.getIonSourceOptimization());
		Assert.NotEmpty(InstrumentController.getSoftwareVersion());
		Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.configureDigitalOutputOnStandby(4, true));
	}

	[Fact]
	public void ErrorPaths()
	{
		using var run = new Running();
		// A second start while running must fail, as must vent or operate from Vented.
		Assert.NotEqual(ErrorCode.IXDENEX_OK, InstrumentController.startController(run.Sim));
		Assert.NotEqual(ErrorCode.IXDENEX_OK, InstrumentController.vent());
		Assert.NotEqual(ErrorCode.IXDENEX_OK, InstrumentController.operate());
		Assert.Equal(State.Vented, InstrumentController.getState());
		// In Vented the pump is off, its speed too low and the vacuum too high.
		Assert.Equal((uint) (Preventer.PumpOff | Preventer.PumpSpeedTooLow | Preventer.VacuumTooHigh), InstrumentController.getOperatePreventers());
		// Channel 5 is out of range, while channel 4 is accepted in the tune parameter test.
		Assert.Equal(ErrorCode.IXDENEX_PARAMETER_OUT_OF_RANGE, InstrumentController.configureDigitalOutputOnStandby(5, true));
		run.ToStandby();
		run.Sim.setSafetySwitch(false);
		run.Sim.setSimulatedSourceType(Instrument.SourceType.NO_SOURCE);
		// From Standby, only the open safety switch and the missing ion source block Operate.
		Assert.Equal((uint) (Preventer.SafetySwitchTripped | Preventer.NoIonSource), InstrumentController.getOperatePreventers());
		Assert.False(InstrumentController.canOperate());
		Assert.NotEqual(ErrorCode.IXDENEX_OK, InstrumentController.operate());
		run.Sim.setSafetySwitch(true);
		run.Sim.setSimulatedSourceType(Instrument.SourceType.ESI_SOURCE);
		Assert.Equal(ErrorCode.IXDENEX_OK, InstrumentController.operate());
		// Opening the safety switch in Operate drops back to Standby and reports error 2.
		run.Sim.setSafetySwitch(false);
		Running.Await(State.Standby);
		Assert.Contains("error 2", run.Heard);
		run.Sim.setCommOK(false);
		Running.Await(State.Fault);
		// Other preventers may also be set in Fault, so only the NoCommunication bit is checked.
		Assert.Equal((uint) Preventer.NoCommunication, InstrumentController.getOperatePreventers() & (uint) Preventer.NoCommunication);
	}
}
