/*
 * xUnit tests of SolviVio's DataReader and DataWriter on data-set folders that MakeDataSet writes
 * file by file. The reader test checks each item and traces the delta background calculation; the
 * writer test adds entries, packs a .datx file and reads both the folder and the file; the error
 * test covers missing and empty paths, bad background parameters, undefined channels and calls
 * after Dispose.
 */
using System.IO;
using System.Linq;
using SolviVio;
using Xunit;

public class DataSetTests
{
	// A data set folder in the stand-in's layout (stubs/IxdeNex.c).
	static string MakeDataSet()
	{
		// Each call gets a new temporary folder, so tests never share a data set.
		string dir = Path.Combine(Directory.CreateTempSubdirectory().FullName, "set");
		Directory.CreateDirectory(Path.Combine(dir, "aux"));
		void put(string name, string text) => File.WriteAllText(Path.Combine(dir, name), text);
		put("date", "2026-12-13 10:00:00"); put("centroid", "1"); put("masses", "21"); put("software", "1.0");
		put("firmware", "2.0"); put("hardware", "CMS_L"); put("instrument", "SIM0001"); put("method.xml", "<method/>");
		put("experiment.xml", "<experiment/>"); put("icpms-experiment.xml", "<icp/>");
		put("icpms-settings.xml", "<settings/>"); put("scanmode", "1"); put("log", "0 started\n");
		// Each line is time then TIC: 10 at 0 and 1 s, 50 at 2 and 3 s, 10 at 4 s and 30 at 5 s.
		put("spectra", "0 10\n1 10\n2 50\n3 50\n4 10\n5 30\n");
		// Two segments starting at 0 and 2.5; only segment 1 gets ion source and tune texts.
		put("segments", "0\n2.5\n"); put("segment1.ion.xml", "<ion/>"); put("segment1.tune.xml", "<tune/>");
		// Name, attribute count, one attribute as name and value, then time and value samples,
		// giving 1 attribute and 2 samples.
		put("channel1", "Flow\n1\nscale 0.5\n0 1\n1 2\n");
		put("aux/notes.txt", "hello");
		return dir;
	}

	[Fact]
	public void ReaderReadsEveryItem()
	{
		using var reader = new DataReader(MakeDataSet());
		Assert.Equal(ErrorCode.IXDENEX_OK, reader.getDataSetValidity());
		Assert.Equal("2026-12-13 10:00:00", reader.getDate());
		Assert.True(reader.getIsCentroid());
		Assert.Equal(21, reader.getNumMasses());
		Assert.Equal(("1.0", "2.0", "CMS_L", "SIM0001"), (reader.getSoftwareVersion(), reader.getFirmwareVersion(), reader.getHardwareType(), reader.getInstrumentID()));
		Assert.Equal(("<method/>", "<experiment/>", "<icp/>", "<settings/>"), (reader.getMethodXML(), reader.getExperimentXML(), reader.getIcpmsExperimentXML(), reader.getIcpmsInstrumentSettingsXML()));
		Assert.Equal(1, reader.getScanModeIndex());
		Assert.Equal("0 started\n", reader.getExperimentLog());
		Assert.Equal(2, reader.getNumSegments());
		Assert.Equal(2.5, reader.getSegmentTime(1));
		Assert.Equal(("<ion/>", "<tune/>"), (reader.getIonSourceOptimizationXML(1), reader.getTuneParametersXML(1)));
		Assert.Equal((1, "Flow", 2, 1), (reader.getNumScalarChannels(), reader.getScalarChannelName(0), reader.getScalarChannelNumSamples(0), reader.getScalarChannelNumAttributes(0)));
		Assert.Equal(("scale", 0.5), (reader.getScalarChannelAttributeName(0, 0), reader.getScalarChannelAttributeValue(0, 0)));
		Assert.Equal((1, "notes.txt", "txt", "hello"), (reader.getNumAuxFiles(), reader.getAuxFileName(0), reader.getAuxFileType(0), reader.getAuxFileText(0)));
		Assert.Equal(6, reader.getNumSpectra());
		Assert.Equal(50f, reader.getTIC(2));
		// Before background parameters are set, the delta equals the TIC.
		Assert.Equal(50f, reader.getDeltaIC(2));
		// Background: the mean TIC of 0-1 s (10); 30 at 5 s stands above the threshold for less than the width.
		Assert.Equal(ErrorCode.IXDENEX_OK, reader.setDeltaBackgroundParameters(0, 1, 15, 1, 0));
		// Background is (10 + 10) / 2 = 10; times 2 and 3 stay above 15 for 1 s and give 50 - 10 =
		// 40, while the lone 30 at 5 s gives 0.
		Assert.Equal(new[] { 0f, 0f, 40f, 40f, 0f, 0f }, new[] { 0, 1, 2, 3, 4, 5 }.Select(reader.getDeltaIC));
		// Width 0 lets the lone 30 through, and offset 5 leaves 30 - 10 - 5 = 15.
		Assert.Equal(ErrorCode.IXDENEX_OK, reader.setDeltaBackgroundParameters(0, 1, 15, 0, 5));
		Assert.Equal(15f, reader.getDeltaIC(5));
	}

