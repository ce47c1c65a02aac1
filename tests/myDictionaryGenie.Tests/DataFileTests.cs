/*
 * Runs the licence and settings classes and then CWrapperData itself against a fresh copy of the
 * data file from TestHost.FreshDataFile. Each test starts from that fresh file because the
 * first-use check depends on what the Register and settings tables already hold.
 */
using System.Collections;
using System.IO;
using myDictionaryGenieWrapper;
using Xunit;

namespace myDictionaryGenie.Tests
{
  // The program's Access data file, through CWrapperData's "ACCESS" data source.
  public class DataFileTests
  {
    [Fact]
    public void TrialIsCountedAndAStoredKeyMatched()
    {
      TestHost.FreshDataFile();
      CLicenseKey oLicenseKey = new CLicenseKey();
      Assert.Equal("True", oLicenseKey.DbConnectStatus);
      Assert.Equal("True", oLicenseKey.SaveData_FirstUseDate());
      Assert.Equal("True", oLicenseKey.GetTrialDaysRemaining());
      // On the day of first use the date plus seven days minus today gives 7.
      Assert.Equal(7, oLicenseKey.TrialDaysRemaining);
      Assert.False(oLicenseKey.Registered);

      oLicenseKey.LicenseKey = "a key the vendor gave";
      Assert.Equal("True", oLicenseKey.SaveData_LicenseKey());
      oLicenseKey.DbClose();

      // A new instance shows the key was stored. LicenseKey is set before the check because the
      // stored key is compared against it.
      oLicenseKey = new CLicenseKey();
      oLicenseKey.LicenseKey = "a key the vendor gave";
      Assert.Equal("True", oLicenseKey.GetTrialDaysRemaining());
      Assert.True(oLicenseKey.Registered);
      oLicenseKey.LicenseKey = "another key";
      // A different key still returns "True", but with no registration, zero days and the
      // invalid-key message.
      Assert.Equal("True", oLicenseKey.GetTrialDaysRemaining());
      Assert.False(oLicenseKey.Registered);
      Assert.Equal(0, oLicenseKey.TrialDaysRemaining);
      Assert.Equal("Invalid License Key. Please contact software vendor.", oLicenseKey.RegistrationMsg);
      oLicenseKey.DbClose();
    }

    [Fact]
    public void SettingsWithoutAFirstUseDateAreTampering()
    {
      TestHost.FreshDataFile();
      // On a fresh file, reading the settings first inserts their row, so the licence check finds
      // rows in its check table but no first-use date.
      CSettings oSettings = new CSettings();
      Assert.Equal("True", oSettings.GetData_Settings());
      oSettings.DbClose();

      CLicenseKey oLicenseKey = new CLicenseKey();
      // SaveData_FirstUseDate returns the violation message, while GetTrialDaysRemaining returns
      // "True" and reports the violation through its fields.
      Assert.Equal("Violation of software license. Please contact software vendor.", oLicenseKey.SaveData_FirstUseDate());
      Assert.Equal("True", oLicenseKey.GetTrialDaysRemaining());
      Assert.Equal(0, oLicenseKey.TrialDaysRemaining);
      Assert.Equal("Violation of software license. Please contact software vendor.", oLicenseKey.RegistrationMsg);
      oLicenseKey.DbClose();
    }

    [Fact]
    public void SettingsAreSavedAndReadBack()
    {
      TestHost.FreshDataFile();
      CLicenseKey oLicenseKey = new CLicenseKey();
      Assert.Equal("True", oLicenseKey.SaveData_FirstUseDate());
      oLicenseKey.DbClose();

      CSettings oSettings = new CSettings();
      Assert.Equal("True", oSettings.GetData_Settings());
      // The apostrophe checks that quote doubling stores the name unchanged.
      oSettings.UserName = "O'Brien";
      oSettings.SpeechVoice = "English_(America)";
      oSettings.ReadAloudTime = "15";
      Assert.Equal("True", oSettings.SaveData_Settings());
      Assert.Equal("True", oSettings.SaveData_Settings_TermsAccepted());
      oSettings.DbClose();

      oSettings = new CSettings();
      Assert.Equal("True", oSettings.GetData_Settings());
      Assert.Equal("O'Brien", oSettings.UserName);
      Assert.Equal("English_(America)", oSettings.SpeechVoice);
      Assert.Equal("15", oSettings.ReadAloudTime);
      Assert.Equal("1", oSettings.TermsAccepted);
      oSettings.DbClose();
    }

    [Fact]
    public void AccessDataSourceSelectsAndActs()
    {
      TestHost.FreshDataFile();
      // Results are ignored; the calls only put one row into Register and one into Settings.
      new CLicenseKey().SaveData_FirstUseDate();
      new CSettings().GetData_Settings();

      CWrapperData oData = TestHost.OpenDataFile();
      Assert.Equal("True", oData.DbSet("SelectSingleData", "SELECT count(*) FROM Register"));
      // SelectSingleData gives count(*) as a long; after an Action, DbOutputObject holds the int
      // count of changed rows.
      Assert.Equal(1L, oData.DbOutputObject);
      Assert.Equal("True", oData.DbSet("SelectMultiRows", "SELECT UserName, TermsAccepted FROM Settings"));
      Assert.Equal(2, oData.DbOutputDataTable.Columns.Count);
      Assert.Single(oData.DbOutputDataTable.Rows);
      Assert.Equal("True", oData.DbSet("Action", "UPDATE Settings SET TermsAccepted = 1"));
      Assert.Equal(1, oData.DbOutputObject);

      // A stored query of the stand-in lives in its table StoredProcedures, here for this connection only.
      Assert.Equal("True", oData.DbSet("Action", "CREATE TEMP TABLE StoredProcedures (Name, Body); INSERT INTO StoredProcedures VALUES ('Accepted', 'SELECT count(*) FROM Settings WHERE TermsAccepted = @Accepted')"));
      Assert.Equal("True", oData.DbSet("SelectSingleData", "Accepted", true, new ArrayList { new CParams { ParamName = "@Accepted", ParamValue = "1" } }));
      Assert.Equal(1L, oData.DbOutputObject);

      // An unknown query type gets a fixed message, and engine errors are passed through in the
      // result text.
      Assert.Equal("Unknown or missing query type", oData.DbSet("SelectAll", "SELECT * FROM Settings"));
      Assert.Contains("no such table: Missing", oData.DbSet("SelectMultiRows", "SELECT * FROM Missing"));
      Assert.Equal("True", oData.DbClose());
    }

    [Fact]
    public void UnknownSourcesAndAMissingDataFileAreReported()
    {
      CWrapperData oData = new CWrapperData();
      oData.DbDatasourceType = "ORACLE";
      // Once DbOpen rejects the type, DbSet refuses every call with its own message.
      Assert.Equal("Unknown data source type 'ORACLE'", oData.DbOpen(""));
      Assert.Equal("Unknown or missing data source type", oData.DbSet("Action", "DELETE FROM Settings"));

      string strDataFile = Path.Combine(TestHost.Folder, CStatic.DbName);
      // The file is moved aside so the constructor's open fails; finally moves it back for the
      // other tests.
      File.Move(strDataFile, strDataFile + ".away");
      try
      {
        CLicenseKey oLicenseKey = new CLicenseKey();
        // The expected path joins the folder and the file name with a backslash.
        Assert.Contains("The data source file '" + TestHost.Folder + "\\" + CStatic.DbName + "' does not exists.", oLicenseKey.DbConnectStatus);
      }
      finally
      {
        File.Move(strDataFile + ".away", strDataFile);
      }
    }
  }
}
