// Stand-in for the SAPI voice (SpVoice, SpObjectToken, SpeechVoiceSpeakFlags), not SAPI itself:
// compiled into V_Sido_Lite beside SpeechLib.cs, it hands each Speak on to espeak-ng. Where the
// environment variable SPEECH_WAV names a file, the sound goes there and not to the audio device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace SpeechLib
{
    [Flags]
    public enum SpeechVoiceSpeakFlags
    {
        SVSFDefault = 0,
        SVSFlagsAsync = 1,
        SVSFIsXML = 8
    }

    public class SpObjectToken
    {
        internal string name;
        internal string language;

        public string GetAttribute(string attribute)
        {
            return attribute == "Language" ? language : null;
        }
    }

    class SpObjectTokens : List<SpObjectToken>, ISpeechObjectTokens
    {
        IEnumerator ISpeechObjectTokens.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SpVoice : ISpeechVoiceStatus
    {
        public SpObjectToken Voice;
        Process speaking;

        /// <summary>
        /// Lists espeak-ng's voices; a token's Language is its LCID in hex, as SAPI gives it.
        /// </summary>
        public ISpeechObjectTokens GetVoices(string RequiredAttributes, string OptionalAttributes)
        {
            SpObjectTokens tokens = new SpObjectTokens();
            Process list = espeak("--voices");
            list.StandardInput.Close();
            string line = list.StandardOutput.ReadLine();
            while ((line = list.StandardOutput.ReadLine()) != null)
            {
                SpObjectToken token = new SpObjectToken();
                token.name = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[1];
                try
                {
                    token.language = CultureInfo.CreateSpecificCulture(token.name).LCID.ToString("X");
                }
                catch (Exception)
                {
                    // Languages that the runtime has no culture for are left out.
                    continue;
                }
                tokens.Add(token);
            }
            list.WaitForExit();
            return tokens;
        }

        /// <summary>
        /// Markup is read under SVSFIsXML; under SVSFlagsAsync it returns at once, else when
        /// speaking ends.
        /// </summary>
        public void Speak(string Text, SpeechVoiceSpeakFlags Flags)
        {
            string args = Voice == null ? "" : "-v " + Voice.name;
            if ((Flags & SpeechVoiceSpeakFlags.SVSFIsXML) != 0)
            {
                args += " -m";
            }
            string wav = Environment.GetEnvironmentVariable("SPEECH_WAV");
            if (wav != null)
            {
                args += " -w \"" + wav + "\"";
            }
            speaking = espeak(args);
            byte[] text = Encoding.UTF8.GetBytes(Text);
            speaking.StandardInput.BaseStream.Write(text, 0, text.Length);
            speaking.StandardInput.Close();
            if ((Flags & SpeechVoiceSpeakFlags.SVSFlagsAsync) == 0)
            {
                speaking.WaitForExit();
            }
        }

        public ISpeechVoiceStatus Status
        {
            get { return this; }
        }

        /// <summary>
        /// Speaking from Speak until espeak-ng ends.
        /// </summary>
        public SpeechRunState RunningState
        {
            get { return speaking != null && !speaking.HasExited ? SpeechRunState.SRSEIsSpeaking : SpeechRunState.SRSEDone; }
        }

        static Process espeak(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("espeak-ng", args);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }
    }
}
