/*
 * Keeps the trial and licence record in the Register table of the program's data file, through a
 * CWrapperData connection that the constructor opens and DbClose releases. Each method returns
 * "True" or an error text that ends with the SQL it ran, and leaves its outcome in the public
 * fields Registered, TrialDaysRemaining and RegistrationMsg. On a fresh file SaveData_FirstUseDate
 * writes the first-use date that GetTrialDaysRemaining later counts seven days from. Both treat an
 * empty Register beside a non-empty check table as a licence violation. Stored values are Base64
 * of their UTF-16 bytes.
 */
using System;
using System.Reflection;
using System.IO;
using System.Data;

using myDictionaryGenieWrapper;
namespace myDictionaryGenieWrapper
{
    public class CLicenseKey
    {
        #region DataAccess
        /// <summary>
        /// Created by DbOpen and set to null by DbClose, so no method works after DbClose.
        /// </summary>
        private CWrapperData _oData;
        /// <summary>
        /// Holds the result of the last query, overwritten by every method that selects.
        /// </summary>
        public DataTable DataTableObject;
        public string DbConnectStatus = "";
        public string SQL = "";
        public string DebugMsg = "";
        /// <summary>
        /// A string, not a number: GetTableRecCount stores the ToString of count(*), and callers
        /// compare it with "0".
        /// </summary>
        private string MainTableRecCount = "0";
        public bool Registered;
        public string RegistrationMsg = "";
        /// <summary>
        /// Set only on the unregistered paths of GetTrialDaysRemaining and in the violation branch
        /// of SaveData_FirstUseDate; it may be zero or negative.
        /// </summary>
        public int TrialDaysRemaining;
        /// <summary>
        /// Set by the caller before GetTrialDaysRemaining or SaveData_LicenseKey; a stored key
        /// counts as valid only when it equals this value.
        /// </summary>
        public string LicenseKey = "";

        public CLicenseKey()
        {
            string PropResult = "";

            //Open Database access
            PropResult = DbOpen();
            // On failure the status carries the error and the data source, and callers are
            // expected to stop before using the instance.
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
                // GetDirectoryName of the CodeBase URI keeps its scheme, as in file:\C:\App on
                // Windows; the two Replace calls strip it to leave a plain folder path for the
                // data file.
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

            PropResult = this._oData.DbClose();

            Result = PropResult;
            this._oData = null;
            return Result;
        }
        #endregion

        #region Encryption methods
        /// <summary>
        /// Turns the text into UTF-16 bytes and those into Base64, so "ab" becomes the bytes 61 00
        /// 62 00 and then "YQBiAA==".
        /// </summary>
        private string EncryptedString_Base64(string pData)
        {
            return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(pData));
        }

