/*
 * Wraps one shared speech synthesizer behind static methods that report success as the string
 * "True" and failure as an exception message instead of throwing. SpeechObjectCreate builds the
 * synthesizer and stores the first installed voice's name in the application settings. SpeakText
 * and SpeakTextCancellAll then use that object, and SpeechObjectTerminate drops it, so Create must
 * run first or those calls return exception text.
 */
using System;
using System.Windows.Forms;
using System.Management;
using System.Speech;
using System.Speech.Synthesis;
using System.Speech.AudioFormat;

namespace myDictionaryGenie
{
  public static class CGlobalSpeech
  {
    /// <summary>
    /// Null until SpeechObjectCreate runs, and null again after SpeechObjectTerminate.
    /// </summary>
    public static System.Speech.Synthesis.SpeechSynthesizer SpeechObj;
    public static string SpeechObjectCreate()
    {
      string Location = "";
      try
      {
        Location = "Get Installed Voices";
        CGlobalAppln.LogMessage("CGlobalSpeech", "SpeechObjectCreate", Location, "Begin", "Loading speech voices.");
        SpeechObj = new System.Speech.Synthesis.SpeechSynthesizer();
        // Only the first installed voice is taken; with no voices the loop body never runs and the
        // setting keeps its earlier value.
        foreach (System.Speech.Synthesis.InstalledVoice voice in SpeechObj.GetInstalledVoices())
        {
          CGlobalAppln.SettingsSpeechVoiceName = voice.VoiceInfo.Name;

          CGlobalAppln.LogMessage("CGlobalSpeech", "SpeechObjectCreate", Location, "Info", "Voice Name: " + CGlobalAppln.SettingsSpeechVoiceName);
          break;
        }

        CGlobalAppln.LogMessage("CGlobalSpeech", "SpeechObjectCreate", Location, "End", "Done.");
        return "True";
      }
      catch (System.Exception exc)
      {
        CGlobalAppln.LogMessage("CGlobalSpeech", "SpeechObjectCreate", Location, "Exception", exc.Message);
        return "Exception: [SpeechObjectCreate] => " + exc.Message;
      }
    }//SpeechObjectCreate


    public static string SpeakText(bool pAsync, string pData)
    {
      string Location = "SpeakText";
      string lcText = "Speech State";
      try
      {
        // An empty voice name skips speaking entirely yet still returns "True".
        if (CGlobalAppln.SettingsSpeechVoiceName != "")
        {
          SpeechObj.SelectVoice(CGlobalAppln.SettingsSpeechVoiceName);
          CGlobalAppln.LogMessage("CGlobalSpeech", Location, lcText, "Info", "Speech State: " + SpeechObj.State.ToString());
          // SpeakAsync queues the text and returns at once, while Speak blocks until the text has
          // been spoken.
          if (pAsync)
          {
            SpeechObj.SpeakAsync(pData);
          }
          else
          {
            SpeechObj.Speak(pData);
          }
        }
        return "True";
      }
      catch (Exception excLocal)
      {
        return "Exception: [SpeakText] => " + excLocal.Message;
      }
    }//SpeakText
    
    
    public static string SpeakTextCancellAll()
    {
      try
      {
        // Cancels only when the synthesizer is speaking or paused rather than Ready.
        if (SpeechObj.State != System.Speech.Synthesis.SynthesizerState.Ready)
        {
          SpeechObj.SpeakAsyncCancelAll();
        }
        return "True";
      }
      catch (Exception excLocal)
      {
        return "Exception: [SpeakText] => " + excLocal.Message;
      }
    }//SpeakTextCancellAll

    public static string SpeechObjectTerminate()
    {
      try
      {
        SpeechObj = null;
        return "True";
      }
      catch (System.Exception exc)
      {
        return "Exception: [SpeechObjectTerminate] => " + exc.Message;
      }
    }//SpeechObjectTerminate
  }//CGlobalSpeech
}//myDictionaryGenie
