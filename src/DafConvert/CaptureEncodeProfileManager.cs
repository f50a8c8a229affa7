/*
 * Reads an encode profile from an XML file whose root profile element has video and audio
 * children, and copies their attributes into an EncodeProfile, which is exposed only once every
 * value has parsed. VideoProfile and AudioProfile hold similar settings as long values, and
 * MediaFoundationException is the exception type for capture-engine errors.
 */
using System;
using System.IO;
using System.Xml;

namespace TalviTec.MediaDEPO.Author.DafConvert
{
    /// <summary>
    /// エンコードプロファイル(プロファイルビューアが一覧にするファイル)を読み込みます。
    /// </summary>
    public class CaptureEncodeProfileManager
    {
        /// <summary>
        /// 読み込んだプロファイル。読み込むまではnullです。
        /// </summary>
        public EncodeProfile Profile { get; private set; }

        /// <summary>
        /// プロファイルファイルを読み込みます。ファイルがないか、profile要素がなければProfileはnullのままです。
        /// </summary>
        public void LoadEncodeProfile(string profilePath)
        {
            // A missing file returns without touching Profile, so a profile read by an earlier
            // call stays in place rather than becoming null.
            if (!File.Exists(profilePath))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver set, the loader does not fetch external DTDs or entities that the
            // file refers to.
            doc.XmlResolver = null;
            doc.Load(profilePath);
            // Both paths are absolute, so the root element must be named profile, and only the
            // first video and first audio child are read.
            XmlElement video = (XmlElement)doc.SelectSingleNode("/profile/video");
            XmlElement audio = (XmlElement)doc.SelectSingleNode("/profile/audio");
            if (video == null || audio == null)
            {
                return;
            }
            EncodeProfile profile = new EncodeProfile();
            // A missing attribute reads as an empty string, and int.Parse then throws
            // FormatException. Because Profile is assigned after the last parse, a failed load
            // leaves it unchanged.
            profile.VideoBitrate = int.Parse(video.GetAttribute("bitrate"));
            profile.Framerate = int.Parse(video.GetAttribute("frameRate"));
            profile.FrameWidth = int.Parse(video.GetAttribute("width"));
            profile.FrameHeight = int.Parse(video.GetAttribute("height"));
            profile.AudioCodec = audio.GetAttribute("codec");
            profile.AudioBitrate = int.Parse(audio.GetAttribute("bitrate"));
            profile.AudioChannel = int.Parse(audio.GetAttribute("channels"));
            profile.AudioBitsPerSample = int.Parse(audio.GetAttribute("bitsPerSample"));
            profile.AudioSampleRate = int.Parse(audio.GetAttribute("sampleRate"));
            Profile = profile;
        }
    }

    /// <summary>
    /// エンコードプロファイルの設定値です。ビットレートはkbps、フレームレートは1000倍の値です。
    /// </summary>
    public class EncodeProfile
    {
        public int VideoBitrate { get; set; }
        public int Framerate { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public string AudioCodec { get; set; }
        public int AudioBitrate { get; set; }
        public int AudioChannel { get; set; }
        public int AudioBitsPerSample { get; set; }
        public int AudioSampleRate { get; set; }
    }

    /// <summary>
    /// 映像のエンコード設定です。
    /// </summary>
    public class VideoProfile
    {
        public long Bitrate { get; set; }
        public long FrameRate { get; set; }
        public long FrameWidth { get; set; }
        public long FrameHeight { get; set; }

        /// <summary>
        /// 横幅を上位32ビット、高さを下位32ビットに詰めたフレームサイズを返します。
        /// </summary>
        public long GetFrameSize()
        {
            // Width goes in the upper 32 bits and height in the lower 32: 1280 by 720 gives 1280 ×
            // 4294967296 + 720 = 5497558139600. Height must lie between 0 and 4294967295, since a
            // negative height's sign bits would overwrite the width through the OR.
            return (FrameWidth << 32) | FrameHeight;
        }
    }

    /// <summary>
    /// 音声のエンコード設定です。
    /// </summary>
    public class AudioProfile
    {
        public long Codec { get; set; }
        public long Bitrate { get; set; }
        public long Channels { get; set; }
        public long BitsPerSample { get; set; }
        public long SampleRate { get; set; }
    }

    /// <summary>
    /// キャプチャエンジン(Media Foundation)の処理で発生した例外です。
    /// </summary>
    [Serializable]
    public class MediaFoundationException : ApplicationException
    {
        public MediaFoundationException(string message) : base(message) { }
        protected MediaFoundationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
