/*
 * Wraps a native reader object behind a disposable managed class. The constructor obtains a native
 * handle for the given path, and every getter and setter passes that handle with its arguments to
 * a matching NativeMethods call. Dispose hands the handle back for deletion. Text results come
 * back as native pointers and are turned into managed strings, while numbers and ErrorCode values
 * pass through unchanged. The handle is the one piece of shared state, so all calls belong between
 * construction and Dispose.
 */
using System;

namespace SolviVio
{
	public class DataReader : IDisposable
	{
		/// <summary>
		/// Native handle owned by this instance; it is set once by the constructor and cleared to
		/// null by DeleteReader.
		/// </summary>
		private unsafe IxdeNex.DataReader* reader;

		/// <summary>
		/// The returned handle is stored without any check here, so the constructor itself reports
		/// no failure to open.
		/// </summary>
		public unsafe DataReader(string path)
		{
			this.reader = NativeMethods.DataReader_new(path);
		}

		private unsafe void DeleteReader()
		{
			// The null test and the reset below make a second Dispose call skip the delete, so the
			// native object is released at most once.
			if (this.reader != null)
			{
				NativeMethods.DataReader_delete(this.reader, 1u);
				this.reader = null;
			}
		}

		public unsafe ErrorCode setDeltaBackgroundParameters(double startTime, double endTime, double threshold, double minWidth, int noiseOffset)
		{
			// All five values are forwarded unchanged; any range checking and the resulting
			// ErrorCode come from the native side.
			return NativeMethods.DataReader_setDeltaBackgroundParameters(this.reader, startTime, endTime, threshold, minWidth, noiseOffset);
		}

		public unsafe ErrorCode getDataSetValidity()
		{
			return NativeMethods.DataReader_getDataSetValidity(this.reader);
		}

		public unsafe string getDate()
		{
			// Each string getter builds a new managed string from the pointer the native call
			// returns.
			return new string(NativeMethods.DataReader_getDate(this.reader));
		}

		public unsafe bool getIsCentroid()
		{
			return NativeMethods.DataReader_getIsCentroid(this.reader);
		}

		public unsafe int getNumMasses()
		{
			return NativeMethods.DataReader_getNumMasses(this.reader);
		}

		public unsafe int getNumSpectra()
		{
			return NativeMethods.DataReader_getNumSpectra(this.reader);
		}

		public unsafe float getTIC(int index)
		{
			// The index is passed on as given; this class does no bounds test for any of its index
			// parameters.
			return NativeMethods.DataReader_getTIC(this.reader, index);
		}

		public unsafe float getDeltaIC(int index)
		{
			return NativeMethods.DataReader_getDeltaIC(this.reader, index);
		}

		public unsafe string getSoftwareVersion()
		{
			return new string(NativeMethods.DataReader_getSoftwareVersion(this.reader));
		}

		public unsafe string getFirmwareVersion()
		{
			return new string(NativeMethods.DataReader_getFirmwareVersion(this.reader));
		}

		public unsafe string getHardwareType()
		{
			return new string(NativeMethods.DataReader_getHardwareType(this.reader));
		}

		public unsafe string getInstrumentID()
		{
			return new string(NativeMethods.DataReader_getInstrumentID(this.reader));
		}

		public unsafe string getMethodXML()
		{
			return new string(NativeMethods.DataReader_getMethodXML(this.reader));
		}

		public unsafe string getExperimentXML()
		{
			return new string(NativeMethods.DataReader_getExperimentXML(this.reader));
		}

		public unsafe string getIcpmsExperimentXML()
		{
			return new string(NativeMethods.DataReader_getIcpmsExperimentXML(this.reader));
		}

		public unsafe string getIcpmsInstrumentSettingsXML()
		{
			return new string(NativeMethods.DataReader_getIcpmsInstrumentSettingsXML(this.reader));
		}

		public unsafe int getScanModeIndex()
		{
			return NativeMethods.DataReader_getScanModeIndex(this.reader);
		}

		public unsafe int getNumSegments()
		{
			return NativeMethods.DataReader_getNumSegments(this.reader);
		}

		public unsafe double getSegmentTime(int index)
		{
			return NativeMethods.DataReader_getSegmentTime(this.reader, index);
		}

		public unsafe string getIonSourceOptimizationXML(int index)
		{
			return new string(NativeMethods.DataReader_getIonSourceOptimizationXML(this.reader, index));
		}

		public unsafe string getTuneParametersXML(int index)
		{
			return new string(NativeMethods.DataReader_getTuneParametersXML(this.reader, index));
		}

		public unsafe string getExperimentLog()
		{
			return new string(NativeMethods.DataReader_getExperimentLog(this.reader));
		}

		public unsafe int getNumScalarChannels()
		{
			return NativeMethods.DataReader_getNumScalarChannels(this.reader);
		}

		public unsafe string getScalarChannelName(int index)
		{
			return new string(NativeMethods.DataReader_getScalarChannelName(this.reader, index));
		}

		public unsafe int getScalarChannelNumSamples(int index)
		{
			return NativeMethods.DataReader_getScalarChannelNumSamples(this.reader, index);
		}

		public unsafe int getScalarChannelNumAttributes(int index)
		{
			return NativeMethods.DataReader_getScalarChannelNumAttributes(this.reader, index);
		}

		public unsafe string getScalarChannelAttributeName(int index, int attributeIndex)
		{
			// Takes two indices, the channel index and then the attribute index, both forwarded in
			// this order.
			return new string(NativeMethods.DataReader_getScalarChannelAttributeName(this.reader, index, attributeIndex));
		}

		public unsafe double getScalarChannelAttributeValue(int index, int attributeIndex)
		{
			return NativeMethods.DataReader_getScalarChannelAttributeValue(this.reader, index, attributeIndex);
		}

		public unsafe int getNumAuxFiles()
		{
			return NativeMethods.DataReader_getNumAuxFiles(this.reader);
		}

		public unsafe string getAuxFileName(int index)
		{
			return new string(NativeMethods.DataReader_getAuxFileName(this.reader, index));
		}

		public unsafe string getAuxFileType(int index)
		{
			return new string(NativeMethods.DataReader_getAuxFileType(this.reader, index));
		}

		public unsafe string getAuxFileText(int index)
		{
			return new string(NativeMethods.DataReader_getAuxFileText(this.reader, index));
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only the disposing path releases the handle; this class declares no finalizer, and
			// Dispose(false) does nothing.
			if (disposing)
			{
				this.DeleteReader();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Skips finalization, since the call above has already released the handle.
			GC.SuppressFinalize(this);
		}
	}
}
