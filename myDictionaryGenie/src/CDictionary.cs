/*
 * Looks up one word on a web dictionary page and copies its audio link, pronunciation, synonyms
 * and numbered meanings into public static string fields. A caller sets WordLookup and calls
 * GetWordDefinition, which checks the word, fetches the page through CGlobalWeb, narrows it to a
 * substring and then cuts each field out between start and end markers. All state is static and
 * shared. CGlobalWeb.webPageOutput and DataRowsArray are read right after each CGlobalWeb call, so
 * each parse step depends on the call just before it. Failures are reported through LastFetchError
 * rather than thrown, and timing is kept in oStartTime and ProcessingTime.
 */
using System;
using System.Windows.Forms;
using System.Speech;
using System.Speech.Synthesis;

namespace myDictionaryGenie
{
	public static class CDictionary
	{		
		/// <summary>
		/// HtmlString holds the whole fetched page, and HtmlSubstring holds the part between the
		/// two substring markers below.
		/// </summary>
		public static string HtmlString = "";  
		public static string HtmlSubstring = "";
		public static string LastFetchDatetime = "";
		/// <summary>
		/// Becomes "Begin" when a lookup starts and "Done" when it finishes or fails.
		/// </summary>
		public static string LastFetchStatus = "";
		public static string LastFetchError = "";
		public static string ProcessingTime = "";

		private static string WebAddress = "http://dictionary.reference.com/browse/";
		/// <summary>
		/// These two markers bound HtmlSubstring, the region where the audio, pronunciation and
		/// meaning markers are searched.
		/// </summary>
		private static string HtmlSubstringParseStringStart = "<h2 class=";
		private static string HtmlSubstringParseStringEnd = "Dictionary.com Unabridged";

		/// <summary>
		/// Each start marker, including any '|', is handed to CGlobalWeb.GetSubstring_FromStartEnd
		/// as one string together with its matching end marker.
		/// </summary>
		private static string AudioParseStringStart = @"<a href=|""";
		private static string AudioParseStringEnd = "\\";
		private static string PronouncedAsParseStringStart = "Show Spelled|[";
		private static string PronouncedAsParseStringEnd = "]";
		private static string SynonymsParseStringStart = ">Synonyms</div>|<span>";
		private static string SynonymsParseStringEnd = "</span>";
		private static string WordMeaningParseStringStart = ">Show IPA<|body";
		private static string WordMeaningParseStringEnd = "Lsentnce";
		
		/// <summary>
		/// Set by ComputeProcessingTime("Start") and read by every later "End" call.
		/// </summary>
		private static DateTime oStartTime;

		/// <summary>
		/// The input word, which must be set before GetWordDefinition runs.
		/// </summary>
		public static string WordLookup = "";
		public static string AudioWavUrl = "";
		public static string PronouncedAs = "";

