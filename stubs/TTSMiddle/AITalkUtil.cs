// Stand-in for the AITalk speech engine (TTSMiddle, a native Windows library that is not here): just
// the members AuthorMgr calls. Speech is handed on to espeak-ng (Debian) for real samples, resampled
// with ffmpeg to the talker's rate. The engine's licence check stays in force: this stand-in cannot
// honour an AITalk licence, so Init refuses it unless a test's own call sets LicenceAccepted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TalviTec.MediaDEPO.Author.DafConvert;

namespace TalviTec.MediaDEPO.Author.TTSMiddle
{
    public enum AITalkResultCode
    {
        SUCCESS = 0,
        ALREADY_INITIALIZED = 1,
        RECONNECT_SUCCEEDED = 2,
        INVALID_ARGUMENT = -3,
        NOT_INITIALIZED = -10,
        LICENCE_REFUSED = -100,
        FILE_NOT_FOUND = -1001,
    }

    public enum AIAudioResultCode
    {
        RESULT_SUCCEEDED = 0,
        RESULT_RECONNECT_SUCCEEDED = 1,
        RESULT_WRITE_FAILED = -1,
    }

    public enum AIAudioFormatType
    {
        PCM = 1,
        PCM_MULAW = 2,
        PCM_ALAW = 3,
    }

    public struct AITalk_TConfig
    {
        public int hzVoiceDB;
        public string dirVoiceDBS;
        public string pathLicense;
        public uint msecTimeout;
        public string codeAuthSeed;
        public uint lenAuthSeed;
    }

    public struct AIAudio_TConfig
    {
        public uint msecLatency;
        public uint lenBufferBytes;
        public int hzSamplesPerSec;
        public AIAudioFormatType formatTag;
        public int __reserved__;
    }

    public struct AITalk_TSpeakerParam
    {
        public float volume;
        public float speed;
        public float pitch;
        public float range;
    }

    public struct AITalk_TTtsParam
    {
        public int numSpeakers;
        public AITalk_TSpeakerParam[] Speaker;
    }

    public struct AIAudio_TWaveFormat
    {
        public int header;
        public int hzSamplesPerSec;
        public AIAudioFormatType formatTag;
    }

    public class AITalkUtil : IDisposable
    {
        private static readonly Regex Pause = new Regex(@"<\{&Pau MSEC=(?<msec>\d+)&\}>");
        private static AITalkUtil instance;

        private bool _initialized;
        private int _hzVoiceDB;
        private AITalk_TTtsParam _param = NewParam();

        /// <summary>
        /// Whether Init accepts the engine's licence. Only a test's own call sets it.
        /// </summary>
        public static bool LicenceAccepted { get; set; }

        public static AITalkUtil GetInstance()
        {
            if (instance == null)
            {
                instance = new AITalkUtil();
            }
            return instance;
        }

        public AITalkResultCode Init(AITalk_TConfig config)
        {
            if (!LicenceAccepted)
            {
                return AITalkResultCode.LICENCE_REFUSED;
            }
            if (_initialized)
            {
                return AITalkResultCode.ALREADY_INITIALIZED;
            }
            _initialized = true;
            _hzVoiceDB = config.hzVoiceDB;
            _param = NewParam();
            return AITalkResultCode.SUCCESS;
        }

        public AITalkResultCode End()
        {
            _initialized = false;
            return AITalkResultCode.SUCCESS;
        }

        public void Dispose()
        {
            End();
        }

        public AITalkResultCode LangClear()
        {
            return Ready();
        }

        public AITalkResultCode LangLoad(string dirLang)
        {
            return Ready();
        }

        public AITalkResultCode VoiceClear()
        {
            return Ready();
        }

        public AITalkResultCode VoiceLoad(string voiceName)
        {
            return Ready();
        }

        public AITalkResultCode ReloadWordDic(string path)
        {
            return ReloadDic(path);
        }

        public AITalkResultCode ReloadSymbolDic(string path)
        {
            return ReloadDic(path);
        }

        public AITalkResultCode ReloadPhraseDic(string path)
        {
            return ReloadDic(path);
        }

        public AIAudioResultCode OpenAudio(ref AIAudio_TConfig config)
        {
            return AIAudioResultCode.RESULT_SUCCEEDED;
        }

        public AIAudioResultCode CloseAudio()
        {
            return AIAudioResultCode.RESULT_SUCCEEDED;
        }

        /// <summary>
        /// The kana of a text: hiragana become katakana, pause tags stay. An empty text is refused.
        /// </summary>
        public AITalkResultCode TextToKana(string text, out string kana)
        {
            kana = null;
            if (!_initialized)
            {
                return AITalkResultCode.NOT_INITIALIZED;
            }
            if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
            {
                return AITalkResultCode.INVALID_ARGUMENT;
            }
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                sb.Append(c >= '\u3041' && c <= '\u3096' ? (char)(c + 0x60) : c);
            }
            kana = sb.ToString();
            return AITalkResultCode.SUCCESS;
        }

