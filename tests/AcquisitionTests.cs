/*
 * xUnit tests of acquisitions on the simulated instrument: each test brings the controller to
 * Operate through Running, starts a method built by Method, and checks the callbacks, the live
 * getLast* values and the data sets written to disk. Acquisitions records acquisition callbacks in
 * arrival order in a thread-safe queue. The class joins the Controller collection, so it never
 * runs alongside the controller tests that drive the same native controller.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using DorraRia;
using SolviVio;
using Xunit;
using AState = DorraRia.AcquisitionManager.AcquisitionState;

sealed class Acquisitions : AcquisitionListener
{
	public readonly ConcurrentQueue<string> Heard = new ConcurrentQueue<string>();
	protected override void onAcquisitionReady() => Heard.Enqueue("ready");
	protected override void onAcquisitionStarted() => Heard.Enqueue("started");
	protected override void onScanCompleted(int index) => Heard.Enqueue($"scan {index}");
	protected override void onAcquisitionFinished() => Heard.Enqueue("finished");
}

[Collection("Controller")]
public class AcquisitionTests
{
	/// <summary>
	/// Builds one Range mode from 100 to 300 and, by default, a SIM mode on two masses, plus scalar
	/// channel 1 named Flow with attribute scale 0.5; passing modes "" leaves only the Range mode.
	/// </summary>
	static string Method(int runTime, string scanTime = "100", string modes = "<scanMode type=\"SIM\" masses=\"150 220.5\" dwellTime=\"50\"/>") =>
		$"<method runTime=\"{runTime}\"><scanMode type=\"Range\" startMass=\"100\" endMass=\"300\" scanTime=\"{scanTime}\"/>{modes}<scalarChannel id=\"1\" name=\"Flow\" scale=\"0.5\"/></method>";

	/// <summary>
	/// One temporary folder for every test in the class, so each test passes its own data set name.
	/// </summary>
	static readonly string Folder = Directory.CreateTempSubdirectory().FullName;

	[Fact]
	public void RangeAndSimScansAreReportedAndWritten()
	{
		using var run = new Running();
		using var listener = new Acquisitions();
		run.ToOperate();
		Running.WaitFor(() => listener.Heard.Contains("ready"));
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.start(Method(1), Folder, "scans"));
		Assert.Equal(InstrumentController.OperationMode.Acquiring, InstrumentController.getOperationMode());
		Running.WaitFor(() => listener.Heard.Contains("finished"));
		int scans = AcquisitionManager.getNumScansDone(), mode = AcquisitionManager.getLastScanModeIndex();
		// A run with runTime 1 must yield at least nine scans across both modes.
		Assert.True(scans >= 9);
		var expected = new[] { "ready", "started" }.Concat(Enumerable.Range(0, scans).Select(i => $"scan {i}")).Append("finished");
		// The first scans + 3 events must be ready, started, scan 0 to scans - 1 in order, then
		// finished.
		Assert.Equal(expected, listener.Heard.Take(scans + 3));
		// Range 100 to 300 at 10 bins per AMU has (300 - 100) × 10 + 1 = 2001 masses; the SIM mode
		// has its 2 masses.
		Assert.Equal((scans - 1, mode == 0 ? 2001 : 2), (AcquisitionManager.getLastScanIndex(), AcquisitionManager.getLastNumMasses()));
		// Splitting at 150 and 150.01 covers every 0.1 AMU bin once, so the two XICs must add up
		// to the TIC to six decimals.
		Assert.Equal(AcquisitionManager.getLastTIC(), AcquisitionManager.getLastXIC(0, 150) + AcquisitionManager.getLastXIC(150.01, 2000), 6);
		Assert.True(AcquisitionManager.canCalculateDeltaData());
		Assert.NotEqual(AcquisitionManager.getLastTIC(), AcquisitionManager.getLastDeltaIC());
		// The analog output line numbered like the last scan mode, read unprocessed, carries that
		// scan's TIC.
		Assert.Equal(AcquisitionManager.getLastAnalogOutput(mode, false), AcquisitionManager.getLastTIC());
		int written = 0;
		for (int i = 0; i < 2; i++)
		{
			// Names follow name_ionSource_scanMode, and each mode writes its own data set.
			Assert.Equal($"scans_0_{i}", AcquisitionManager.getCurrentName(0, i));
			using var reader = new DataReader(Path.Combine(AcquisitionManager.getCurrentFolder(), AcquisitionManager.getCurrentName(0, i)));
			written += reader.getNumSpectra();
			Assert.Equal((i, i == 0 ? 2001 : 2, Method(1)), (reader.getScanModeIndex(), reader.getNumMasses(), reader.getMethodXML()));
			// Operate sets DetectorVoltage to 1200, and segment 0 stores it.
			Assert.Contains("DetectorVoltage=\"1200\"", reader.getTuneParametersXML(0));
			// Only the data set of the last scan's mode ends with that scan; one decimal allows
			// for the float stored in the file.
			if (i == mode) Assert.Equal(AcquisitionManager.getLastTIC(), reader.getTIC(reader.getNumSpectra() - 1), 1);
		}
		// Spectra across both data sets must account for every completed scan.
		Assert.Equal(scans, written);
	}

	[Fact]
	public void PauseResumeExtendStopAndScalarEntries()
	{
		using var run = new Running();
		using var listener = new Acquisitions();
		run.ToOperate();
		// runTime 60 with Range only, long enough to pause, extend and stop by hand.
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.start(Method(60, modes: ""), Folder, "paused"));
		Assert.Equal(AState.Underway, AcquisitionManager.getState());
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.writeScalarEntry(1, 0.5, 2.0));
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.pause(false));
		double runtime = AcquisitionManager.getRuntime();
		// getRuntime must not advance during the 50 ms sleep while paused.
		Thread.Sleep(50);
		Assert.Equal((AState.Paused, runtime), (AcquisitionManager.getState(), AcquisitionManager.getRuntime()));
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.resume());
		// Pausing with resumeOnDigitalInput set waits in Waiting until digital input 1 is raised.
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.pause(true));
		Assert.Equal(AState.Waiting, AcquisitionManager.getState());
		run.Sim.setDigitalInput(1, true);
		Running.WaitFor(() => AcquisitionManager.getState() == AState.Underway);
		Assert.Equal(70, AcquisitionManager.extend(10));
		// Changing a tune parameter mid-run starts a second segment, checked after stop through
		// getNumSegments and segment 1's tune text.
		run.Sim.setTuneParameter(Instrument.TuneParameter.DetectorVoltage, 1500);
		int scans = AcquisitionManager.getNumScansDone();
		Running.WaitFor(() => AcquisitionManager.getNumScansDone() > scans);
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.stop());
		// Waits for both the finished callback and the Ready state before opening the data set.
		Running.WaitFor(() => listener.Heard.Contains("finished") && AcquisitionManager.getState() == AState.Ready);
		using var reader = new DataReader(Path.Combine(Folder, "paused"));
		// The one entry written at 0.5 is the only sample, and the channel keeps attribute scale
		// 0.5 from the method.
		Assert.Equal(("Flow", 1, "scale", 0.5), (reader.getScalarChannelName(0), reader.getScalarChannelNumSamples(0), reader.getScalarChannelAttributeName(0, 0), reader.getScalarChannelAttributeValue(0, 0)));
		Assert.Equal(2, reader.getNumSegments());
		Assert.Contains("DetectorVoltage=\"1500\"", reader.getTuneParametersXML(1));
	}

	[Fact]
	public void ErrorPaths()
	{
		using var run = new Running();
		// Before Operate the acquisition state is Prevented and start must fail.
		Assert.Equal(AState.Prevented, AcquisitionManager.getState());
		Assert.NotEqual(ErrorCode.IXDENEX_OK, AcquisitionManager.start(Method(1), Folder, "prevented"));
		run.ToOperate();
		// A method with no scan modes fails parsing, and a scanTime of 1 is out of range.
		Assert.Equal(ErrorCode.IXDENEX_PARSING_FAILED, AcquisitionManager.start("<method runTime=\"1\"/>", Folder, "empty"));
		Assert.Equal(ErrorCode.IXDENEX_PARAMETER_OUT_OF_RANGE, AcquisitionManager.start(Method(1, "1"), Folder, "fast"));
		// The forced failure is reported as error 4 through the Running listener, yet scans still
		// complete.
		run.Sim.forceScanFailure();
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.start(Method(60), Folder, "failed"));
		Running.WaitFor(() => run.Heard.Contains("error 4") && AcquisitionManager.getNumScansDone() > 0);
		Assert.Equal(ErrorCode.IXDENEX_CHANNEL_NOT_DEFINED, AcquisitionManager.writeScalarEntry(9, 0, 1));
		// Bins per AMU cannot change while acquiring and keep their value of 10.
		Assert.NotEqual(ErrorCode.IXDENEX_OK, AcquisitionManager.setAcquisitionBinsPerAMU(20));
		Assert.Equal(10, AcquisitionManager.getAcquisitionBinsPerAMU());
		Assert.Equal(ErrorCode.IXDENEX_OK, AcquisitionManager.stop());
	}
}
