// Stand-in of the Jet OLE DB provider (System.Data.OleDb) for Mono: it runs the components' Jet SQL
// on SQLite files through Mono.Data.Sqlite. This file: the data reader. The rows are read into memory
// when the command runs, and every value gets Jet's type: the declared type of the column where
// there is one, otherwise the type of the values (whole numbers Int32, dates in the text form of
// JetSql.DateFormat DateTime). Names are matched case-insensitively.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : DbDataReader
    {
        private string[] _names;
        private Type[] _types;
        private List<object[]> _rows = new List<object[]>();
        private int _position = -1;
        private bool _closed;

        /// <summary>
        /// In this stub every row is read here, before the caller's first Read. System.Data.OleDb
        /// instead fetches rows from the provider as Read moves on.
        /// </summary>
        internal OleDbDataReader(SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            _names = new string[count];
            _types = new Type[count];
            string[] declared = new string[count];
            for (int i = 0; i < count; i++)
            {
                _names[i] = reader.GetName(i);
                declared[i] = reader.GetDataTypeName(i);
            }
            while (reader.Read())
            {
                object[] row = new object[count];
                for (int i = 0; i < count; i++)
                {
                    row[i] = reader.GetValue(i);
                }
                _rows.Add(row);
            }
            for (int i = 0; i < count; i++)
            {
                _types[i] = _DeclaredType(declared[i]) ?? _ValuesType(i);
                foreach (object[] row in _rows)
                {
                    row[i] = _Convert(row[i], _types[i]);
                }
            }
        }

        /// <summary>
        /// Jet's type of a declared column type. Mono.Data.Sqlite names the type of the first value
        /// (Int64, Double, String) when a column has no declared type; those names are not declared
        /// types and give null.
        /// </summary>
        private static Type _DeclaredType(string declared)
        {
            if (declared == null || declared.Length == 0 || char.IsLower(declared[declared.Length - 1]))
            {
                return null;
            }
            string name = declared.Split(' ', '(')[0].ToUpperInvariant();
            switch (name)
            {
                case "COUNTER":
                case "AUTOINCREMENT":
                case "INTEGER":
                case "INT":
                case "LONG":
                case "SMALLINT":
                case "SHORT":
                case "BYTE":
                    return typeof(int);
                case "DOUBLE":
                case "FLOAT":
                case "REAL":
                    return typeof(double);
                case "CURRENCY":
                case "MONEY":
                case "DECIMAL":
                case "NUMERIC":
                    return typeof(decimal);
                case "DATETIME":
                case "DATE":
                    return typeof(DateTime);
                case "BIT":
                case "YESNO":
                case "LOGICAL":
                case "BOOLEAN":
                    return typeof(bool);
                case "TEXT":
                case "VARCHAR":
                case "CHAR":
                case "MEMO":
                case "LONGTEXT":
                    return typeof(string);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The type of an expression column, from its values: whole numbers Int32, any fraction
        /// Double, text in the date form DateTime, other text String.
        /// </summary>
        private Type _ValuesType(int index)
        {
            bool whole = true, number = true, date = true, any = false;
            foreach (object[] row in _rows)
            {
                object value = row[index];
                if (value is DBNull)
                {
                    continue;
                }
                any = true;
                if (!(value is long || value is int || value is bool))
                {
                    whole = false;
                }
                if (!(value is long || value is int || value is double || value is bool))
                {
                    number = false;
                }
                if (!(value is DateTime || (value is string && JetSql.IsDate((string)value))))
                {
                    date = false;
                }
            }
            if (!any)
            {
                return typeof(string);
            }
            if (whole)
            {
                return typeof(int);
            }
            if (number)
            {
                return typeof(double);
            }
            return date ? typeof(DateTime) : typeof(string);
        }

        private static object _Convert(object value, Type type)
        {
            if (value is DBNull || value.GetType() == type)
            {
                return value;
            }
            try
            {
                if (type == typeof(DateTime))
                {
                    return JetSql.ParseDate(value.ToString());
                }
                if (type == typeof(bool))
                {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
                }
                if (type == typeof(int) && value is long && ((long)value > int.MaxValue || (long)value < int.MinValue))
                {
                    return value;
                }
                if (type == typeof(string) && value is DateTime)
                {
                    return JetSql.FormatDate((DateTime)value);
                }
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return value;
            }
            catch (InvalidCastException)
            {
                return value;
            }
            catch (OverflowException)
            {
                return value;
            }
        }

        public override bool Read()
        {
            if (_closed || _position >= _rows.Count)
            {
                return false;
            }
            _position++;
            return _position < _rows.Count;
        }

        public override bool NextResult()
        {
            return false;
        }

        public override void Close()
        {
            _closed = true;
        }

        protected override void Dispose(bool disposing)
        {
            _closed = true;
            base.Dispose(disposing);
        }

        public override bool IsClosed
        {
            get { return _closed; }
        }

        public override bool HasRows
        {
            get { return _rows.Count > 0; }
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int RecordsAffected
        {
            get { return -1; }
        }

        public override int FieldCount
        {
            get { return _names.Length; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override string GetName(int ordinal)
        {
            return _names[ordinal];
        }

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < _names.Length; i++)
            {
                if (string.Equals(_names[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public override Type GetFieldType(int ordinal)
        {
            return _types[ordinal];
        }

        public override string GetDataTypeName(int ordinal)
        {
            // This stub gives the .NET type name, such as Int32. System.Data.OleDb gives the
            // provider's type name, such as DBTYPE_I4.
            return _types[ordinal].Name;
        }

        public override object GetValue(int ordinal)
        {
            if (_position < 0 || _position >= _rows.Count)
            {
                throw new InvalidOperationException("No data exists for the row/column.");
            }
            return _rows[_position][ordinal];
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return GetValue(ordinal) is DBNull;
        }

        /// <summary>
        /// This getter and the other Convert-based getters below turn a value of another type into
        /// the type asked for. The typed getters of System.Data.OleDb throw InvalidCastException
        /// when the column holds another type.
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(GetValue(ordinal));
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(GetValue(ordinal));
        }

        /// <summary>
        /// Throws in this stub, whereas System.Data.OleDb copies the bytes of a binary column into
        /// the buffer.
        /// </summary>
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            throw new NotSupportedException();
        }

        public override char GetChar(int ordinal)
        {
            return Convert.ToChar(GetValue(ordinal));
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            // Throws in this stub, whereas System.Data.OleDb copies the characters of a text
            // column into the buffer.
            throw new NotSupportedException();
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return (DateTime)GetValue(ordinal);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override Guid GetGuid(int ordinal)
        {
            return new Guid(GetValue(ordinal).ToString());
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(GetValue(ordinal));
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(GetValue(ordinal));
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(GetValue(ordinal));
        }

        public override string GetString(int ordinal)
        {
            return (string)GetValue(ordinal);
        }

        /// <summary>
        /// The columns as DataTable.Load reads them: name, ordinal and type; no keys.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            schema.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            schema.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            schema.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            schema.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.IsLong, typeof(bool));
            schema.Columns.Add(SchemaTableOptionalColumn.IsAutoIncrement, typeof(bool));
            schema.Columns.Add(SchemaTableOptionalColumn.IsReadOnly, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.BaseColumnName, typeof(string));
            for (int i = 0; i < _names.Length; i++)
            {
                // Every column is reported with size -1, as allowing null and as no key.
                // System.Data.OleDb fills these values from the provider's column metadata.
                schema.Rows.Add(_names[i], i, -1, _types[i], true, false, false, false, false, false, _names[i]);
            }
            return schema;
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }
    }
}
