/*
 * Follows the reader's ownership pattern for a native writer: the constructor obtains a handle for
 * the path, the write methods forward it with their arguments and return the native ErrorCode, and
 * Dispose deletes the handle once.
 */
using System;

namespace SolviVio {
    public class DataWriter : IDisposable {
        private unsafe IxdeNex.DataWriter* writer;
        public unsafe DataWriter(string path) {
            this.writer = NativeMethods.DataWriter_new(path);
        }
        private unsafe void DeleteWriter() {
            // Clearing the pointer after deletion keeps repeated Dispose calls from deleting it
            // again.
            if (this.writer != null) {
                NativeMethods.DataWriter_delete(this.writer, 1U);
                this.writer = null;
            }
        }
        public unsafe ErrorCode writeScanModeIndex(int scanModeIndex) {
            return NativeMethods.DataWriter_writeScanModeIndex(this.writer, scanModeIndex);
        }
        /// <summary>
        /// The id, time and value go to the native call as given, with no check here.
        /// </summary>
        public unsafe ErrorCode writeScalarEntry(int id, double time, double value) {
            return NativeMethods.DataWriter_writeScalarEntry(this.writer, id, time, value);
        }
        public unsafe ErrorCode createDatxFile() {
            return NativeMethods.DataWriter_createDatxFile(this.writer);
        }
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                this.DeleteWriter();
            }
        }
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
