// Stand-in for System.Speech, which Mono does not have: just the members AuthorMgr calls. Speak hands
// the SSML on to espeak-ng (Debian) and writes the wave in the asked format with ffmpeg;
// GetInstalledVoices lists espeak-ng's language voices, each with its own gender and, where
// espeak-ng has variants of the other gender, once more with that gender.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Speech.AudioFormat;
using TalviTec.MediaDEPO.Author.DafConvert;

namespace System.Speech.AudioFormat
{
    public enum AudioBitsPerSample
    {
        Eight = 8,
        Sixteen = 16,
    }

    public enum AudioChannel
    {
        Mono = 1,
        Stereo = 2,
    }

    public class SpeechAudioFormatInfo
    {
        public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
        {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = (int)bitsPerSample;
            ChannelCount = (int)channel;
        }

        public int SamplesPerSecond { get; private set; }
        public int BitsPerSample { get; private set; }
        public int ChannelCount { get; private set; }
    }
}

namespace System.Speech.Synthesis
{
    public enum VoiceGender
    {
        NotSet,
        Male,
        Female,
        Neutral,
    }

    public class VoiceInfo
    {
        internal VoiceInfo(CultureInfo culture, VoiceGender gender)
        {
            Culture = culture;
            Gender = gender;
        }

        public CultureInfo Culture { get; private set; }
        public VoiceGender Gender { get; private set; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo voiceInfo)
        {
            VoiceInfo = voiceInfo;
        }

        public VoiceInfo VoiceInfo { get; private set; }
    }

    /// <summary>
    /// A prompt as SSML body markup.
    /// </summary>
    public class PromptBuilder
    {
        private readonly StringBuilder _markup = new StringBuilder();

        public void AppendText(string text)
        {
            _markup.Append(System.Security.SecurityElement.Escape(text));
        }

        public void AppendBreak(TimeSpan duration)
        {
            _markup.AppendFormat(CultureInfo.InvariantCulture, "<break time=\"{0}ms\"/>", (long)duration.TotalMilliseconds);
        }

        public void AppendSsmlMarkup(string ssmlMarkup)
        {
            _markup.Append(ssmlMarkup);
        }

        public void AppendPromptBuilder(PromptBuilder promptBuilder)
        {
            _markup.Append(promptBuilder._markup);
        }

        internal string ToSsml()
        {
            return "<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"en-US\">" + _markup + "</speak>";
        }
    }

    public class SpeechSynthesizer : IDisposable
    {
        private string _outputPath;
        private SpeechAudioFormatInfo _format;

        public void SetOutputToWaveFile(string path, SpeechAudioFormatInfo formatInfo)
        {
            _outputPath = path;
            _format = formatInfo;
        }

        public void SetOutputToNull()
        {
            _outputPath = null;
        }

        /// <summary>
        /// Speaks the prompt into the wave file set by SetOutputToWaveFile.
        /// </summary>
        public void Speak(PromptBuilder promptBuilder)
        {
            // With no wave file set, this returns without speaking; System.Speech speaks to the
            // default audio device unless SetOutputToNull was called.
            if (_outputPath == null)
            {
                return;
            }
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string ssml = Path.Combine(folder, "prompt.ssml");
                string wave = Path.Combine(folder, "speech.wav");
                File.WriteAllText(ssml, promptBuilder.ToSsml(), new UTF8Encoding(false));
                ExternalTool.Run("espeak-ng", "-m -f " + ExternalTool.Quote(ssml) + " -w " + ExternalTool.Quote(wave));
                ExternalTool.Run("ffmpeg", string.Format(CultureInfo.InvariantCulture, "-v error -y -i {0} -ar {1} -ac {2} -c:a pcm_{3}{4} {5}",
                    ExternalTool.Quote(wave), _format.SamplesPerSecond, _format.ChannelCount,
                    _format.BitsPerSample == 8 ? "u" : "s", _format.BitsPerSample == 8 ? "8" : "16le", ExternalTool.Quote(_outputPath)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            string variants = ExternalTool.Run("espeak-ng", "--voices=variant");
            bool hasFemaleVariant = variants.Contains("/F ");
            bool hasMaleVariant = variants.Contains("/M ");
            List<InstalledVoice> voices = new List<InstalledVoice>();
            string[] lines = ExternalTool.Run("espeak-ng", "--voices").Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] columns = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length < 4)
                {
                    continue;
                }
                CultureInfo culture;
                try
                {
                    culture = CultureInfo.GetCultureInfo(columns[1]);
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }
                VoiceGender gender = columns[2].EndsWith("F") ? VoiceGender.Female : VoiceGender.Male;
                voices.Add(new InstalledVoice(new VoiceInfo(culture, gender)));
                if (gender == VoiceGender.Male && hasFemaleVariant)
                {
                    voices.Add(new InstalledVoice(new VoiceInfo(culture, VoiceGender.Female)));
                }
                else if (gender == VoiceGender.Female && hasMaleVariant)
                {
                    voices.Add(new InstalledVoice(new VoiceInfo(culture, VoiceGender.Male)));
                }
            }
            return voices.AsReadOnly();
        }

        public void Dispose()
        {
        }
    }
}
