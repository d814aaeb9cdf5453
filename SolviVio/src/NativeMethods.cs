/*
 * Binds the IxdeNex data-set library for SolviVio: DataReader_ entries open a stored acquisition
 * data set by path and read its metadata, XML texts, per-spectrum totals, segments, scalar
 * channels and auxiliary files, while DataWriter_ entries add a scan mode index and scalar entries
 * and pack the set into a .datx file. Both handle types are opened by path with _new, used through
 * the handle, then released with _delete, and most calls that can fail return ErrorCode.
 */
using System.Runtime.InteropServices;

namespace IxdeNex
{
	// Handles of the native data-set library.
	public struct DataReader {}
	/// <summary>
	/// Used only through pointers, so a reader handle cannot be passed where a writer is expected.
	/// </summary>
	public struct DataWriter {}
}

namespace SolviVio
{
	internal static unsafe class NativeMethods
	{
		const string L = "IxdeNex";

		/// <summary>
		/// The path is marshalled as UTF-16; per the tests it may name a data-set folder or a .datx
		/// file, and a missing path still yields a reader whose getDataSetValidity reports
		/// IXDENEX_OPEN_DATX_FAILED.
		/// </summary>
		[DllImport(L, CharSet = CharSet.Unicode)] public static extern IxdeNex.DataReader* DataReader_new(string path);
		[DllImport(L)] public static extern void DataReader_delete(IxdeNex.DataReader* p, uint flags);
		/// <summary>
		/// Sets how getDeltaIC removes background; the data-set tests trace the numbers. A
		/// startTime after endTime or a negative minWidth gives IXDENEX_PARAMETER_OUT_OF_RANGE.
		/// </summary>
		[DllImport(L)] public static extern ErrorCode DataReader_setDeltaBackgroundParameters(IxdeNex.DataReader* p, double startTime, double endTime, double threshold, double minWidth, int noiseOffset);
		[DllImport(L)] public static extern ErrorCode DataReader_getDataSetValidity(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getDate(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern bool DataReader_getIsCentroid(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern int DataReader_getNumMasses(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern int DataReader_getNumSpectra(IxdeNex.DataReader* p);
		/// <summary>
		/// Totals are float per spectrum, indexed from 0 to getNumSpectra minus 1; before
		/// background parameters are set the tests find getDeltaIC equal to getTIC.
		/// </summary>
		[DllImport(L)] public static extern float DataReader_getTIC(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern float DataReader_getDeltaIC(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern char* DataReader_getSoftwareVersion(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getFirmwareVersion(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getHardwareType(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getInstrumentID(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getMethodXML(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getExperimentXML(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getIcpmsExperimentXML(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getIcpmsInstrumentSettingsXML(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern int DataReader_getScanModeIndex(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern int DataReader_getNumSegments(IxdeNex.DataReader* p);
		/// <summary>
		/// The segment index selects both this start time and the ion source and tune texts below;
		/// the tests read segment 1 starting at 2.5.
		/// </summary>
		[DllImport(L)] public static extern double DataReader_getSegmentTime(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern char* DataReader_getIonSourceOptimizationXML(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern char* DataReader_getTuneParametersXML(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern char* DataReader_getExperimentLog(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern int DataReader_getNumScalarChannels(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getScalarChannelName(IxdeNex.DataReader* p, int index);
		/// <summary>
		/// Scalar channels are indexed from 0 here, although entries are written by the channel id
		/// from the method, so channel id 1 reads back as index 0.
		/// </summary>
		[DllImport(L)] public static extern int DataReader_getScalarChannelNumSamples(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern int DataReader_getScalarChannelNumAttributes(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern char* DataReader_getScalarChannelAttributeName(IxdeNex.DataReader* p, int index, int attributeIndex);
		[DllImport(L)] public static extern double DataReader_getScalarChannelAttributeValue(IxdeNex.DataReader* p, int index, int attributeIndex);
		[DllImport(L)] public static extern int DataReader_getNumAuxFiles(IxdeNex.DataReader* p);
		[DllImport(L)] public static extern char* DataReader_getAuxFileName(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern char* DataReader_getAuxFileType(IxdeNex.DataReader* p, int index);
		[DllImport(L)] public static extern char* DataReader_getAuxFileText(IxdeNex.DataReader* p, int index);

		/// <summary>
		/// Opens a data set by the same kind of path as DataReader_new; the tests find written
		/// entries added to the existing ones.
		/// </summary>
		[DllImport(L, CharSet = CharSet.Unicode)] public static extern IxdeNex.DataWriter* DataWriter_new(string path);
		[DllImport(L)] public static extern void DataWriter_delete(IxdeNex.DataWriter* p, uint flags);
		[DllImport(L)] public static extern ErrorCode DataWriter_writeScanModeIndex(IxdeNex.DataWriter* p, int scanModeIndex);
		[DllImport(L)] public static extern ErrorCode DataWriter_writeScalarEntry(IxdeNex.DataWriter* p, int id, double time, double value);
		/// <summary>
		/// Writes the set as one file at the folder path plus .datx, which DataReader_new can open
		/// as well.
		/// </summary>
		[DllImport(L)] public static extern ErrorCode DataWriter_createDatxFile(IxdeNex.DataWriter* p);
	}
}
