/*
 * Holds a tablespace's name and data file, read once from the TABLESPACES table at construction
 * and never reloaded.
 */
using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Security
{
    [Serializable]
    [ComVisible(true)]
    public struct HBTablespace
    {
        string _name;

        string _data_file;
        
        /// <summary>
        /// Only the first row read is used, and no row throws HBException. NULL columns become
        /// empty strings, since DBNull.ToString returns one. The struct's default value has null
        /// fields.
        /// </summary>
        public HBTablespace(OleDbConnection connection, string name)
        {
            using (OleDbCommand comm = connection.CreateCommand())
            {
                comm.CommandText = "SELECT NAME, DATAFILE FROM TABLESPACES WHERE (NAME = ?)";
                comm.Parameters.AddWithValue("?", name);

                using (OleDbDataReader reader = comm.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new HBException(String.Format("Табличного пространства {0} не существует!", name));

                    _name = reader["NAME"].ToString();
                    _data_file = reader["DATAFILE"].ToString();
                }
            }
        }

        public String Name
        {
            get { return _name; }
        }

        public String DataFile
        {
            get { return _data_file; }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
