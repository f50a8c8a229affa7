// Stand-in for the Windows Media Foundation media probe (MediaConvertWrapper.GetMediaInfo and
// KFMediaInfo) and for the rendering of the delivered video: it hands the file on to ffprobe and
// ffmpeg (Debian ffmpeg). Rendering joins the listed segments, a gap (no file) as black and silence;
// it renders nothing more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TalviTec.MediaDEPO.Author.DafConvert
{
    /// <summary>
    /// Technical details of one media file. duration is in 100 ns units; a missing stream has the
    /// codec id -1 and the codec string "undefined".
    /// </summary>
    public class KFMediaInfo
    {
        public long duration;
        public long videoCodec = -1;
        public string videoCodecString = "undefined";
        public int frameWidth;
        public int frameHeight;
        public double videoFrameRate;
        public long audioCodec = -1;
        public string audioCodecString = "undefined";
        public long audioSampleRate;
        public long audioChannel;
        public long audioBitsPerSample;
    }

    public static class MediaConvertWrapper
    {
        // codec name of ffprobe -> (codec id, codec string) as the Media Foundation probe names them
        private static readonly Dictionary<string, KeyValuePair<long, string>> Codecs = new Dictionary<string, KeyValuePair<long, string>>
        {
            { "h264", new KeyValuePair<long, string>(0x34363268, "h264") },
            { "wmv1", new KeyValuePair<long, string>(0x31766D77, "wmv1") },
            { "wmv2", new KeyValuePair<long, string>(0x32766D77, "wmv2") },
            { "vc1", new KeyValuePair<long, string>(0x31435657, "WVC1") },
            { "mpeg4", new KeyValuePair<long, string>(0x7634706D, "mp4v") },
            { "wmav2", new KeyValuePair<long, string>(0x161, "wmav2") },
            { "wmapro", new KeyValuePair<long, string>(0x162, "wmapro") },
            { "wmalossless", new KeyValuePair<long, string>(0x163, "wmalossless") },
            { "aac", new KeyValuePair<long, string>(0xA106, "aac") },
            { "mp3", new KeyValuePair<long, string>(0x55, "mp3") },
            { "pcm_s16le", new KeyValuePair<long, string>(1, "pcm") },
            { "pcm_u8", new KeyValuePair<long, string>(1, "pcm") },
            { "pcm_s24le", new KeyValuePair<long, string>(1, "pcm") },
            { "pcm_s32le", new KeyValuePair<long, string>(1, "pcm") },
        };

        /// <summary>
        /// Reads the media file's streams; a missing or unreadable file throws.
        /// </summary>
        public static KFMediaInfo GetMediaInfo(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("media file not found", path);
            }
            string output = ExternalTool.Run("ffprobe", "-v error -show_entries format=duration:stream=codec_type,codec_name,width,height,r_frame_rate,sample_rate,channels,bits_per_sample,bits_per_raw_sample -of flat=s=_ " + ExternalTool.Quote(path));
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in output.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    values[line.Substring(0, eq)] = line.Substring(eq + 1).Trim().Trim('"');
                }
            }
            KFMediaInfo info = new KFMediaInfo();
            info.duration = (long)(Number(values, "format_duration") * 10000000);
            for (int i = 0; values.ContainsKey("streams_stream_" + i + "_codec_type"); i++)
            {
                string prefix = "streams_stream_" + i + "_";
                string type = values[prefix + "codec_type"];
                string name = values.ContainsKey(prefix + "codec_name") ? values[prefix + "codec_name"] : "unknown";
                KeyValuePair<long, string> codec;
                if (!Codecs.TryGetValue(name, out codec))
                {
                    codec = new KeyValuePair<long, string>(0, name);
                }
                if (type == "video" && info.videoCodec == -1)
                {
                    info.videoCodec = codec.Key;
                    info.videoCodecString = codec.Value;
                    info.frameWidth = (int)Number(values, prefix + "width");
                    info.frameHeight = (int)Number(values, prefix + "height");
                    info.videoFrameRate = Number(values, prefix + "r_frame_rate");
                }
                else if (type == "audio" && info.audioCodec == -1)
                {
                    info.audioCodec = codec.Key;
                    info.audioCodecString = codec.Value;
                    info.audioSampleRate = (long)Number(values, prefix + "sample_rate");
                    info.audioChannel = (long)Number(values, prefix + "channels");
                    info.audioBitsPerSample = (long)Number(values, prefix + "bits_per_sample");
                    if (info.audioBitsPerSample == 0)
                    {
                        info.audioBitsPerSample = (long)Number(values, prefix + "bits_per_raw_sample");
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Saves the first frame of a video as a JPEG file at the video's frame size.
        /// </summary>
        public static void SaveFrame(string videoPath, string jpegPath)
        {
            ExternalTool.Run("ffmpeg", "-v error -y -i " + ExternalTool.Quote(videoPath) + " -frames:v 1 -f image2 -c:v mjpeg " + ExternalTool.Quote(jpegPath));
        }

        /// <summary>
        /// Joins segments of media files (each from its start for its duration, in milliseconds)
        /// into one MP4 file. With video, every segment is scaled to the first video's frame size;
        /// a segment without sound gets silence. An empty file name is no input: black picture
        /// and silence for its duration.
        /// </summary>
        public static void JoinSegments(IList<string> files, IList<long> starts, IList<long> durations, string outputPath)
        {
            List<KFMediaInfo> infos = new List<KFMediaInfo>();
            foreach (string file in files)
            {
                infos.Add(file.Length > 0 ? GetMediaInfo(file) : new KFMediaInfo());
            }
            KFMediaInfo first = infos.Find(info => info.videoCodec != -1);
            System.Text.StringBuilder inputs = new System.Text.StringBuilder();
            System.Text.StringBuilder filter = new System.Text.StringBuilder();
            System.Text.StringBuilder concat = new System.Text.StringBuilder();
            int input = 0;
            for (int i = 0; i < files.Count; i++)
            {
                string seconds = (durations[i] / 1000.0).ToString(CultureInfo.InvariantCulture);
                KFMediaInfo info = infos[i];
                if (files[i].Length > 0)
                {
                    inputs.AppendFormat("-ss {0} -t {1} -i {2} ", (starts[i] / 1000.0).ToString(CultureInfo.InvariantCulture), seconds, ExternalTool.Quote(files[i]));
                }
                if (first != null)
                {
                    if (info.videoCodec != -1)
                    {
                        filter.AppendFormat("[{3}:v]scale={1}:{2},setsar=1,fps=25[v{0}];", i, first.frameWidth, first.frameHeight, input);
                    }
                    else
                    {
                        filter.AppendFormat("color=c=black:s={1}x{2}:r=25:d={3}[v{0}];", i, first.frameWidth, first.frameHeight, seconds);
                    }
                    concat.AppendFormat("[v{0}]", i);
                }
                if (info.audioCodec != -1)
                {
                    filter.AppendFormat("[{1}:a]aresample=44100,aformat=channel_layouts=stereo[a{0}];", i, input);
                }
                else
                {
                    filter.AppendFormat("anullsrc=r=44100:cl=stereo,atrim=duration={1}[a{0}];", i, seconds);
                }
                concat.AppendFormat("[a{0}]", i);
                if (files[i].Length > 0)
                {
                    input++;
                }
            }
            filter.Append(concat).AppendFormat("concat=n={0}:v={1}:a=1", files.Count, first != null ? 1 : 0);
            string codecs = first != null ? "-c:v libx264 -pix_fmt yuv420p -c:a aac" : "-vn -c:a aac";
            ExternalTool.Run("ffmpeg", "-v error -y " + inputs + "-filter_complex \"" + filter + "\" " + codecs + " " + ExternalTool.Quote(outputPath));
        }

        /// <summary>
        /// Reads a number, or a fraction such as "30000/1001"; a missing or non-numeric value is 0.
        /// </summary>
        private static double Number(Dictionary<string, string> values, string key)
        {
            string text;
            if (!values.TryGetValue(key, out text))
            {
                return 0;
            }
            string[] parts = text.Split('/');
            double value;
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return 0;
            }
            double divisor;
            if (parts.Length == 2 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out divisor) && divisor != 0)
            {
                value /= divisor;
            }
            return value;
        }
    }
}
