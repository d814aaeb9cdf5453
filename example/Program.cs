/*
 * Runs a simulated instrument end to end: it starts the controller, steps it from Vented through
 * Standby to Operate by polling its state, runs an acquisition of runTime 1 with a range and a SIM
 * scan mode plus one scalar entry, then reads back and packs the first data set and toggles an MRA
 * valve. The Status and Scans listeners print events from callbacks, and the Scans flags let the
 * main thread wait on the acquisition.
 */
using System;
using System.IO;
using System.Threading;
using DorraRia;
using SolviVio;
using State = DorraRia.InstrumentController.InstrumentState;

// The first argument, if given, is the output folder; otherwise a fresh temporary folder is used.
string folder = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory().FullName;
// The listeners exist before startController so early status updates are heard; using disposes all
// three at program end, after stopController.
using var sim = new SimulatedInstrument();
using var status = new Status();
using var scans = new Scans();
Console.WriteLine($"startController: {InstrumentController.startController(sim)}");
Wait(() => InstrumentController.getState() == State.Vented);
Console.WriteLine($"pumpDown: {InstrumentController.pumpDown()}");
// Skips the simulated pump-down wait that would otherwise hold the controller in PumpingDown.
sim.ignoreRemainingPumpDownTime();
Wait(() => InstrumentController.getState() == State.Standby);
Console.WriteLine($"operate: {InstrumentController.operate()}");
// Operate sets the detector voltage to 1200; this raises it before the run.
sim.setTuneParameter(Instrument.TuneParameter.DetectorVoltage, 1500);
Wait(() => scans.Ready);
string method = "<method runTime=\"1\"><scanMode type=\"Range\" startMass=\"100\" endMass=\"300\" scanTime=\"200\"/>"
	+ "<scanMode type=\"SIM\" masses=\"150 220.5\" dwellTime=\"50\"/><scalarChannel id=\"1\" name=\"Flow\" scale=\"0.5\"/></method>";
Console.WriteLine($"start: {AcquisitionManager.start(method, folder, "example")}");
Console.WriteLine($"writeScalarEntry: {AcquisitionManager.writeScalarEntry(1, 0.1, 2.5)}");
Wait(() => scans.Finished);
// Name for ion source 0 and scan mode 0, joined to the folder passed to start.
string dataSet = Path.Combine(folder, AcquisitionManager.getCurrentName(0, 0));
using (var reader = new DataReader(dataSet))
	Console.WriteLine($"{dataSet}: {reader.getDataSetValidity()}, {reader.getNumSpectra()} spectra, "
		+ $"channel {reader.getScalarChannelName(0)} with {reader.getScalarChannelNumSamples(0)} sample");
using (var writer = new DataWriter(dataSet))
	Console.WriteLine($"createDatxFile: {writer.createDatxFile()}");
using (var valve = new MRAValve())
	Console.WriteLine($"MRA valve on COM{valve.getCOMPort()}: turnOn {valve.turnOn()}, turnOff {valve.turnOff()}");
Console.WriteLine($"stopController: {InstrumentController.stopController()}");

// Polls every 10 ms with no time limit, so a state that is never reached leaves the program
// waiting.
static void Wait(Func<bool> condition) { while (!condition()) Thread.Sleep(10); }

class Status : InstrumentListener
{
	protected override void onStatusUpdated() => Console.WriteLine($"status: {InstrumentController.getState()}");
	protected override void onErrorReported(int code, int severity) => Console.WriteLine($"error {code}, severity {severity}");
}

class Scans : AcquisitionListener
{
	/// <summary>
	/// volatile so the Wait polling loop sees writes made from the listener callbacks.
	/// </summary>
	public volatile bool Ready, Finished;
	protected override void onAcquisitionReady() => Ready = true;
	protected override void onScanCompleted(int index) => Console.WriteLine($"scan {index}: TIC {AcquisitionManager.getLastTIC():F1}");
	protected override void onAcquisitionFinished() => Finished = true;
}
