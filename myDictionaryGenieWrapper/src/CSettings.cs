/*
 * Reads and writes the settings row of the program's data file through a CWrapperData connection,
 * which the constructor opens and DbClose releases. GetData_Settings copies the first row into the
 * public string fields and adds an empty row when the table has none. The save methods then write
 * the fields back with UPDATE statements that have no WHERE, so they rely on exactly that one row.
 * Each method returns "True" or the error text followed by the SQL it ran.
 */
using System;
using System.Reflection;
using System.IO;
using System.Data;
using myDictionaryGenieWrapper;
namespace myDictionaryGenieWrapper
{
    public class CSettings
    {
        #region DataAccess
        private CWrapperData _oData;
        public DataTable DataTableObject;
        public string DbConnectStatus = "";
        public string SQL = "";
        public string DebugMsg = "";

        /// <summary>
        /// Filled by GetData_Settings through ToString, so a NULL column reads as "".
        /// </summary>
        public string UserName = "";
        public string SpeechVoice = "";
        /// <summary>
        /// Stored in the TimeNotifyInterval column.
        /// </summary>
        public string ReadAloudTime = "";
        /// <summary>
        /// Read back as "1" once SaveData_Settings_TermsAccepted has run.
        /// </summary>
        public string TermsAccepted = "";
        public CSettings()
        {
            string PropResult = "";

            //Open Database access
            PropResult = DbOpen();
            // On failure the status carries the error and the data source; the instance is not
            // meant to be used after that.
            if (PropResult != "True")
            {
                DbConnectStatus = "Error connecting to data source. " + "\r" + PropResult + "\r" + "Data source: " + this._oData.DbConnectString;
            }
            else
            {
                DbConnectStatus = "True";
            }
        }

        public string DbOpen()
        {
            string strApp;
            string Result = "";

            try
            {
                this._oData = new CWrapperData();
                this._oData.DbDatasourceType = "ACCESS";
                // The same path handling as CLicenseKey.DbOpen: the CodeBase scheme is stripped to
                // give the folder that holds the data file.
                strApp = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                strApp = strApp.Replace(@"file:\", "").Replace("file:", "");
                this._oData.DbServerName = strApp;
                this._oData.DbPassword = "<DB_PASSWORD>";
                this._oData.DbDatabaseName = CStatic.DbName;
                Result = _oData.DbOpen("");

                return Result;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string DbClose()
        {
            string PropResult = "";
            string Result = "";

            // _oData is dropped afterwards, so this instance cannot be reopened or used again.
            PropResult = this._oData.DbClose();

            Result = PropResult;
            this._oData = null;
            return Result;
        }
        #endregion

        #region Data methods
        public string GetData_Settings()
        {
            string PropResult = "";
            string strSQL = "";
            string strDbTableName = "";

            try
            {
                strDbTableName = "Settings";
                strSQL = "SELECT UserName, SpeechVoiceName, TimeNotifyInterval, TermsAccepted FROM " + strDbTableName;
                SQL = strSQL;
                PropResult = _oData.DbSet("SelectMultiRows", strSQL);
                if (PropResult != "True")
                {
                    return PropResult + "; SQL=" + strSQL;
                }

                DataTableObject = _oData.DbOutputDataTable;
                // Only the first row is read, matching the single row the save methods update.
                foreach (DataRow drow in DataTableObject.Rows)
                {
                    this.UserName = drow[0].ToString();
                    this.SpeechVoice = drow[1].ToString();
                    this.ReadAloudTime = drow[2].ToString();
                    this.TermsAccepted = drow[3].ToString();
                    break;
                }

                //The one settings row that the save methods update
                //is added on first read, after the first use check
                if (DataTableObject.Rows.Count == 0)
                {
                    // The fields are not reloaded after the insert, so they stay "" for this call.
                    strSQL = "INSERT INTO " + strDbTableName + " (UserName) VALUES (NULL)";
                    SQL = strSQL;
                    PropResult = _oData.DbSet("Action", strSQL);
                    if (PropResult != "True")
                    {
                        return PropResult + "; SQL: " + strSQL;
                    }
                }

                return "True";
            }
            catch (Exception ex)
            {
                return "Exception [GetSettings] => " + ex.Message + "; SQL: " + strSQL;
            }
        }

        public string SaveData_Settings_TermsAccepted()
        {
            string PropResult = "";
            string strSQL = "";
            string strDbTableName = "";

            try
            {
                strDbTableName = "Settings";
                strSQL = "UPDATE " + strDbTableName + " SET ";
                // Written as the number 1 without quotes, which GetData_Settings later reads back
                // as "1".
                strSQL += "TermsAccepted = " + 1 ;

                SQL = strSQL;
                PropResult = _oData.DbSet("Action", strSQL);
                if (PropResult != "True")
                {
                    return PropResult + "; SQL: " + strSQL;
                }

                return "True";
            }
            catch (Exception ex)
            {
                return "Exception [SaveData_Settings_TermsAccepted] => " + ex.Message + "; SQL: " + strSQL;
            }
        }

        /// <summary>
        /// Writes the user name, voice and read-aloud time but not TermsAccepted, which keeps its
        /// last value.
        /// </summary>
        public string SaveData_Settings()
        {
            string PropResult = "";
            string strSQL = "";
            string strDbTableName = "";

            try
            {
                strDbTableName = "Settings";
                strSQL = "UPDATE " + strDbTableName + " SET ";
                // Quotes are doubled, so O'Brien is sent as 'O''Brien' and stored unchanged.
                strSQL = strSQL + "UserName = '" + UserName.Replace("'", "''") + "'";
                strSQL = strSQL + ",SpeechVoiceName = '" + SpeechVoice.Replace("'", "''") + "'";
                strSQL = strSQL + ",TimeNotifyInterval = '" + ReadAloudTime.Replace("'", "''") + "'";

                SQL = strSQL;
                PropResult = _oData.DbSet("Action", strSQL);
                if (PropResult != "True")
                {
                    return PropResult + "; SQL: " + strSQL;
                }

                return "True";
            }
            catch (Exception ex)
            {
                return "Exception [SaveData_Settings] => " + ex.Message + "; SQL: " + strSQL;
            }
        }
        #endregion
    }
}
