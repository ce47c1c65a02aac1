// CGlobalWeb ************************************************

using System;
using System.Management;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace myDictionaryGenie
{
  public static class CGlobalWeb
  {
    /// <summary>
    /// Address fetched by GetWebPageOutput; it is a plain static field, so it can be reassigned
    /// before the call.
    /// </summary>
    public static string webPageUrl = "http://moneycentral.msn.com/detail/stock_quote?Symbol=C";
    /// <summary>
    /// Shared result buffer written by GetWebPageOutput, GetSubstring_FromStartEnd and GetData;
    /// each clears it first, so read it right after a call returns "True".
    /// </summary>
    public static string webPageOutput = "";
    public static string DebugString = "";
    /// <summary>
    /// Filled by ParseHtml_MultipleRowsGet.
    /// </summary>
    public static string[] DataRowsArray;
    
    public static string GetWebPageOutput()
    {
      webPageOutput = "";
      try
      {
        //request 
        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(webPageUrl);

        // The timeout is in milliseconds; a slow server raises a WebException whose message is
        // returned without the "Exception:" prefix that the other methods use.
        request.Timeout = 5000;

        //response
        using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
        {
          //response
          using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
          {
            webPageOutput = sr.ReadToEnd();
            sr.Close();
            response.Close();
          }
        }

        return "True";
      }
      catch (System.Exception ex)
      {
        return ex.Message;
      }
    }//GetWebPageOutput

    public static string FormatString_ProperCase(string pData)
    {
      try
      {
        System.Globalization.CultureInfo currentCultureInfo;
        System.Threading.Thread currentThread = System.Threading.Thread.CurrentThread;
        currentCultureInfo = currentThread.CurrentCulture;
        System.Globalization.TextInfo textInfo = currentCultureInfo.TextInfo;
        // ToTitleCase follows the current thread's culture, so "hello world" becomes "Hello
        // World"; on any error the input is returned unchanged.
        return textInfo.ToTitleCase(pData);
      }
      catch (System.Exception)
      {
        return pData;
      }
    }//FormatString_ProperCase


    public static string GetSubstring_FromStartEnd(string pDataStart, string pSource, string pDataEnd)
    {
      //Get WebPage Data
      int idx = -1;
      int idx2 = -1;
      string strOutput = "";
      webPageOutput = "";
      try
      {
        DebugString = "";
        strOutput = pSource;
        // pDataStart holds '|'-separated markers searched one after another, each in the text left
        // after the previous one, with "&nbsp;" removed. For source "a<b>x<c>42</c>", markers
        // "<b>|<c>" and end "</c>", the rest after "<b>" is "x<c>42</c>", after "<c>" it is
        // "42</c>", and the end cut gives "42".
        foreach (string str in pDataStart.Split('|'))
        {
          idx = strOutput.IndexOf(str);
          DebugString = DebugString + str + "; " + idx + System.Environment.NewLine;
          if (idx > -1)
          {
            webPageOutput = strOutput.Substring(idx + str.Length).Replace("&nbsp;", "");
          }
          else
          {
            // A missing marker stops the search and returns a diagnostic, and webPageOutput then
            // holds the rest after the markers matched so far.
            return "Unable to get subset of webpage source. strData=" + str + "; " + "pSource=" + strOutput;
          }
          strOutput = webPageOutput;
        }

        // An end marker that is not found leaves the remainder whole.
        if (pDataEnd != "")
        {
          idx2 = webPageOutput.IndexOf(pDataEnd);
          if (idx2 > -1)
          {
            webPageOutput = webPageOutput.Substring(0, idx2);
          }
        }
        return "True";
      }
      catch (System.Exception exc)
      {
        return "Exception: [GetSubstring_FromStartEnd] " + exc.Message;
      }
    }//GetSubstring_FromStartEnd

    public static string ParseHtml_MultipleRowsGet(string pData, string pHtmlString)
    {
      try
      {
        // pData is a regular expression pattern, not literal text; n matches give n+1 rows, and an
        // invalid pattern returns the exception text and leaves DataRowsArray as it was.
        DataRowsArray = Regex.Split(pHtmlString, pData);
        return "True";
      }
      catch (System.Exception exc)
      {
        return "Exception: [ParseHtml_MultipleRowsGet] " + exc.Message;
      }
    }//ParseHtml_MultipleRowsGet

    public static string ParseHtml_MultipleRowsProcess(string[] pDataRows)
    {
      try
      {
        foreach (string DataRow in pDataRows)
        {
        }
        return "True";
      }
      catch (System.Exception exc)
      {
        return "Exception: [ParseHtml_MultipleRowsProcess] " + exc.Message;
      }
    }//ParseHtml_MultipleRowsProcess

    public static string GetData(string pDataEnd, string pSource)
    {
      //Get WebPage Data
      int idx = -1;
      webPageOutput = "";
      try
      {
        // An empty pDataEnd is found at index 0, so the result is an empty string together with
        // "True".
        idx = pSource.IndexOf(pDataEnd);
        if (idx > -1)
        {
          webPageOutput = pSource.Substring(0, idx);
        }
        else
        {
          return "Unable to get data.";
        }
        return "True";
      }
      catch (System.Exception exc)
      {
        return "Exception: [GetData] " + exc.Message;
      }
    }//GetData
  }//CGlobalWeb
}//myDictionaryGenie