        private string DecryptedString_Base64(string pData)
        {
            // FromBase64String throws on text that is not Base64; the callers' catch blocks turn
            // that into their "Exception [...]" result.
            return System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(pData));
        }
        #endregion

        #region Registration methods
        public string SaveData_FirstUseDate()
        {
            //Add the first use date only if there is no value
            //saved in the database above

            string PropResult = "";
            string strSQL = "";
            string strDbTableName = "";
            string strData = "";

            try
            {
                strDbTableName = "Register";
                strSQL = "SELECT Data1 FROM " + strDbTableName;
                SQL = strSQL;
                PropResult = _oData.DbSet("SelectMultiRows", strSQL);
                if (PropResult != "True")
                {
                    return PropResult + "; SQL=" + strSQL;
                }

                DataTableObject = _oData.DbOutputDataTable;
                // Only the first row counts; an empty table or an empty Data1 leaves strData as
                // "", which is taken as first use.
                foreach (DataRow drow in DataTableObject.Rows)
                {
                    strData = drow[0].ToString();
                    break;
                }


                if (strData == "")
                {
                    //Check if any data exists in the main table
                    //
                    //No data exists in the register table, this would be first use
                    //But first check if the register table is empty or has been
                    //found out of sequence, if there are few records in the main table
                    //then, the application has been exposed somehow compromizing 
                    //the registration security
                    PropResult = GetTableRecCount();
                    // Example: a check table with 3 rows gives "3" and a violation. A failed count
                    // is treated the same way, and the message is returned in place of "True", so
                    // the caller stops.
                    if (MainTableRecCount != "0" || PropResult != "True")
                    {
                        TrialDaysRemaining = 0;
                        RegistrationMsg = "Violation of software license. Please contact software vendor.";
                        return RegistrationMsg;
                    }

                    // Enter the transaction date
                    strData = DateTime.Today.ToShortDateString();
                    strData = EncryptedString_Base64(strData);
                    strSQL = "INSERT INTO " + strDbTableName + " (";
                    strSQL += "Data1";
                    strSQL += ") VALUES(";
                    strSQL = strSQL + "'" + strData.Replace("'", "''") + "'";
                    strSQL += ")";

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
                return "Exception [SaveData_FirstUseDate] => " + ex.Message + "; SQL: " + strSQL;
            }

        }

        /// <summary>
        /// Reads the first Register row. A stored key decides registration and skips the date
        /// check; otherwise the trial ends seven days after the first-use date in Data1. It returns
        /// "True" even for an invalid key or a violation, so callers must read TrialDaysRemaining
        /// and RegistrationMsg.
        /// </summary>
        public string GetTrialDaysRemaining()
        {
            string PropResult = "";
            string strSQL = "";
            string strDbTableName = "";
            string strLastUsedDate = "";
            string strLicenseKey = "";

            try
            {
                // Reset on every call, so a second call with another LicenseKey can clear an
                // earlier match.
                Registered = false;
                strDbTableName = "Register";
                strSQL = "SELECT Data1, Data2 FROM " + strDbTableName;
                SQL = strSQL;
                PropResult = _oData.DbSet("SelectMultiRows", strSQL);
                if (PropResult != "True")
                {
                    return PropResult + "; SQL=" + strSQL;
                }

                DataTableObject = _oData.DbOutputDataTable;
                foreach (DataRow drow in DataTableObject.Rows)
                {
                    strLastUsedDate = drow[0].ToString();
                    strLicenseKey = drow[1].ToString();
                    break;
                }

                //Check if the software has been registered
                if (strLicenseKey != "")
                {
                    strLicenseKey = DecryptedString_Base64(strLicenseKey);
                    // On a match TrialDaysRemaining keeps whatever value it held before.
                    if (strLicenseKey == this.LicenseKey)
                    {
                        Registered = true;
                    }
                    else
                    {
                        TrialDaysRemaining = 0;
                        RegistrationMsg = "Invalid License Key. Please contact software vendor.";
                    }
                    return "True";
                }

                if (strLastUsedDate != "")
                {
                    strLastUsedDate = DecryptedString_Base64(strLastUsedDate);
                    // An unparseable date throws here and is returned through the catch block.
                    DateTime dtLastUsedDate = DateTime.Parse(strLastUsedDate);
                    dtLastUsedDate = dtLastUsedDate.AddDays(7);
                    // Example: first use on day D and today D+2 give D+7-(D+2), which is 5 days;
                    // on day D itself 7; on D+9 it is -2.
                    TimeSpan ts = dtLastUsedDate - DateTime.Today;
                    TrialDaysRemaining = ts.Days;
                }
                else
                {
                    //Check if any data exists in the main table
                    //
                    // Used date i not found. This is would be first use
                    //But first check if the register table is empty or has been
                    //found out of sequence, if there are few records in the main table
                    //then, the application has been exposed somehow compromizing 
                    //the registration security
                    TrialDaysRemaining = 7;
                    // Same check as in SaveData_FirstUseDate: an empty Register is a real first
                    // use only while the check table is still empty.
                    PropResult = GetTableRecCount();
                    if (MainTableRecCount != "0" || PropResult != "True")
                    {
                        TrialDaysRemaining = 0;
                        RegistrationMsg = "Violation of software license. Please contact software vendor.";
                    }
                }

                return "True";
            }
            catch (Exception ex)
            {
                return "Exception [GetTrialDaysRemaining] => " + ex.Message + "; SQL: " + strSQL;
            }
        }

        /// <summary>
        /// The UPDATE has no WHERE, so every Register row gets the key; with no row yet it changes
        /// nothing, so the first-use row must exist first.
        /// </summary>
        public string SaveData_LicenseKey()
        {
            string PropResult = "";
            string strSQL = "";
            string strDbTableName = "";
            string strNewLicenseKey = "";

            try
            {
                strDbTableName = "Register";
                strNewLicenseKey = EncryptedString_Base64(this.LicenseKey);
                strSQL = "UPDATE " + strDbTableName + " SET ";
                strSQL = strSQL + "Data2 = '" + strNewLicenseKey.Replace("'", "''") + "'";

                SQL = strSQL;
                PropResult = _oData.DbSet("Action", strSQL);
                if (PropResult != "True")
                {
                    return PropResult + "; SQL: " + strSQL;
                }

                // Set from the write alone, without reading the key back.
                Registered = true;
                return "True";
            }
            catch (Exception ex)
            {
                return "Exception [SaveData_FirstUseDate] => " + ex.Message + "; SQL: " + strSQL;
            }
        }

        /// <summary>
        /// Counts the rows of the table that CStatic names, for the first-use checks above.
        /// </summary>
        private string GetTableRecCount()
        {
            string PropResult = "";
            string strSQL = "";
            string strDbTableName = "";

            // Reset first so a failed query cannot leave an earlier count behind; callers still
            // check the returned status.
            MainTableRecCount = "0";

            try
            {
                strDbTableName = CStatic.DbTableNameForValidLicenseCheck;
                strSQL = "SELECT count(*) FROM " + strDbTableName;
                SQL = strSQL;
                PropResult = _oData.DbSet("SelectMultiRows", strSQL);
                if (PropResult != "True")
                {
                    return PropResult + "; SQL=" + strSQL;
                }

                DataTableObject = _oData.DbOutputDataTable;
                foreach (DataRow drow in DataTableObject.Rows)
                {
                    MainTableRecCount = drow[0].ToString();
                    break;
                }


                return "True";
            }
            catch (Exception ex)
            {
                return "Exception [GetTableRecCount] => " + ex.Message + "; SQL: " + strSQL;
            }

        }
        #endregion
    }
}
