using System;

namespace myDictionaryGenie
{
	/// <summary>
	/// Application-wide state: the debug log that every class writes to and the speech voice in use.
	/// </summary>
	public static class CGlobalAppln
	{
		public static string ApplnDebugString = "";
		public static string SettingsSpeechVoiceName = "";

		public static void LogMessage(string pModule, string pMethod, string pTask, string pStatus, string pMsg)
		{
			char chrTab = '\t';
			
			// Entries accumulate in a shared string with no limit; each one is terminated by a
			// newline.
			ApplnDebugString += DateTime.Now.ToString() + chrTab + 
			                    pModule + chrTab + 
			                    pMethod + chrTab + 
			                    pTask + chrTab +  
			                    pStatus + chrTab +
			                    pMsg + System.Environment.NewLine;
		}
	}
}
