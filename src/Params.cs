/*
 * Collects named SqlParameter objects for the SqlServer helpers. Those helpers read the parameters
 * back through ToArray, or through Count and the indexer, and attach them to a command.
 */
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace telraVik.ShortUrl
{
    internal class Params
    {
        private ArrayList _params;

        public Params()
        {
            _params = new ArrayList();
        }

        /// <summary>
        /// Non-binary values are sent as strings, null as NULL, so SQL Server converts them to the column type.
        /// </summary>
        public void Add(string sName, object oValue)
        {
            this.Add(sName, oValue, false);
        }

        public void Add(string sName, object oValue, bool IsBinary)
        {
            if (IsBinary)
            {
                // The cast throws if oValue is not a byte array, and a null array fails at Length.
                // The parameter size is set to the array's length.
                byte[] oBinary = (byte[])oValue;

                SqlParameter param = new SqlParameter(sName, SqlDbType.Image, oBinary.Length, ParameterDirection.Input, false, 0, 0, null, DataRowVersion.Current, oBinary);
                _params.Add(param);
            }
            else
            {
                // For example, 42 is sent as the string "42", and null becomes DBNull so the
                // column receives NULL.
                _params.Add(new SqlParameter(sName, (object)oValue?.ToString() ?? System.DBNull.Value));
            }
        }

        public SqlParameter[] ToArray()
        {
            return (SqlParameter[])_params.ToArray(typeof(SqlParameter));
        }

        public object this[int index]
        {
            get
            {
                // Copies the whole list on every read, so each indexing costs time proportional to
                // Count.
                return _params.ToArray()[index];
            }
        }

        public int Count
        {
            get
            {
                return _params.Count;
            }
        }
    }
}
