/*
 * Checks CDictionary against a local dictionary service that TestHost starts and stops. A listed
 * word fills the static result fields, while a bad word or an unreachable service gives "False"
 * with its reason in LastFetchError. The fields are static, so each lookup replaces the last one's
 * results.
 */
using System;
using Xunit;

namespace myDictionaryGenie.Tests
{
  public class LookUpTests
  {
    [Fact]
    public void ListedWordsGiveTheirEntries()
    {
      TestHost.StartDictionary();
      // Cleared so the debug log check below sees only this lookup's entries.
      CGlobalAppln.ApplnDebugString = "";

      CDictionary.WordLookup = "hello";
      Assert.Equal("True", CDictionary.GetWordDefinition());
      Assert.Equal("1. used as a greeting or to begin a telephone conversation" + Environment.NewLine
        + "2. the call \"hello\"" + Environment.NewLine + "3. an expression of surprise" + Environment.NewLine, CDictionary.WordMeanings);
      Assert.Equal("huh-loh", CDictionary.PronouncedAs);
      // Every synonym, the last included, is followed by ", ".
      Assert.Equal("greeting, hi, howdy, welcome, ", CDictionary.WordSynonyms);
      Assert.Equal("http://dictionary.reference.com/audio/hello.mp3", CDictionary.AudioWavUrl);
      Assert.EndsWith("mSecs)", CDictionary.ProcessingTime);
      Assert.Contains("CDictionary\tGetWordDefinition\tData: Synonyms\tInfo\tSynonym: howdy", CGlobalAppln.ApplnDebugString);

      CDictionary.WordLookup = "river";
      Assert.Equal("True", CDictionary.GetWordDefinition());
      Assert.StartsWith("1. a natural stream of water", CDictionary.WordMeanings);
      Assert.Contains("2. a similar stream of something other than water", CDictionary.WordMeanings);
      Assert.Equal("riv-er", CDictionary.PronouncedAs);
      Assert.Equal("stream, creek, brook, ", CDictionary.WordSynonyms);
      Assert.Equal("http://dictionary.reference.com/audio/river.mp3", CDictionary.AudioWavUrl);
    }

    [Fact]
    public void BadWordsAndAnUnreachableSiteAreReported()
    {
      TestHost.StartDictionary();
      Assert.Equal("False", LookUp("zzzz"));
      Assert.Equal("Invalid word or Internet connection not available", CDictionary.LastFetchError);
      // A failed lookup leaves the meanings empty rather than keeping those of an earlier word.
      Assert.Equal("", CDictionary.WordMeanings);
      // Empty words and words with a space are rejected before any request is made.
      Assert.Equal("False", LookUp(""));
      Assert.Equal("Word is empty", CDictionary.LastFetchError);
      Assert.Equal("False", LookUp("two words"));
      Assert.Equal("Invalid Word (contains space)", CDictionary.LastFetchError);

      // With the service stopped the lookup times out; LastFetchStatus still reads "Done", so only
      // LastFetchError tells the failure apart. The finally block restarts the service for the
      // other tests.
      TestHost.StopDictionary();
      try
      {
        Assert.Equal("False", LookUp("hello"));
        Assert.Equal("Time out error or Internet connection not available", CDictionary.LastFetchError);
        Assert.Equal("Done", CDictionary.LastFetchStatus);
      }
      finally
      {
        TestHost.StartDictionary();
      }
    }

    private static string LookUp(string word)
    {
      CDictionary.WordLookup = word;
      return CDictionary.GetWordDefinition();
    }
  }
}
