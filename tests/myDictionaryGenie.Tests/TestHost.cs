using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using myDictionaryGenieWrapper;
using Xunit;

// The tests share the data file, the dictionary stand-in and the program's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace myDictionaryGenie.Tests
{
  public static class TestHost
  {
    // The folder of the wrapper's DLL, where the data file lies.
    public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
    public const int DictionaryPort = 18080;
    private static TcpListener _oDictionary;

    // The program reaches the dictionary site through the standard proxy setting, read once at the
    // first web request.
    static TestHost()
    {
      Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + DictionaryPort);
    }

    public static void StartDictionary()
    {
      if (_oDictionary == null)
        _oDictionary = DictionaryServer.Program.Start(DictionaryPort);
    }

    public static void StopDictionary()
    {
      _oDictionary.Stop();
      _oDictionary = null;
    }

    public static CWrapperData OpenDataFile()
    {
      CWrapperData oData = new CWrapperData();
      oData.DbDatasourceType = "ACCESS";
      oData.DbServerName = Folder;
      oData.DbDatabaseName = CStatic.DbName;
      Assert.Equal("True", oData.DbOpen(""));
      return oData;
    }

    // Both tables empty, as the build ships them.
    public static void FreshDataFile()
    {
      CWrapperData oData = OpenDataFile();
      Assert.Equal("True", oData.DbSet("Action", "DELETE FROM Register"));
      Assert.Equal("True", oData.DbSet("Action", "DELETE FROM Settings"));
      oData.DbClose();
    }

    // Runs the start as a user does, under faketime when a time is given; returns its exit code.
    public static int RunStart(string fakeTime, string words, out string output)
    {
      ProcessStartInfo info = new ProcessStartInfo(fakeTime == null ? "mono" : "faketime",
        (fakeTime == null ? "" : "-f " + fakeTime + " mono ") + Path.Combine(Folder, "myDictionaryGenie.exe") + " " + words);
      info.UseShellExecute = false;
      info.RedirectStandardOutput = true;
      using (Process oStart = Process.Start(info))
      {
        output = oStart.StandardOutput.ReadToEnd();
        oStart.WaitForExit();
        return oStart.ExitCode;
      }
    }
  }
}
