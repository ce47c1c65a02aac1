/*
 * The helpers return "True" or a message and put extracted text in the shared static
 * webPageOutput, so each check of it must follow the call it reads.
 */
using Xunit;

namespace myDictionaryGenie.Tests
{
  // The helpers of CGlobalWeb, and the results that the word look-up does not reach.
  public class WebHelperTests
  {
    [Fact]
    public void MarkersGetDataProperCaseAndABadSplitPattern()
    {
      // Markers apply in turn: after "<b>" and then "<i>", the text up to "</i>" is "word".
      Assert.Equal("True", CGlobalWeb.GetSubstring_FromStartEnd("<b>|<i>", "a<b>x<i>word</i></b>", "</i>"));
      Assert.Equal("word", CGlobalWeb.webPageOutput);

      Assert.Equal("True", CGlobalWeb.GetData(";", "first;second"));
      Assert.Equal("first", CGlobalWeb.webPageOutput);
      Assert.Equal("Unable to get data.", CGlobalWeb.GetData("#", "first;second"));
      Assert.Equal("", CGlobalWeb.webPageOutput);
      Assert.StartsWith("Exception: [GetData] ", CGlobalWeb.GetData(";", null));

      Assert.Equal("Hello Big World", CGlobalWeb.FormatString_ProperCase("hello big world"));
      Assert.Null(CGlobalWeb.FormatString_ProperCase(null));

      // A lone "(" is not a valid pattern, and the exception comes back as text tagged with the
      // method name.
      Assert.StartsWith("Exception: [ParseHtml_MultipleRowsGet] ", CGlobalWeb.ParseHtml_MultipleRowsGet("(", "a(b"));
    }
  }
}