	[Fact]
	public void WrittenEntriesAreReadFromFolderAndDatx()
	{
		string dir = MakeDataSet();
		// The writer is disposed at the end of this block, before any reader opens the set.
		using (var writer = new DataWriter(dir))
		{
			Assert.Equal(ErrorCode.IXDENEX_OK, writer.writeScanModeIndex(3));
			Assert.Equal(ErrorCode.IXDENEX_OK, writer.writeScalarEntry(1, 2, 7.5));
			Assert.Equal(ErrorCode.IXDENEX_OK, writer.createDatxFile());
		}
		// The folder and the packed .datx must read the same.
		foreach (string path in new[] { dir, dir + ".datx" })
		{
			using var reader = new DataReader(path);
			Assert.Equal(ErrorCode.IXDENEX_OK, reader.getDataSetValidity());
			Assert.Equal(3, reader.getScanModeIndex());
			// Two samples from MakeDataSet plus the one written.
			Assert.Equal(3, reader.getScalarChannelNumSamples(0));
			Assert.Equal((6, 30f), (reader.getNumSpectra(), reader.getTIC(5)));
			Assert.Equal(("hello", "<tune/>"), (reader.getAuxFileText(0), reader.getTuneParametersXML(1)));
		}
	}

	[Fact]
	public void ErrorPaths()
	{
		string dir = MakeDataSet();
		// A path that does not exist still gives a reader; the failure shows only in
		// getDataSetValidity.
		using (var missing = new DataReader(dir + "-missing"))
			Assert.Equal(ErrorCode.IXDENEX_OPEN_DATX_FAILED, missing.getDataSetValidity());
		// An empty folder opens but has no spectra.
		using (var empty = new DataReader(Directory.CreateTempSubdirectory().FullName))
			Assert.Equal(ErrorCode.IXDENEX_NO_SPECTRA, empty.getDataSetValidity());
		var reader = new DataReader(dir);
		// A start time after the end time, or a negative width, is out of range.
		Assert.Equal(ErrorCode.IXDENEX_PARAMETER_OUT_OF_RANGE, reader.setDeltaBackgroundParameters(2, 1, 0, 0, 0));
		Assert.Equal(ErrorCode.IXDENEX_PARAMETER_OUT_OF_RANGE, reader.setDeltaBackgroundParameters(0, 1, 0, -1, 0));
		reader.Dispose();
		// After Dispose, calls return IXDENEX_DATA_PARAMETER_IS_NULL or empty defaults instead of
		// throwing.
		Assert.Equal(ErrorCode.IXDENEX_DATA_PARAMETER_IS_NULL, reader.getDataSetValidity());
		Assert.Equal(("", 0), (reader.getDate(), reader.getNumSpectra()));
		var writer = new DataWriter(dir);
		// Only channel 1 exists, and a scan mode index must not be negative.
		Assert.Equal(ErrorCode.IXDENEX_CHANNEL_NOT_DEFINED, writer.writeScalarEntry(2, 0, 1));
		Assert.Equal(ErrorCode.IXDENEX_PARAMETER_OUT_OF_RANGE, writer.writeScanModeIndex(-1));
		writer.Dispose();
		Assert.Equal(ErrorCode.IXDENEX_DATA_PARAMETER_IS_NULL, writer.createDatxFile());
	}
}