		public static string WordMeanings = "";
		public static string WordSynonyms = "";
		
//-------------------------------------------------
		public static string GetWordDefinition()
		{
			string strResult = "";
			string strData;
			string strData1;
			string strModule = "";
			int i=0;
			int k=0;
			int q = 0;
							
			try 
			{
				LastFetchStatus = "Begin";				
				LastFetchError = "";
				strModule = "Get Word Definition; Begin";
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Begin", "------------ Get Word Definition ---------------");

				// Must run before the helpers, because they call ComputeProcessingTime("End")
				// against oStartTime.
				ComputeProcessingTime("Start");
			
				// The later steps append with +=, so without this reset a second lookup would
				// include the previous word's text.
				AudioWavUrl = ""; 
				PronouncedAs = "";
				WordMeanings = "";
				WordSynonyms = "";
				
				// The order matters: GetData_Html needs a valid WordLookup, and GetData_SubHtml
				// needs the HtmlString that GetData_Html sets.
				GetData_CheckData();
				if(LastFetchError != "")
					return "False";

				GetData_Html();
				if(LastFetchError != "")
					return "False";
				
				GetData_SubHtml();
				if(LastFetchError != "")
					return "False";

				strModule = "Data: Audio WAV Url"; 
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Begin", "Parsing " + strModule + ".....");
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String Start: " + AudioParseStringStart);
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String End: " + AudioParseStringEnd);

				strData1 = HtmlSubstring;

				// AudioWavUrl is taken from the shared CGlobalWeb.webPageOutput that this call
				// just set, not from strResult.
				strResult = CGlobalWeb.GetSubstring_FromStartEnd(AudioParseStringStart, strData1, AudioParseStringEnd);	
				AudioWavUrl = CGlobalWeb.webPageOutput;
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", strModule + ": " + AudioWavUrl);
				LogMessage("CDictionary", "GetWordDefinition", strModule, "End", "Done.");

				strModule = "Data: Synonyms";	
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Begin", "Parsing " + strModule + ".....");
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String Start: " + SynonymsParseStringStart);
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String End: " + SynonymsParseStringEnd);
				
				// Synonyms are searched in the full page, HtmlString, unlike the other fields,
				// which use HtmlSubstring.
				strData = HtmlString;
				strResult = CGlobalWeb.GetSubstring_FromStartEnd(SynonymsParseStringStart, strData, SynonymsParseStringEnd);
				strData1 = CGlobalWeb.webPageOutput;
				
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "HTML Substring = " +strData1);

				// Splits the synonym block into rows at "</div>". DataRowsArray is read only when
				// the split returns "True".
				strResult = CGlobalWeb.ParseHtml_MultipleRowsGet("</div>", strData1);
				if(strResult == "True")
				{
					string[] row = CGlobalWeb.DataRowsArray;

					foreach(var data in row)
					{
						if (data.Trim()=="")
							continue;

						strData1 = data.Trim();

						LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Processing Row \n" + strData1);
					
							strResult = CGlobalWeb.GetSubstring_FromStartEnd("<a class|>", strData1, "</a>");
							
							// Each synonym is followed by ", ", so the finished list ends with
							// that separator.
							WordSynonyms += CGlobalWeb.webPageOutput + ", ";
							LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Synonym: " + CGlobalWeb.webPageOutput);
					}
				}
				
				LogMessage("CDictionary", "GetWordDefinition", strModule, "End", "Done.");				
				
				strModule = "Data: Pronounced As";
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Begin", "Parsing " + strModule + ".....");
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String Start: " + PronouncedAsParseStringStart);
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String End: " + PronouncedAsParseStringEnd);
				
				strData = HtmlSubstring;
				strResult = CGlobalWeb.GetSubstring_FromStartEnd(PronouncedAsParseStringStart, strData, PronouncedAsParseStringEnd);
				strData1 = CGlobalWeb.webPageOutput;

				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "HTML Substring = " + strData1);

				// Splits the pronunciation block at "<span", so each row holds one span's
				// attributes and text.
				strResult = CGlobalWeb.ParseHtml_MultipleRowsGet("<span", strData1);
				if(strResult == "True")
				{
					string[] row = CGlobalWeb.DataRowsArray;

					i=0;
					foreach(var data in row)
					{
						if (data.Trim()=="")
							continue;
						i++;
						strData1 = data.Replace("</span>", "");
						if (strData1.Trim()!="")
						{
							// Drops a leading attribute part. For example, ' class="x">abc'
							// becomes 'abc', the text after its first '>'.
							k = strData1.IndexOf("class=");
							if (k>=0)
							{
								k = strData1.IndexOf(">");
								if (k>=0)
									strData1 = strData1.Substring(k + 1);
							}

							// Replaces an image tag with a space. For example, 'ab<img
							// src="s.png">cd' becomes 'ab cd'.
							k = strData1.IndexOf("<img");
							if (k>=0)
							{
								strData = strData1.Substring(0, k);

								k = strData1.IndexOf(">");
								if (k>=0)
									strData1 = strData + " " + strData1.Substring(k + 1);
							}	

							// The pieces are joined with no separator.
							if (strData1!="")
									PronouncedAs += strData1;	
						}
					}
				}				
			
				LogMessage("CDictionary", "GetWordDefinition", strModule, "End", "Done.");

				strModule = "Data: Word Definition";	
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Begin", "Parsing " + strModule + ".....");
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String Start: " + WordMeaningParseStringStart);
		  		LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String End: " + WordMeaningParseStringEnd);
				
				strData = HtmlSubstring;
				strResult = CGlobalWeb.GetSubstring_FromStartEnd(WordMeaningParseStringStart, strData, WordMeaningParseStringEnd);
				strData1 = CGlobalWeb.webPageOutput;

				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "HTML Substring = " + strData1);
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Splitting in Multiple Rows Using String: 'dnindex'");
				
