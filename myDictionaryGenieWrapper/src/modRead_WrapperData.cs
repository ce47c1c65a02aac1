/*
 * Wraps access to either a SQL Server database or an .mdb file opened through the Jet OLE DB
 * provider behind one string-returning interface. A caller sets DbDatasourceType and the
 * connection parts on a CWrapperData, calls DbOpen, runs any number of DbSet calls, then calls
 * DbClose. Each call returns "True" on success and an error message otherwise; DbSet results land
 * in the public DbOutputObject or DbOutputDataTable fields. The instance keeps one open connection
 * whose kind is chosen by DbDatasourceType. Stored-procedure parameters travel as an ArrayList of
 * CParams, which are turned into provider-specific parameters just before execution.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text.RegularExpressions;
namespace myDictionaryGenieWrapper
{
    #region CStatic
    /// <summary>
    /// Static, so every caller in the process reads and writes the same two values; they are plain
    /// fields, not constants, and can be reassigned at run time.
    /// </summary>
    public static class CStatic
    {
        //Database name to be used
        public static string DbName = "myDictionaryGenie.mdb";

        //Table name, where the the data will be searched for checking valid lincense key.
        public static string DbTableNameForValidLicenseCheck = "Settings";
    }
    #endregion

    #region CParams
    //Used define the parameter for the stored procedures
    public class CParams
    {
        /// <summary>
        /// Only the SQL Server path reads this; the OLE DB path leaves the parameter type to be
        /// inferred from ParamValue.
        /// </summary>
        public SqlDbType ParamDataType = SqlDbType.NVarChar;
        public string ParamName = "";
        /// <summary>
        /// Always a string, so a non-text parameter is passed as its text form.
        /// </summary>
        public string ParamValue = "";
        public ParameterDirection ParamDirection = ParameterDirection.Input;
    }
    #endregion

    #region CWrapperData
    /// <summary>
    /// The connection used by DbSet and DbClose is picked by the current DbDatasourceType, so that
    /// field must keep the same value from DbOpen through DbClose; changing it in between makes
    /// later calls use the other, unopened connection field.
    /// </summary>
    public class CWrapperData
    {
        //Data access type
        public string DbDatasourceType = "SQLSERVER";

        //USE THE FOLLOWING TO PASS THE INDIVIDUAL
        //ITEMS FOR GENERATING THE CONNECTION STRING
        //Server name for the 'SQL SERVER' or the Access file location
        public string DbServerName = "";
        //Database name for the 'SQL SERVER' or the Access DB file name
        public string DbDatabaseName = "";
        //Login User ID 'Applicable to SQL Server'
        public string DbUserID = "";
        //Login Password 'Applicable to SQL Server' or for
        //Access files with database password
        public string DbPassword = "";
        //Timeout value in SEconds
        public short DbConnectionTimeout = 10;

        //This will return the connect string used in connecting to DataSource
        public string DbConnectString = "";
        /// <summary>
        /// The string actually handed to the connection constructor; it is also the source for the
        /// masked copy shown in error messages.
        /// </summary>
        private string _DbConnectString = "";

        /// <summary>
        /// Mapped to IntegratedSecurity when a SQL Server string is built; it has no effect on the
        /// ACCESS path.
        /// </summary>
        public bool DbTrustedConnection;

        public DataTableReader DbOutputDataTableReader;

        //This contains the data table filled by a multi-row select
        public DataTable DbOutputDataTable;

        public DataSet DbOutputDataSet;

        //This contains the object which was returned using Sp/SQL
        //ie the scalar value for ExecuteScalar() or the
        //number of rows affected for ExecuteNonQuery()
        public object DbOutputObject;

        //This will contain the SQL Server Connectio
        private SqlConnection _oSqlCn;
        //This will contain the OLE DB Connection
        private OleDbConnection _oOleCn;

        #region Data methods
        /// <summary>
        /// Gets a connect string, then creates and opens a new connection of the type named by
        /// DbDatasourceType, returning "True", "False" or an error text that ends with the masked
        /// connect string.
        /// </summary>
        public string DbOpen(string pConnectString)
        {
            //Create the connection string
            string PropResult = "";

            // An empty argument means the string is built from DbServerName, DbDatabaseName and
            // the other parts; any other value is used verbatim with no check.
            if (pConnectString == "")
            {
                PropResult = _Get_DbConnectString(pConnectString);
            }
            else
            {
                _DbConnectString = pConnectString;
                PropResult = "True";
            }
            // Any text other than "True" from the builder is a reason, so nothing is opened and
            // that reason is returned with a prefix.
            if (PropResult != "True")
            {
                return "Invalid data source connect string. Reason: " + PropResult;
            }
            //Open a connection to db using connect string
            try
            {
                // The comparison is exact and case-sensitive: "SqlServer" or "sqlserver" falls
                // through to the unknown-type message.
                if (DbDatasourceType == "SQLSERVER")
                {
                    // A new connection object replaces any earlier one in the field, so calling
                    // DbOpen twice without DbClose leaves the first connection unreferenced but
                    // still open.
                    _oSqlCn = new SqlConnection(_DbConnectString);
                    _oSqlCn.Open();
                    if ((_oSqlCn.State == System.Data.ConnectionState.Open) == true)
                    {
                        return "True";
                    }
                    else if ((_oSqlCn.State == System.Data.ConnectionState.Open) == false)
                    {
                        return "False";
                    }
                }
                else if (DbDatasourceType == "ACCESS")
                {
                    _oOleCn = new OleDbConnection(_DbConnectString);
                    _oOleCn.Open();
                    if ((_oOleCn.State == System.Data.ConnectionState.Open) == true)
                    {
                        return "True";
                    }
                    else if ((_oOleCn.State == System.Data.ConnectionState.Open) == false)
                    {
                        return "False";
                    }
                }
                else
                {
                    return "Unknown data source type '" + DbDatasourceType + "'";
                }
            }
            catch (SqlException oDBException)
            {
                // The provider message is followed directly by the masked string, so a password
                // never appears in the returned text.
                return oDBException.Message + "Connect string: " + _Get_DbConnectStringMasked();
            }
            catch (Exception oException)
            {
                return oException.Message + "Connect string: " + _Get_DbConnectStringMasked();
            }

            return "False";
        }

        /// <summary>
        /// Dispatches on an exact query-type name; pQuery always runs as command text with no
        /// parameters. For example DbSet("Action", "DELETE FROM T") puts the affected row count in
        /// DbOutputObject, while an unrecognised type such as "select" returns a message without
        /// touching the database.
        /// </summary>
        public string DbSet(string pQueryType, string pQuery)
        {
            //This will be called to excute the command
            //No parameters are used.
            string PropResult = "";

            switch (pQueryType)
            {
                case "SelectSingleData":
                    PropResult = _DbSet_SelectSingleData(false, pQuery, null);
                    break;
                case "SelectMultiRows":
                    PropResult = _DbSet_SelectMultiRows(false, pQuery, null);
                    break;
                case "Action":
                    PropResult = _DbSet_Action(false, pQuery, null);
                    break;
                default:
                    PropResult = "Unknown or missing query type";
                    break;
            }
            return PropResult;
        }
        /// <summary>
        /// Same dispatch, but with pIsQueryStoredProc true pQuery is a procedure name and the
        /// CParams list is bound; when it is false the list is never read, so parameters cannot be
        /// attached to plain text queries.
        /// </summary>
        public string DbSet(string pQueryType, string pQuery, bool pIsQueryStoredProc, ArrayList pArrayListParams)
        {
            //This will be called to excute the command
            //Parameters are used.
            string PropResult = "";

            switch (pQueryType)
            {
                case "SelectSingleData":
                    PropResult = _DbSet_SelectSingleData(pIsQueryStoredProc, pQuery, pArrayListParams);
                    break;
                case "SelectMultiRows":
                    PropResult = _DbSet_SelectMultiRows(pIsQueryStoredProc, pQuery, pArrayListParams);
                    break;
                case "Action":
                    PropResult = _DbSet_Action(pIsQueryStoredProc, pQuery, pArrayListParams);
                    break;
                default:
                    PropResult = "Unknown or missing query type";
                    break;
            }
            return PropResult;
        }

        /// <summary>
        /// Closes whichever connection matches the current DbDatasourceType; a never-opened or
        /// already closed connection is skipped, so the method returns "True" even when nothing was
        /// open.
        /// </summary>
        public string DbClose()
        {
            try
            {
                if (this.DbDatasourceType == "SQLSERVER")
                {
                    //Close the SQL Server conection
                    if (_oSqlCn != null && _oSqlCn.State != System.Data.ConnectionState.Closed)
                    {
                        // The connection object stays in the field after closing; a later DbOpen
                        // creates a fresh one instead of reopening it.
                        _oSqlCn.Close();
                    }
                }
                else if (this.DbDatasourceType == "ACCESS")
                {
                    //Close the connection for access DB
                    if (_oOleCn != null && _oOleCn.State != System.Data.ConnectionState.Closed)
                    {
                        _oOleCn.Close();
                    }
                }
                return "True";
            }
            catch (SqlException pex)
            {
                return pex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns "True" after storing a usable string in both _DbConnectString and
        /// DbConnectString, or a reason text when one cannot be built.
        /// </summary>
        private string _Get_DbConnectString(string pConnectString)
        {
            // A caller-supplied string is adopted as is and mirrored to the public field.
            if (pConnectString != "")
            {
                _DbConnectString = pConnectString;
                DbConnectString = _DbConnectString;
                return "True";
            }

            //Use this as the connect string
            SqlConnectionStringBuilder sSqlCnsBld;
            string strMdbLocation = "";

            switch (DbDatasourceType)
            {
                case "SQLSERVER":
                    //Use the following connect string for the SQL Server Database
                    //Server name
                    //Database name
                    //Windows NT security information
                    //Password
                    //Timeout value in SEconds

                    //Create the connect string
                    sSqlCnsBld = new SqlConnectionStringBuilder();
                    // SqlConnectionStringBuilder escapes each value, so a password containing ';'
                    // or quotes is quoted correctly in the final string.
                    sSqlCnsBld.DataSource = DbServerName;
                    sSqlCnsBld.InitialCatalog = DbDatabaseName;
                    sSqlCnsBld.IntegratedSecurity = DbTrustedConnection;
                    // Empty user ID or password leaves that key out of the string entirely rather
                    // than writing an empty value.
                    if (DbUserID != "") sSqlCnsBld.UserID = DbUserID;
                    if (DbPassword != "") sSqlCnsBld.Password = DbPassword;
                    // Seconds; the default of 10 means a server that does not answer makes Open
                    // throw after about ten seconds.
                    sSqlCnsBld.ConnectTimeout = DbConnectionTimeout;
                    _DbConnectString = sSqlCnsBld.ConnectionString;
                    DbConnectString = _DbConnectString;
                    return "True";
                //
                //==========================================================
                case "ACCESS":
                    //OLEDB for MDB i.e Connect to Access database

                    //Please note that the mdb name needs to be treated as program
                    //name and given the complete path (like c:\test\mydb.mdb)
                    strMdbLocation = DbServerName + "\\" + DbDatabaseName;
                    // The file path is the server name and database name joined by a backslash,
                    // e.g. "C:\data" and "dict.mdb" give "C:\data\dict.mdb"; a missing file
                    // returns a message and leaves _DbConnectString unchanged.
                    if (System.IO.File.Exists(strMdbLocation))
                    {
                        _DbConnectString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strMdbLocation;
                        if (DbPassword.Trim() != "")
                        {
                            // Only a non-blank password adds this key; whitespace-only counts as
                            // blank because of the Trim.
                            _DbConnectString = _DbConnectString + ";Jet OLEDB:Database Password=" + DbPassword + ";";
                        }

                        DbConnectString = _DbConnectString;
                        return "True";
                    }
                    else
                    {
                        return "The data source file '" + strMdbLocation + "' does not exists.";
                    }
                //
                //==========================================================
                case "ORACLE":
                    // Returns "True" without building a string; DbOpen then reports an unknown
                    // data source type because it only opens SQLSERVER and ACCESS.
                    return "True";
                //
                //==========================================================
                default:
                    // Reached for any unrecognised type, not just an empty one.
                    return "Unable to build data source connect string. Data source type empty.";
            }
        }

        //The connect string for messages, with its password masked
        private string _Get_DbConnectStringMasked()
        {
            // Replaces each Password or Pwd value, quoted or not, case-insensitively. For example
            // "Server=s;Password=abc;Timeout=10" becomes "Server=s;Password=*****;Timeout=10", and
            // Pwd="a;b" is masked whole because a double-quoted value may contain semicolons and
            // doubled quotes.
            return Regex.Replace(_DbConnectString, @"(Password|Pwd)\s*=\s*(""(""""|[^""])*""|'(''|[^'])*'|[^;]*)", "$1=*****", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Runs pQuery with ExecuteScalar, so DbOutputObject receives the first column of the first
        /// row, null when no row comes back, or DBNull when that cell is null.
        /// </summary>
        private string _DbSet_SelectSingleData(bool pStoredProc, string pQuery, ArrayList pArrayListParams)
        {
            string PropResult = "";
            // Cleared first so that a failed call never leaves the previous call's value looking
            // like the current result.
            DbOutputObject = null;
            

            if (DbDatasourceType == "SQLSERVER")
            {
                #region Sql Server
                try
                {
                    SqlCommand oSqlCmd = new SqlCommand(pQuery, _oSqlCn);
                    if (pStoredProc == true)
                    {
                        oSqlCmd.CommandType = CommandType.StoredProcedure;
                        // Parameter-building errors are returned before anything executes, so the
                        // procedure never runs with a partial parameter set.
                        PropResult = _Set_SqlParameters(oSqlCmd, pArrayListParams);
                        if (PropResult != "True")
                        {
                            return PropResult;
                        }
                    }
                    else
                    {
                        oSqlCmd.CommandType = CommandType.Text;
                    }

                    DbOutputObject = oSqlCmd.ExecuteScalar();

                    //cleanup objects
                    oSqlCmd.Dispose();

                    return "True";
                }
                catch (SqlException ex)
                {
                    return ex.Message;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                #endregion
            }
            else if (DbDatasourceType == "ACCESS")
            {
                #region Access
                try
                {
                    // Uses whichever OLE DB connection DbOpen stored; with no open connection the
                    // command fails and its message is returned.
                    OleDbCommand oOleCmd = new OleDbCommand(pQuery, _oOleCn);
                    if (pStoredProc == true)
                    {
                        oOleCmd.CommandType = CommandType.StoredProcedure;
                        PropResult = _Set_OleParameters(oOleCmd, pArrayListParams);
                        if (PropResult != "True")
                        {
                            return PropResult;
                        }
                    }
                    else
                    {
                        oOleCmd.CommandType = CommandType.Text;
                    }

                    DbOutputObject = oOleCmd.ExecuteScalar();
                    
                    //cleanup objects
                    oOleCmd.Dispose();

                    return "True";
                }
                catch (OleDbException ex)
                {
                    return ex.Message;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                #endregion
            }
            else
            {
                return "Unknown or missing data source type";
            }
        }

        /// <summary>
        /// Fills DbOutputDataTable with every row of every column pQuery returns, for SQL Server or
        /// the OLE DB file.
        /// </summary>
        private string _DbSet_SelectMultiRows(bool pStoredProc, string pQuery, ArrayList pArrayListParams)
        {
            string PropResult = "";
            string strSQL = "";
            // A new table is created per call, so a table a caller kept from an earlier call is
            // not altered; on failure the caller sees this new table rather than the old result.
            DbOutputDataTable = new DataTable();
            
            if (DbDatasourceType == "SQLSERVER")
            {
                #region Sql Server
                try
                {
                    SqlCommand oSqlCmd = new SqlCommand(pQuery, _oSqlCn);
                    if (pStoredProc == true)
                    {
                        oSqlCmd.CommandType = CommandType.StoredProcedure;
                        // 800 seconds, applied only to SQL Server stored procedures; text queries
                        // and the ACCESS path keep the provider's default timeout.
                        oSqlCmd.CommandTimeout = 800;
                        PropResult = _Set_SqlParameters(oSqlCmd, pArrayListParams);
                        if (PropResult != "True")
                        {
                            return PropResult;
                        }
                    }
                    else
                    {
                        oSqlCmd.CommandType = CommandType.Text;
                    }

                    //Get the current SQL statement
                    strSQL = oSqlCmd.CommandText;

                    //Return data table object
                    SqlDataAdapter oDa = new SqlDataAdapter(oSqlCmd);
                    // The data adapter opens the connection itself if it is closed and closes it
                    // again afterwards, so a fill can succeed even after DbClose.
                    oDa.Fill(DbOutputDataTable);

                    //cleanup objects
                    oDa.Dispose();
                    oSqlCmd.Dispose();

                    return "True";
                }
                catch (SqlException ex)
                {
                    return ex.Message + "; SQL=" + strSQL;
                }
                catch (Exception ex)
                {
                    return ex.Message + "; SQL=" + strSQL;
                }
                #endregion
            }
            else if (DbDatasourceType == "ACCESS")
            {
                #region Access
                try
                {
                    OleDbCommand oOleCmd = new OleDbCommand(pQuery, _oOleCn);
                    if (pStoredProc == true)
                    {
                        oOleCmd.CommandType = CommandType.StoredProcedure;
                        PropResult = _Set_OleParameters(oOleCmd, pArrayListParams);
                        if (PropResult != "True")
                        {
                            return PropResult;
                        }
                    }
                    else
                    {
                        oOleCmd.CommandType = CommandType.Text;
                    }

                    //Return data table object
                    OleDbDataAdapter oDa = new OleDbDataAdapter(oOleCmd);
                    // Column names and types of the new table come from the OLE DB result set.
                    oDa.Fill(DbOutputDataTable);

                    //cleanup objects
                    oDa.Dispose();
                    oOleCmd.Dispose();

                    return "True";
                }
                catch (OleDbException ex)
                {
                    return ex.Message;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                #endregion
            }
            else
            {
                return "Unknown or missing data source type";
            }
        }

        /// <summary>
        /// Runs pQuery with ExecuteNonQuery, so DbOutputObject holds a boxed int row count;
        /// statements that change no rows, such as a SELECT, give -1.
        /// </summary>
        private string _DbSet_Action(bool pStoredProc, string pQuery, ArrayList pArrayListParams)
        {
            //Returns the no of records affected

            string PropResult = "";
            // Reset for the same reason as in the single-value path: a failure leaves null, not a
            // stale count.
            DbOutputObject = null;

            if (DbDatasourceType == "SQLSERVER")
            {
                #region Sql Server
                //return the number of rows affected
                //pass the 'true' value for stored proc else sql
                try
                {
                    SqlCommand oSqlCmd = new SqlCommand(pQuery, _oSqlCn);
                    if (pStoredProc == true)
                    {
                        oSqlCmd.CommandType = CommandType.StoredProcedure;
                        PropResult = _Set_SqlParameters(oSqlCmd, pArrayListParams);
                        if (PropResult != "True")
                        {
                            return PropResult;
                        }
                    }
                    else
                    {
                        oSqlCmd.CommandType = CommandType.Text;
                    }

                    // For a stored procedure the count covers all rows changed inside it unless
                    // the procedure turns counting off.
                    DbOutputObject = oSqlCmd.ExecuteNonQuery();

                    //cleanup objects
                    oSqlCmd.Dispose();

                    return "True";
                }
                catch (SqlException ex)
                {
                    return ex.Message;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                #endregion
            }
            else if (DbDatasourceType == "ACCESS")
            {
                #region Access
                //return the number of rows affected
                //pass the 'true' value for stored proc else sql
                try
                {
                    OleDbCommand oOleCmd = new OleDbCommand(pQuery, _oOleCn);
                    if (pStoredProc == true)
                    {
                        oOleCmd.CommandType = CommandType.StoredProcedure;
                        PropResult = _Set_OleParameters(oOleCmd, pArrayListParams);
                        if (PropResult != "True")
                        {
                            return PropResult;
                        }
                    }
                    else
                    {
                        oOleCmd.CommandType = CommandType.Text;
                    }

                    // The OLE DB provider reports the rows touched by the single statement in
                    // pQuery.
                    DbOutputObject = oOleCmd.ExecuteNonQuery();

                    //cleanup objects
                    oOleCmd.Dispose();

                    return "True";
                }
                catch (OleDbException ex)
                {
                    return ex.Message;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                #endregion
            }
            else
            {
                return "Unknown or missing data source type";
            }
        }

        /// <summary>
        /// Converts each CParams into a SqlParameter in list order and adds it to the command,
        /// returning "True" or the first error message.
        /// </summary>
        private string _Set_SqlParameters(SqlCommand pSqlCmd, ArrayList pArrayListParams)
        {
            // A null list means the procedure takes no parameters; an empty list behaves the same
            // way, adding nothing.
            if (pArrayListParams == null)
            {
                return "True";
            }

            SqlParameter oParam;
            //Create required parameters

            try
            {
                // The foreach casts each element to CParams, so any other object in the ArrayList
                // throws an InvalidCastException that is caught below and returned as its message.
                foreach (CParams Param in pArrayListParams)
                {
                    oParam = new SqlParameter();
                    // SQL Server matches stored-procedure parameters by name, so ParamName must
                    // equal the procedure's parameter name, usually including the leading '@'.
                    oParam.ParameterName = Param.ParamName;
                    oParam.SqlDbType = Param.ParamDataType;
                    oParam.Value = Param.ParamValue;
                    oParam.Direction = Param.ParamDirection;
                    pSqlCmd.Parameters.Add(oParam);
                }
                return "True";
            }
            catch (SqlException ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds OleDbParameter objects from the same CParams list; ParamDataType is not copied,
        /// so each parameter's type is inferred from its string value.
        /// </summary>
        private string _Set_OleParameters(OleDbCommand pOleCmd, ArrayList pArrayListParams)
        {
            if (pArrayListParams == null)
            {
                return "True";
            }

            OleDbParameter oParam;
            //Create required parameters

            try
            {
                // OLE DB binds parameters by position rather than by name, so the list order must
                // match the order the query or procedure declares them.
                foreach (CParams Param in pArrayListParams)
                {
                    oParam = new OleDbParameter();
                    oParam.ParameterName = Param.ParamName;
                    oParam.Value = Param.ParamValue;
                    oParam.Direction = Param.ParamDirection;
                    pOleCmd.Parameters.Add(oParam);
                }
                return "True";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
    }
    #endregion
}