        public AITalkResultCode GetParam(ref AITalk_TTtsParam param)
        {
            param = _param;
            return Ready();
        }

        public AITalkResultCode SetParam(ref AITalk_TTtsParam param)
        {
            _param = param;
            return Ready();
        }

        /// <summary>
        /// Speaks the kana with espeak-ng at the voice's rate, with the first speaker's volume,
        /// speed and pitch; a pause tag becomes silence of its length.
        /// </summary>
        public AITalkResultCode KanaToWave(string kana, out short[] speechData)
        {
            speechData = null;
            if (!_initialized)
            {
                return AITalkResultCode.NOT_INITIALIZED;
            }
            AITalk_TSpeakerParam speaker = _param.Speaker[0];
            List<short> samples = new List<short>();
            int position = 0;
            foreach (Match match in Pause.Matches(kana + "<{&Pau MSEC=0&}>"))
            {
                string text = kana.Substring(position, Math.Min(match.Index, kana.Length) - position);
                if (text.Trim().Length > 0)
                {
                    samples.AddRange(Speak(text, speaker));
                }
                samples.AddRange(new short[_hzVoiceDB * int.Parse(match.Groups["msec"].Value) / 1000]);
                position = Math.Min(match.Index + match.Length, kana.Length);
            }
            speechData = samples.ToArray();
            return AITalkResultCode.SUCCESS;
        }

        /// <summary>
        /// Writes the samples as a 16-bit mono PCM wave file (with its header when header is 1).
        /// </summary>
        public AIAudioResultCode SaveWave(string path, ref AIAudio_TWaveFormat format, short[] speechData)
        {
            try
            {
                using (BinaryWriter w = new BinaryWriter(File.Create(path)))
                {
                    int dataLength = speechData.Length * 2;
                    if (format.header == 1)
                    {
                        w.Write(Encoding.ASCII.GetBytes("RIFF"));
                        w.Write(36 + dataLength);
                        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                        w.Write(16);
                        w.Write((short)format.formatTag);
                        w.Write((short)1);
                        w.Write(format.hzSamplesPerSec);
                        w.Write(format.hzSamplesPerSec * 2);
                        w.Write((short)2);
                        w.Write((short)16);
                        w.Write(Encoding.ASCII.GetBytes("data"));
                        w.Write(dataLength);
                    }
                    foreach (short sample in speechData)
                    {
                        w.Write(sample);
                    }
                }
                return AIAudioResultCode.RESULT_SUCCEEDED;
            }
            catch (IOException)
            {
                return AIAudioResultCode.RESULT_WRITE_FAILED;
            }
        }

        private short[] Speak(string text, AITalk_TSpeakerParam speaker)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string textFile = Path.Combine(folder, "text.txt");
                string wave = Path.Combine(folder, "speech.wav");
                string raw = Path.Combine(folder, "speech.raw");
                File.WriteAllText(textFile, text, new UTF8Encoding(false));
                ExternalTool.Run("espeak-ng", string.Format(CultureInfo.InvariantCulture, "-v ja -a {0} -s {1} -p {2} -f {3} -w {4}",
                    (int)(100 * speaker.volume), (int)(175 * speaker.speed), Math.Min(99, (int)(50 * speaker.pitch)),
                    ExternalTool.Quote(textFile), ExternalTool.Quote(wave)));
                ExternalTool.Run("ffmpeg", "-v error -y -i " + ExternalTool.Quote(wave) + " -f s16le -ac 1 -ar " + _hzVoiceDB + " " + ExternalTool.Quote(raw));
                byte[] bytes = File.ReadAllBytes(raw);
                short[] samples = new short[bytes.Length / 2];
                Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * 2);
                return samples;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private AITalkResultCode ReloadDic(string path)
        {
            if (!_initialized)
            {
                return AITalkResultCode.NOT_INITIALIZED;
            }
            if (path != null && !File.Exists(path))
            {
                return AITalkResultCode.FILE_NOT_FOUND;
            }
            return AITalkResultCode.SUCCESS;
        }

        private AITalkResultCode Ready()
        {
            return _initialized ? AITalkResultCode.SUCCESS : AITalkResultCode.NOT_INITIALIZED;
        }

        private static AITalk_TTtsParam NewParam()
        {
            AITalk_TTtsParam param = new AITalk_TTtsParam();
            param.numSpeakers = 1;
            param.Speaker = new AITalk_TSpeakerParam[] { new AITalk_TSpeakerParam { volume = 1, speed = 1, pitch = 1, range = 1 } };
            return param;
        }
    }
}
