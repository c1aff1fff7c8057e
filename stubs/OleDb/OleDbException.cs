// Stand-in of the Jet OLE DB provider (System.Data.OleDb) for Mono: it runs the components' Jet SQL
// on SQLite files through Mono.Data.Sqlite. This file: the error the engine reports; every SQLite
// error surfaces as this exception.
using System;
using System.Runtime.InteropServices;

namespace System.Data.OleDb
{
    [Serializable]
    public sealed class OleDbException : ExternalException
    {
        internal OleDbException(string message)
            : base(message)
        {
        }

        internal OleDbException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
