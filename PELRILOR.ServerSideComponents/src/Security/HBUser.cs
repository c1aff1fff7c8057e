/*
 * Holds the name and stored hash of one type-0 row of USERS, found by name through OleDb and
 * read-only afterwards; GetPasswHash, which needs no row, turns a password into Base64 SHA-1 text.
 */
using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace PELRILOR.ServerSideComponents.Security
{
    /// <summary>
    /// Reads the user's name and password hash once at construction; a missing user throws.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public struct HBUser
    {
        string _name;

        string _passw_hash;

        /// <summary>
        /// The connection must already be open. OleDb binds ? parameters by position, so the label
        /// given to AddWithValue is not used; if several rows match, only the first is read.
        /// </summary>
        public HBUser(OleDbConnection connection, string name)
        {
            using (OleDbCommand comm = connection.CreateCommand())
            {
                comm.CommandText = "SELECT NAME, PASSW FROM USERS WHERE (TYPE = 0) AND (NAME = ?)";
                comm.Parameters.AddWithValue("?", name);

                using (OleDbDataReader reader = comm.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new HBException(String.Format("Пользователя {0} не существует!", name));

                    // ToString turns a DBNull column into an empty string, so a NULL PASSW gives
                    // an empty hash, not null.
                    _name = reader["NAME"].ToString();
                    _passw_hash = reader["PASSW"].ToString();
                }
            }
        }

        public String Name
        {
            get { return _name; }
        }

        public String PasswHash
        {
            get { return _passw_hash; }
        }

        /// <summary>
        /// SHA-1 of the UTF-8 password, as Base64 text; USERS.PASSW keeps this text.
        /// </summary>
        public static String GetPasswHash(String passw)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(passw)));
            }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
