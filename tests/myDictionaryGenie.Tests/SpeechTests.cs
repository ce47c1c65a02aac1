/*
 * Drives CGlobalSpeech from voice selection through blocking and non-blocking speech, cancellation
 * and shutdown, with espeak-ng doing the speaking.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading;
using Xunit;

namespace myDictionaryGenie.Tests
{
  public class SpeechTests
  {
    [Fact]
    public void FirstVoiceSpeaksTextAndStops()
    {
      // Counted first so the log check is relative to whatever earlier tests logged.
      int lines = CGlobalAppln.ApplnDebugString.Split('\n').Length;
      Assert.Equal("True", CGlobalSpeech.SpeechObjectCreate());
      // The first voice that `espeak-ng --voices=en` lists; one log line for each step.
      Assert.Equal("English_(Great_Britain)", CGlobalAppln.SettingsSpeechVoiceName);
      Assert.Equal(lines + 3, CGlobalAppln.ApplnDebugString.Split('\n').Length);

      Stopwatch watch = Stopwatch.StartNew();
      Assert.Equal("True", CGlobalSpeech.SpeakText(false, "some text"));
      // A blocking call that returns only after more than 500 ms shows that it waited for the
      // speech to finish.
      Assert.True(watch.ElapsedMilliseconds > 500, "espeak-ng took " + watch.ElapsedMilliseconds + " ms");
      Assert.Equal(SynthesizerState.Ready, CGlobalSpeech.SpeechObj.State);

      Assert.Equal("True", CGlobalSpeech.SpeakText(true, "a longer text that takes a few seconds to speak"));
      // With true the call returns at once while speech goes on.
      Assert.Equal(SynthesizerState.Speaking, CGlobalSpeech.SpeechObj.State);
      Thread.Sleep(300); // espeak-ng has started
      // The arguments in /proc cmdline are separated by NUL bytes, so the voice is passed as one
      // argument with spaces, not underscores.
      Assert.Contains("\0-v\0English (Great Britain)\0a longer text that takes a few seconds to speak\0", EspeakCommandLines());
      Assert.Equal("True", CGlobalSpeech.SpeakTextCancellAll());
      Assert.Equal(SynthesizerState.Ready, CGlobalSpeech.SpeechObj.State);

      Assert.Equal("True", CGlobalSpeech.SpeechObjectTerminate());
      // After shutdown SpeakText returns an exception text instead of throwing.
      Assert.StartsWith("Exception: [SpeakText] => ", CGlobalSpeech.SpeakText(false, "some text"));
    }

    // The command lines of the running espeak-ng processes.
    private static string EspeakCommandLines()
    {
      // Reads /proc/<pid>/cmdline, so this works only on Linux; a process that exits during the
      // scan throws IOException and is counted as "".
      return string.Join("\n", Directory.GetDirectories("/proc").Where(d => File.Exists(d + "/cmdline"))
        .Select(d => { try { return File.ReadAllText(d + "/cmdline"); } catch (IOException) { return ""; } })
        .Where(c => c.Contains("espeak-ng")));
    }
  }
}
