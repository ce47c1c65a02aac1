/*
 * Runs the command-line tool: the licence record is checked, settings and speech are loaded, then
 * each argument is looked up through CDictionary, printed and spoken. Every step reports through a
 * string that is "True" on success and otherwise holds the message that Stop prints before exiting
 * with 1. A word that fails to look up or to speak is only reported, and the loop goes on to the
 * next word.
 */
using System;
using myDictionaryGenieWrapper;

namespace myDictionaryGenie
{
	/// <summary>
	/// The start: myDictionaryGenie.exe WORD [WORD...]. The trial and licence check comes first, then
	/// the settings and speech, then each word given is looked up, printed and spoken.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string strResult = "";

			CLicenseKey oLicenseKey = new CLicenseKey();
			if (oLicenseKey.DbConnectStatus != "True")
				return Stop(oLicenseKey.DbConnectStatus);

			// The first-use date is saved before the settings are read: on a fresh data file
			// GetData_Settings adds a settings row, and the licence check would then find rows
			// with no first-use date and report a violation.
			strResult = oLicenseKey.SaveData_FirstUseDate();
			if (strResult != "True")
				return Stop(strResult);

			strResult = oLicenseKey.GetTrialDaysRemaining();
			if (strResult != "True")
				return Stop(strResult);

			// When a licence key is stored, Registered decides and TrialDaysRemaining is not
			// recomputed, so it is read only on the unregistered path.
			if (!oLicenseKey.Registered)
			{
				Console.WriteLine("Trial days left: " + oLicenseKey.TrialDaysRemaining);
				if (oLicenseKey.TrialDaysRemaining <= 0)
					return Stop(oLicenseKey.RegistrationMsg != "" ? oLicenseKey.RegistrationMsg : "No trial day is left.");
			}
			else
				Console.WriteLine("Registered.");

			CSettings oSettings = new CSettings();
			if (oSettings.DbConnectStatus != "True")
				return Stop(oSettings.DbConnectStatus);

			strResult = oSettings.GetData_Settings();
			if (strResult != "True")
				return Stop(strResult);

			// SpeechObjectCreate sets the voice name to the first installed voice, so the saved
			// voice is applied after it.
			strResult = CGlobalSpeech.SpeechObjectCreate();
			if (strResult != "True")
				Console.WriteLine(strResult);
			// The voice saved in the settings is the one that speech uses.
			if (oSettings.SpeechVoice != "")
				CGlobalAppln.SettingsSpeechVoiceName = oSettings.SpeechVoice;

			foreach (string strWord in args)
			{
				CDictionary.WordLookup = strWord;
				strResult = CDictionary.GetWordDefinition();
				if (strResult != "True")
				{
					Console.WriteLine(strWord + ": " + (CDictionary.LastFetchError != "" ? CDictionary.LastFetchError : strResult));
					continue;
				}

				Console.WriteLine(strWord + " [" + CDictionary.PronouncedAs + "]");
				Console.Write(CDictionary.WordMeanings);
				Console.WriteLine("Synonyms: " + CDictionary.WordSynonyms);
				Console.WriteLine("Audio: " + CDictionary.AudioWavUrl);
				Console.WriteLine("Processing time: " + CDictionary.ProcessingTime);
				// With false the call waits until the meanings have been spoken, so the words are
				// read out one after another.
				strResult = CGlobalSpeech.SpeakText(false, CDictionary.WordMeanings);
				if (strResult != "True")
					Console.WriteLine(strResult);
			}

			CGlobalSpeech.SpeechObjectTerminate();
			oSettings.DbClose();
			oLicenseKey.DbClose();
			return 0;
		}

		private static int Stop(string pReason)
		{
			Console.WriteLine(pReason);
			return 1;
		}
	}
}
