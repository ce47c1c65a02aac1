/*
 * Runs the start command on a fresh data file and checks the trial count and each entry, including
 * that an unknown word prints a message and the next word is still looked up.
 */
using Xunit;

namespace myDictionaryGenie.Tests
{
  public class StartTests
  {
    [Fact]
    public void StartLooksUpEachWordUntilTheTrialEnds()
    {
      TestHost.StartDictionary();
      TestHost.FreshDataFile();
      string output;
      Assert.Equal(0, TestHost.RunStart(null, "hello zzzz river", out output));
      Assert.StartsWith("Trial days left: 7\n", output);
      Assert.Contains("hello [huh-loh]\n1. used as a greeting", output);
      Assert.Contains("zzzz: Invalid word or Internet connection not available\nriver [riv-er]\n1. a natural stream", output);
      Assert.Contains("Synonyms: stream, creek, brook, \n", output);

      // The first use recorded seven days ago: no trial day is left today.
      TestHost.FreshDataFile();
      Assert.Equal(0, TestHost.RunStart("-7d", "", out output));
      // Seven days since first use leave 7 - 7 = 0, so exit code 1 is returned and no word is
      // looked up.
      Assert.Equal(1, TestHost.RunStart(null, "hello", out output));
      Assert.Equal("Trial days left: 0\nNo trial day is left.\n", output);
    }
  }
}
