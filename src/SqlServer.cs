/*
 * Runs text SQL against the connection string named SqlServer in configuration, in three shapes: a
 * single value as a string, a filled DataTable, or a statement followed by a read of the last
 * identity value. Each overload without Params passes an empty Params to its full overload. Each
 * full overload copies the collected parameters onto a new command before running it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Configuration;

namespace telraVik.ShortUrl
{
    internal class SqlServer
    {
        static private string ConnectionString
        {
            get
            {
                return ConfigurationManager.ConnectionStrings["SqlServer"].ConnectionString;
            }
        }

        static public string Scalar(string strSQL)
        {
            Params arrParams = new Params();

            return SqlServer.Scalar(strSQL, arrParams);
        }

        static public string Scalar(string strSQL, Params arrParams)
        {
            SqlParameter[] newParams = arrParams.ToArray();

            using SqlConnection cnSQL = new SqlConnection(ConnectionString);
            SqlCommand cmdSQL = new SqlCommand(strSQL, cnSQL);
            cmdSQL.CommandType = CommandType.Text;

            if (newParams.Length > 0)
            {
                for (int i = 0; i < newParams.Length; i++)
                {
                    cmdSQL.Parameters.Add(newParams[i]);
                }
            }

            cnSQL.Open();
            // A missing row and a NULL value both come back as an empty string, because
            // Convert.ToString turns null and DBNull into one.
            string strReturn = Convert.ToString(cmdSQL.ExecuteScalar());

            cnSQL.Close();

            return strReturn;
        }

        static public DataTable Recordset(string strSQL)
        {
            Params arrParams = new Params();

            return SqlServer.Recordset(strSQL, arrParams);
        }

        static public DataTable Recordset(string strSQL, Params arrParams)
        {
            SqlParameter[] newParams = arrParams.ToArray();

            SqlConnection cnSQL = new SqlConnection(ConnectionString);
            SqlDataAdapter adSQL = new SqlDataAdapter();
            adSQL.SelectCommand = new SqlCommand(strSQL, cnSQL);
            adSQL.SelectCommand.CommandType = CommandType.Text;

            if (newParams.Length > 0)
            {
                for (int i = 0; i < newParams.Length; i++)
                {
                    adSQL.SelectCommand.Parameters.Add(newParams[i]);
                }
            }

            DataTable oTB = new DataTable();
            // Fill opens and closes the connection itself when it finds it closed, so no explicit
            // Open is needed here.
            adSQL.Fill(oTB);

            return oTB;
        }

        static public void Execute(string strSQL)
        {
            Params arrParams = new Params();

            SqlServer.Execute(strSQL, arrParams, true);
        }

        static public void Execute(string strSQL, Params arrParams)
        {
            SqlServer.Execute(strSQL, arrParams, true);
        }

        static public int Execute(string strSQL, Params arrParams, bool ReturnID)
        {
            // SCOPE_IDENTITY gives the last identity inserted in this batch's scope. If strSQL
            // itself returns rows, ExecuteScalar reads those first instead.
            strSQL = strSQL + "; SELECT SCOPE_IDENTITY() AS NewID;";

            using SqlConnection cnSQL = new SqlConnection(ConnectionString);
            SqlCommand cmdSQL = new SqlCommand(strSQL, cnSQL);
            cmdSQL.CommandType = CommandType.Text;

            if (arrParams.Count > 0)
            {
                for (int i = 0; i < arrParams.Count; i++)
                {
                    cmdSQL.Parameters.Add(arrParams[i]);
                }
            }

            cnSQL.Open();
            object oReturn = cmdSQL.ExecuteScalar();
            cnSQL.Close();

            int iReturn = 0;
            // A NULL identity, as after an UPDATE, becomes an empty string, so TryParse fails and
            // 0 is returned. An identity of 42 returns 42.
            Int32.TryParse(Convert.ToString(oReturn), out iReturn);

            return iReturn;
        }
    }
}