				// Each definition starts at a "dnindex" marker, so every row is a candidate
				// meaning.
				strResult = CGlobalWeb.ParseHtml_MultipleRowsGet("dnindex", strData1);
				if(strResult == "True")
				{
					i=0;
					string[] row = CGlobalWeb.DataRowsArray;
					LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Total Rows: " + row.Length.ToString());
					foreach(var data in row)
					{
						// i counts only meanings that were actually appended, so once nine are
						// listed (i is 9), the loop stops.
						if (i>8)
							break;

						if (data.Trim()=="")
							continue;

						strData1 = data;
						LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Processing Row \n" + strData1);
						LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String Start: dndata");
						LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String End: </div>");
						
						strResult = CGlobalWeb.GetSubstring_FromStartEnd("dndata|>", strData1, "</div>");
						strData = CGlobalWeb.webPageOutput;
						
						LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "strData: " + strData);
						
						// The "luna-Ent" marker is tried only when the split produced a single row
						// and "dndata" found nothing.
						if (strData=="" && row.Length==1)
						{							
							strData1 = data;
							LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Re-processing Row \n" + strData1);
							LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String Start: luna-Ent");
							LogMessage("CDictionary", "GetWordDefinition", strModule, "Info", "Parsing String End: </div>");
							strResult = CGlobalWeb.GetSubstring_FromStartEnd("luna-Ent|>", strData1, "</div>");
							strData = CGlobalWeb.webPageOutput;
						}

						// Removes at most eight tags per row, keeping the text around each one.
						// For example, 'a<b>c<i>d' goes to 'ac<i>d' and then to 'acd'.
						q=0;
						k = strData.IndexOf("<");						
						while (k>=0 && q<8)
						{
							q++;
							strData1 = "";
							if (k>0)
								strData1 = strData.Substring(0, k);

							// This searches for '>' from the start of the string. If none is found
							// past index 0, the text after the first '=' is kept instead.
							k = strData.IndexOf(">");
							
							if (k>0)
							{
								strData = strData1 + strData.Substring(k + 1);
							}	
							else
							{
								k = strData.IndexOf("=");
								if (k>0)
									strData = strData1 + strData.Substring(k + 1);
							}
							
							strData = strData.Replace("</span>", "").Replace("</a>", "");
							
							k = strData.IndexOf("<");
						}	

						// A row left with one character or none is skipped and does not use up a
						// number.
						if (strData.Length>1)
						{
							i++;
							WordMeanings += i + ". " + strData + System.Environment.NewLine;
						}
					}
				}	
			
				LogMessage("CDictionary", "GetWordDefinition", strModule, "End", "Done.");				
				
				LastFetchStatus = "Done";
				ComputeProcessingTime("End");
				
				strModule = "Get Word Definition: End";
				LogMessage("CDictionary", "GetWordDefinition", strModule, "End", "-------------- Done. Processing Time: " + ProcessingTime + " ---------------");
				return "True";
			}
			catch (Exception ex)
			{
				// Here the error goes only into the returned string and the log; LastFetchError is
				// not set.
				LastFetchStatus = "Done";
				LogMessage("CDictionary", "GetWordDefinition", strModule, "Exception", "-------------- " + ex.Message + " ---------------");
				return "Exception: [GetWordDefinition]" + ex.Message;						
			}
		}

		/// <summary>
		/// Rejects an empty word or one containing a space. For example, "ice cream" gets "Invalid
		/// Word (contains space)". The error goes into LastFetchError, which GetWordDefinition
		/// checks right after this call.
		/// </summary>
		private static void GetData_CheckData()
		{
			string strModule = "";
			string strTask = "";
			int k=0;
							
			try 
			{
				strModule = "GetData_CheckData";
				strTask = "Checking Word";
				LogMessage("CDictionary", strModule, strTask, "Begin", "Checking Word: '" + WordLookup + "'");
				
				k = WordLookup.IndexOf(" ");
				if (WordLookup=="" || k>=0)
				{
					LastFetchStatus = "Done";
					if (WordLookup=="")
						LastFetchError = "Word is empty";
					else
						LastFetchError = "Invalid Word (contains space)";

					ComputeProcessingTime("End");
					LogMessage("CDictionary", strModule, strTask, "Error", "Error: " + LastFetchError);
					LogMessage("CDictionary", strModule, strTask, "End", "Done. Processing Time: " + ProcessingTime);				
				}
			}
			catch (Exception ex)
			{
				ComputeProcessingTime("End");	
				LogMessage("CDictionary", strModule, strTask, "Exception", "Exception: " + ex.Message);
				LogMessage("CDictionary", strModule, strTask, "End", "Done. Processing Time: " + ProcessingTime);				
			} 
		}

		/// <summary>
		/// Builds the URL by appending WordLookup to WebAddress and fetches it. After one failure
		/// it retries once, and only a second failure sets LastFetchError.
		/// </summary>
		private static void GetData_Html()
		{
			string strResult = "";
			string strTask = "";
			string strModule ="";
							
			try 
			{
				strModule = "GetData_Html";
				strTask = "Website Html";
				CGlobalWeb.webPageUrl = WebAddress + WordLookup;		

				LogMessage("CDictionary", strModule, strTask, "Begin", "Fetching Website Html.....Word: " + WordLookup);
				LogMessage("CDictionary", strModule, "URL", "Info", "URL: " + CGlobalWeb.webPageUrl);
				
				strResult = CGlobalWeb.GetWebPageOutput();
				if(strResult != "True")
				{
					ComputeProcessingTime("End");				
					LogMessage("CDictionary", strModule, strTask, "Error", "Error: " + strResult);
					LogMessage("CDictionary", strModule, strTask, "End", "Done. Processing Time: " + ProcessingTime);				
					
					LogMessage("CDictionary", strModule, strTask, "Begin", "Re-fetching Website Html.....Word: " + WordLookup);
					LogMessage("CDictionary", strModule, "URL", "Info", "URL: " + CGlobalWeb.webPageUrl);
				
					strResult = CGlobalWeb.GetWebPageOutput();
					if(strResult != "True")
					{
						LastFetchStatus = "Done";
						LastFetchError = "Time out error or Internet connection not available";
				 	}
				}
							
				LogMessage("CDictionary", strModule, strTask, "End", "Done.");
				// HtmlString is copied from CGlobalWeb.webPageOutput even after a failed retry.
				HtmlString = CGlobalWeb.webPageOutput;
			}
			catch (Exception ex)
			{
				LastFetchStatus = "Done";
				LastFetchError = "Exception: [GetData_Html] " + ex.Message;
				ComputeProcessingTime("End");
				LogMessage("CDictionary", strModule, strTask, "Exception", "Exception: " + ex.Message);
				LogMessage("CDictionary", strModule, strTask, "End", "Done. Processing Time: " + ProcessingTime);				
			} 
		}

		/// <summary>
		/// Narrows HtmlString to the text between the two substring markers. If the extraction
		/// returns anything but "True", LastFetchError is set and GetWordDefinition stops.
		/// </summary>
		private static void GetData_SubHtml()
		{
			string strResult = "";
			string strTask = "";
			string strModule ="";
							
			try 
			{
				strModule = "GetData_SubHtml";
				strTask = "Website Sub Html";
				
				LogMessage("CDictionary", strModule, strTask, "Begin", "Parsing Sub Html substring.....");
				LogMessage("CDictionary", strModule, strTask, "Info", "Parsing String Start: " + HtmlSubstringParseStringStart);
				LogMessage("CDictionary", strModule, strTask, "Info", "Parsing String End: " + HtmlSubstringParseStringEnd);
				
				strResult = CGlobalWeb.GetSubstring_FromStartEnd(HtmlSubstringParseStringStart, HtmlString, HtmlSubstringParseStringEnd);
				if(strResult != "True")
				{
					LastFetchStatus = "Done";
					LastFetchError = "Invalid word or Internet connection not available";
				 
					ComputeProcessingTime("End");				
					LogMessage("CDictionary", strModule, strTask, "Error", "Error: " + strResult);
			
					strTask = "Get Word Definition: End";
					LogMessage("CDictionary", strModule, strTask, "End", "Done. Processing Time: " + ProcessingTime);				
				}
									
				LogMessage("CDictionary", strModule, strTask, "End", "Done.");
				// HtmlSubstring is assigned from the shared output on both the success and the
				// error path.
				HtmlSubstring = CGlobalWeb.webPageOutput;
			}
			catch (Exception ex)
			{
				LastFetchStatus = "Done";
				LastFetchError = "Exception: [GetData_SubHtml] " + ex.Message;
				ComputeProcessingTime("End");
				LogMessage("CDictionary", strModule, strTask, "Exception", "Exception: " + ex.Message);
				LogMessage("CDictionary", strModule, strTask, "End", "Done. Processing Time: " + ProcessingTime);				
			} 
		}
		
		/// <summary>
		/// "Start" resets the timer. Any other value formats the time elapsed since then using the
		/// seconds and milliseconds components of the span. For example, 1.25 s gives "1 seconds.
		/// (250 mSecs)".
		/// </summary>
		private static void ComputeProcessingTime(string pType)
		{
			if(pType=="Start")
			{
				ProcessingTime = "";			
				oStartTime = DateTime.Now;
			}
			else
			{
				DateTime oEndTime = DateTime.Now;
				TimeSpan ts = oEndTime - oStartTime;
				int t = ts.Seconds;
				
				ProcessingTime = t.ToString() + " seconds. (" + ts.Milliseconds.ToString() + " mSecs)";
		 	}
		}
		
		/// <summary>
		/// Forwards to CGlobalAppln.LogMessage, and every call in this class passes "CDictionary"
		/// as the module.
		/// </summary>
		private static void LogMessage(string pModule, string pMethod, string pTask, string pStatus, string pMsg)
		{
			CGlobalAppln.LogMessage(pModule, pMethod, pTask, pStatus, pMsg);
		}

	}
}
