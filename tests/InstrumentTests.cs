/*
 * Tests a SimulatedInstrument both through its own simulator setters and getters and through the
 * Instrument base type. They check that simulated state shows up in binary readbacks, analog
 * inputs, tune parameters, hardware limits and default parameter text. Each test builds its own
 * simulator, so no state carries between tests. Every test but the error-path one disposes the
 * simulator with using; that one disposes it explicitly so it can inspect the values left
 * afterwards.
 */
using DorraRia;
using Xunit;
using BR = DorraRia.Instrument.BinaryReadback;
using TP = DorraRia.Instrument.TuneParameter;

public class InstrumentTests
{
	[Fact]
	public void SimulatedSettingsReadBackThroughInstrument()
	{
		using var sim = new SimulatedInstrument();
		// The same object is read through the base type, so readbacks must reflect the simulator
		// setters called on sim.
		Instrument instrument = sim;
		// A new simulator is expected to report communication and safety switch OK before any
		// setter runs.
		Assert.True(instrument.getBinaryReadback(BR.CommunicationOK) && instrument.getBinaryReadback(BR.SafetySwitchOK));
		sim.setSimulatedHardwareType(Instrument.HardwareType.CMS_L);
		sim.setSimulatedSourceType(Instrument.SourceType.APCI_SOURCE);
		sim.setCommOK(false);
		sim.setSafetySwitch(false);
		sim.setFiaSignal(true);
		sim.setDigitalInput(3, true);
		sim.setSimulatedLicensedUpgrade(Instrument.LicensableUpgrade.MRA_Valve_Peripheral, true);
		Assert.Equal((Instrument.HardwareType.CMS_L, Instrument.SourceType.APCI_SOURCE), (sim.getSimulatedHardwareType(), sim.getSimulatedSourceType()));
		Assert.Equal((Instrument.HardwareType.CMS_L, Instrument.SourceType.APCI_SOURCE), (instrument.getHardwareType(), instrument.getSourceType()));
		Assert.Equal((false, false, true), (sim.getCommOK(), sim.getSafetySwitch(), sim.getFiaSignal()));
		// DigitalInput1 must stay false although input 3 was set, so only the addressed input
		// changes.
		Assert.False(instrument.getBinaryReadback(BR.CommunicationOK) || instrument.getBinaryReadback(BR.SafetySwitchOK) || instrument.getBinaryReadback(BR.DigitalInput1));
		Assert.True(instrument.getBinaryReadback(BR.FIASignal) && instrument.getBinaryReadback(BR.DigitalInput3));
		// In this configuration, channels 0 and 3 are expected to read 5.0 and channel 1 to read
		// 0.0.
		Assert.Equal((5.0, 5.0, 0.0), (instrument.readAnalogInput(0), instrument.readAnalogInput(3), instrument.readAnalogInput(1)));
		Assert.True(sim.getSimulatedLicensedUpgrade(Instrument.LicensableUpgrade.MRA_Valve_Peripheral) && instrument.isLicensedUpgrade(Instrument.LicensableUpgrade.MRA_Valve_Peripheral));
	}

	[Fact]
	public void SwitchesTuneParametersAndReadbacks()
	{
		using Instrument instrument = new SimulatedInstrument();
		instrument.setInstrumentSwitchOn(Instrument.InstrumentSwitch.CapillaryHeater, true);
		instrument.setTuneParameter(TP.CapillaryTemperature, 280);
		Assert.True(instrument.getBinaryReadback(BR.CapillaryHeaterRB) && !instrument.getBinaryReadback(BR.SourceGasHeaterRB));
		// The readback equals the 280 setpoint at once, which is why the capillary heater already
		// counts as equilibrated below.
		Assert.Equal((280.0, 280.0), (instrument.getTuneParameter(TP.CapillaryTemperature), instrument.getNumberReadback(Instrument.NumberReadback.CapillaryTemperatureRB)));
		Assert.True(instrument.isHeaterTemperatureEquilibrated(Instrument.HeaterId.CapillaryHeaterId));
		// The source gas heater was never switched on, so it is not equilibrated.
		Assert.False(instrument.isHeaterTemperatureEquilibrated(Instrument.HeaterId.SourceGasHeaterId));
		Assert.Equal(1000, instrument.getNumberReadback(Instrument.NumberReadback.PiraniPressureRB));
	}

	[Fact]
	public void FactsPerHardwareTypeAndDefaultTexts()
	{
		using var sim = new SimulatedInstrument();
		// The fixed limits follow the hardware type; the instrument range 2 to 2050 is wider than
		// the user range 10 to 2000.
		sim.setHardwareType(Instrument.HardwareType.CMS_L);
		Assert.Equal((10.0, 2000.0, 2.0, 2050.0, 15000.0), (sim.getMinMass(), sim.getMaxMass(), sim.getMinInstrumentMass(), sim.getMaxInstrumentMass(), sim.getMaxScanSpeed()));
		Assert.StartsWith("SIM", sim.getSerialNumber());
		Assert.NotEmpty(sim.getFirmwareVersion());
		Assert.Contains("ExtractionElectrode=\"-10\"", sim.getDefaultTuneParameters(true, true));
		Assert.Contains("ESIVoltage=\"3500\"", sim.getDefaultIonSourceOptimization(true, false));
		Assert.Contains("APCICoronaDischarge=\"5\"", sim.getDefaultIonSourceOptimization(false, false));
	}

	[Fact]
	public void ErrorPaths()
	{
		var sim = new SimulatedInstrument();
		// Out-of-range values are clamped to the user limits rather than rejected.
		sim.setTuneParameter(TP.DetectorVoltage, 99999);
		Assert.Equal(sim.getTuneParameterUserMax(TP.DetectorVoltage), sim.getTuneParameter(TP.DetectorVoltage));
		sim.setTuneParameter(TP.CapillaryVoltage, -99999);
		Assert.Equal(sim.getTuneParameterUserMin(TP.CapillaryVoltage), sim.getTuneParameter(TP.CapillaryVoltage));
		// Within the user limits but above the ESI source's source gas maximum.
		sim.setTuneParameter(TP.SourceGasTemperature, 450);
		Assert.True(sim.getSourceGasTemperatureUserMax(Instrument.SourceType.ESI_SOURCE) < sim.getTuneParameter(TP.SourceGasTemperature));
		Assert.False(sim.isHeaterTemperatureWithinMaximum(Instrument.HeaterId.SourceGasHeaterId));
		Assert.False(sim.isLicensedUpgrade(Instrument.LicensableUpgrade.APCI_IonSource));
		// After disposal the simulator reads back false, an empty serial number and a zero tune
		// parameter.
		sim.Dispose();
		Assert.Equal((false, "", 0.0), (sim.getCommOK(), sim.getSerialNumber(), sim.getTuneParameter(TP.DetectorVoltage)));
	}
}
