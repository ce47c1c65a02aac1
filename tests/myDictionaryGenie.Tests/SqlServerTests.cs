/*
 * Starts a local server on port 14330 backed by a temporary file, then drives CWrapperData through
 * open, text commands, stored procedures, a failing query and close. Each DbSet returns "True" or
 * a message and leaves its result in DbOutputObject or DbOutputDataTable, so each assert reads the
 * call just before it. The finally block stops the listener and deletes the file even when an
 * assert fails.
 */
using System.Collections;
using System.Linq;
using System.IO;
using myDictionaryGenieWrapper;
using Xunit;

namespace myDictionaryGenie.Tests
{
  public class SqlServerTests
  {
    [Fact]
    public void SqlServerDataSourceRunsTextAndStoredProcedures()
    {
      string database = Path.GetTempFileName();
      System.Net.Sockets.TcpListener oServer = SqlServer.Program.Start(14330, database);
      try
      {
        CWrapperData oData = new CWrapperData();
        oData.DbServerName = "127.0.0.1,14330";
        oData.DbDatabaseName = "Words";
        oData.DbUserID = "genie";
        oData.DbPassword = "any";
        Assert.Equal("True", oData.DbOpen(""));

        Assert.Equal("True", oData.DbSet("Action", "CREATE TABLE Word (Name TEXT, Meaning TEXT); INSERT INTO Word VALUES ('hello', 'a greeting'), ('river', 'a stream')"));
        // After an Action the output is the integer row count: two inserted rows give 2.
        Assert.Equal(2, oData.DbOutputObject);
        Assert.Equal("True", oData.DbSet("SelectMultiRows", "SELECT Name, Meaning FROM Word ORDER BY Name"));
        Assert.Equal(2, oData.DbOutputDataTable.Rows.Count);
        Assert.Equal("river", oData.DbOutputDataTable.Rows[1][0]);
        Assert.Equal("True", oData.DbSet("SelectSingleData", "SELECT count(*) FROM Word"));
        // SelectSingleData gives the value as a string, so the count is "2", not the integer 2.
        Assert.Equal("2", oData.DbOutputObject);

        // A row in StoredProcedures pairs a name with its text, and passing true runs the text
        // found by that name.
        Assert.Equal("True", oData.DbSet("Action", "INSERT INTO StoredProcedures VALUES ('GetMeaning', 'SELECT Meaning FROM Word WHERE Name = @Name')"));
        ArrayList oParams = new ArrayList { new CParams { ParamName = "@Name", ParamValue = "river" } };
        Assert.Equal("True", oData.DbSet("SelectMultiRows", "GetMeaning", true, oParams));
        Assert.Equal("a stream", Assert.Single(oData.DbOutputDataTable.Rows.Cast<System.Data.DataRow>()).ItemArray[0]);
        // A declared type is sent: "007" goes as the INT 7.
        Assert.Equal("True", oData.DbSet("Action", "INSERT INTO StoredProcedures VALUES ('Echo', 'SELECT @Count')"));
        oParams = new ArrayList { new CParams { ParamName = "@Count", ParamValue = "007", ParamDataType = System.Data.SqlDbType.Int } };
        Assert.Equal("True", oData.DbSet("SelectSingleData", "Echo", true, oParams));
        Assert.Equal("7", oData.DbOutputObject);

        // A failed command returns the engine's message in place of "True".
        Assert.Contains("no such table: Missing", oData.DbSet("SelectMultiRows", "SELECT * FROM Missing"));
        Assert.Equal("True", oData.DbClose());

        // No server listens here; the message does not show the password.
        oData.DbServerName = "127.0.0.1,14331";
        oData.DbPassword = "a;secret";
        // A one-second timeout keeps the failing open short.
        oData.DbConnectionTimeout = 1;
        string strResult = oData.DbOpen("");
        Assert.Contains("Password=*****;", strResult);
        Assert.DoesNotContain("secret", strResult);
      }
      finally
      {
        oServer.Stop();
        File.Delete(database);
      }
    }
  }
}
