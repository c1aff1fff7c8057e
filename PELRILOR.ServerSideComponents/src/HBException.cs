/*
 * Defines a COM-visible serializable exception, plus an enumerator that snapshots an IDataReader's
 * rows into gzip-compressed XML bytes. The constructor drains the reader once, and MoveNext later
 * rebuilds a DataSet from those bytes to enumerate its first table's records.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;

namespace PELRILOR.ServerSideComponents {
    [ComVisible(true), ComDefaultInterface(typeof(_Exception)), ClassInterface(ClassInterfaceType.None)]
    [Serializable()]
    public sealed class HBException: System.Exception {
        // Constructors
        public HBException(): base() {}

        public HBException(string message): base(message) {}

        public HBException(string message, Exception innerException): base(message, innerException) {}

        /// <summary>
        /// Deserialization constructor that a [Serializable] exception needs to be rebuilt from
        /// SerializationInfo.
        /// </summary>
        public HBException(SerializationInfo info, StreamingContext context): base(info, context) {}
    }
    [Serializable()]
    internal sealed class HBDataRecordEnumerator : IEnumerator {
        IEnumerator _enumerator;
        byte[] _data;
        /// <summary>
        /// The reader is read to its end here, so rows come from the stored bytes, not from the
        /// reader.
        /// </summary>
        public HBDataRecordEnumerator(IDataReader reader) {
            using(DataSet dataset = new DataSet()) {
                dataset.Tables.Add().Load(reader);
                using(MemoryStream stream = new MemoryStream()) {
                    dataset.WriteXml(stream, XmlWriteMode.WriteSchema);
                    this._data = stream.ToArray();
                    // Truncating reuses the stream so the compressed bytes replace the XML; the
                    // XML stays in _data as input for gzip.
                    stream.SetLength(0);
                    using(GZipStream gzip = new GZipStream(stream, CompressionMode.Compress)) {
                        gzip.Write(this._data, 0, this._data.Length);
                        // Closing flushes the gzip footer before ToArray; MemoryStream.ToArray
                        // still works after the stream is closed.
                        gzip.Close();
                    }
                    this._data = stream.ToArray();
                }
            }
        }
        public object Current {
            get {
                // Valid only after MoveNext has created the inner enumerator.
                return this._enumerator.Current;
            }
        }
        public bool MoveNext() {
            // Built lazily on the first MoveNext and again after Reset, each time decompressing
            // and reparsing the XML.
            if(this._enumerator == null) {
                using(MemoryStream stream = new MemoryStream(_data)) {
                    using(GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress)) {
                        DataSet dataset = new DataSet();
                        dataset.ReadXml(gzip);
                        this._enumerator = dataset.Tables[0].CreateDataReader().GetEnumerator();
                        gzip.Close();
                    }
                }
            }
            return this._enumerator.MoveNext();
        }
        public void Reset() {
            // The next MoveNext rebuilds from _data and starts again at the first row.
            this._enumerator = null;
        }
    }
}
