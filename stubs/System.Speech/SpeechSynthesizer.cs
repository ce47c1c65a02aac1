// Stand-in for the Windows speech engine (System.Speech), with only what CGlobalSpeech uses. It hands
// the speaking on to espeak-ng from Debian's packages: the installed voices are espeak-ng's English
// ones, under the names that `espeak-ng --voices=en` gives them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace System.Speech.AudioFormat
{
  // CGlobalSpeech names this namespace and uses none of it.
  public enum AudioChannel { Mono = 1, Stereo = 2 }
}

namespace System.Speech.Synthesis
{
  public enum SynthesizerState { Ready, Speaking }

  public class VoiceInfo
  {
    public string Name { get; internal set; }
  }

  public class InstalledVoice
  {
    public VoiceInfo VoiceInfo { get; internal set; }
  }

  public class SpeechSynthesizer
  {
    private string _VoiceName = "";
    private Process _oEspeak;

    public SynthesizerState State
    {
      get { return _oEspeak != null && !_oEspeak.HasExited ? SynthesizerState.Speaking : SynthesizerState.Ready; }
    }

    public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
    {
      // Each line after the heading reads: Pty Language Age/Gender VoiceName File Other-languages
      List<InstalledVoice> voices = new List<InstalledVoice>();
      Process oList = Espeak("--voices=en");
      oList.StandardOutput.ReadLine();
      for (string line = oList.StandardOutput.ReadLine(); line != null; line = oList.StandardOutput.ReadLine())
      {
        string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        voices.Add(new InstalledVoice { VoiceInfo = new VoiceInfo { Name = fields[3] } });
      }
      oList.WaitForExit();
      return voices.AsReadOnly();
    }

    public void SelectVoice(string name)
    {
      foreach (InstalledVoice voice in GetInstalledVoices())
      {
        if (voice.VoiceInfo.Name == name)
        {
          _VoiceName = name;
          return;
        }
      }
      throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.");
    }

    public void Speak(string textToSpeak)
    {
      SpeakAsync(textToSpeak);
      _oEspeak.WaitForExit();
    }

    public void SpeakAsync(string textToSpeak)
    {
      // espeak-ng writes the underscores of its voice names as spaces when it reads them back.
      _oEspeak = Espeak("-v " + Quoted(_VoiceName.Replace('_', ' ')) + " " + Quoted(textToSpeak));
    }

    public void SpeakAsyncCancelAll()
    {
      if (State == SynthesizerState.Speaking)
      {
        _oEspeak.Kill();
        _oEspeak.WaitForExit();
      }
    }

    private static Process Espeak(string arguments)
    {
      ProcessStartInfo info = new ProcessStartInfo("espeak-ng", arguments);
      info.UseShellExecute = false;
      info.RedirectStandardOutput = true;
      return Process.Start(info);
    }

    // Mono splits the arguments as a POSIX shell does.
    private static string Quoted(string text)
    {
      return "'" + text.Replace("'", "'\\''") + "'";
    }
  }
}
