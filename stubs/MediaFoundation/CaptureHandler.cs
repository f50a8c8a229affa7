// Stand-in for the Windows Media Foundation capture wrapper (devices, recording and merging), which is
// not here: just the members the encoders call. The devices are plain stand-ins: one camera and one
// microphone. Recording does real work: Start, Pause, Resume and Stop keep the running time, and Stop
// writes the file named by FileNameDefault with ffmpeg (a test pattern, and a tone when a microphone
// is set) for that time, at the frame size, frame rate and bitrates that were set. Concatenate joins
// the appended files with ffmpeg.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace TalviTec.MediaDEPO.Author.DafConvert.MediaFoundation.Common
{
    public enum DeviceType
    {
        Video,
        Audio,
    }

    public enum PropertyType
    {
        Profile,
        VideoBitrate,
        FrameRate,
        FrameSize,
        AudioFormat,
        AudioBitrate,
        NumberOfChannel,
        SampleRate,
        FileNameDefault,
    }

    public enum EventCode
    {
        Error,
    }

    public delegate void CaptureCallBack(EventCode eventCode, int errorCode);

    public class Device
    {
        public string szDeviceName;
        public DeviceType DeviceType;
    }

    public class VideoSource
    {
        public string filePath;
        public long startTime;
        public long duration;
        public string frameColor;
    }

    public class AudioSource
    {
        public string filePath;
        public long startTime;
        public long duration;
    }

    public static class DeviceHandler
    {
        private static readonly Device Camera = new Device { szDeviceName = "Stand-in Camera", DeviceType = DeviceType.Video };
        private static readonly Device Microphone = new Device { szDeviceName = "Stand-in Microphone", DeviceType = DeviceType.Audio };

        public static List<Device> GetCaptureDeviceList(DeviceType type)
        {
            return new List<Device> { type == DeviceType.Video ? Camera : Microphone };
        }

        public static void SetDevice(Device device)
        {
            CaptureHandler.SetDevice(device);
        }
    }

    public static class CaptureHandler
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<PropertyType, long> Numbers = new Dictionary<PropertyType, long>();
        private static readonly Stopwatch Clock = new Stopwatch();
        private static bool initialized;
        private static bool started;
        private static string fileName;
        private static Device videoDevice;
        private static Device audioDevice;
        private static CaptureCallBack callBack;

        /// <summary>
        /// This method is empty here. The COM function CoInitialize, whose reserved argument this
        /// signature mirrors, initializes COM on the calling thread; nothing is initialized in this
        /// version.
        /// </summary>
        public static void CoInitialize(IntPtr reserved)
        {
        }

        public static void CoUninitialize()
        {
        }

        public static void Init()
        {
            lock (Lock)
            {
                initialized = true;
            }
        }

        public static void Shutdown()
        {
            lock (Lock)
            {
                initialized = false;
                started = false;
                Clock.Reset();
                Numbers.Clear();
                fileName = null;
                videoDevice = null;
                audioDevice = null;
                callBack = null;
            }
        }

        public static void SetCallBack(CaptureCallBack handler)
        {
            callBack = handler;
        }

        public static void SetInt64Property(PropertyType property, long value)
        {
            Numbers[property] = value;
        }

        public static void SetStringProperty(PropertyType property, string value)
        {
            if (property == PropertyType.FileNameDefault)
            {
                fileName = value;
            }
        }

        internal static void SetDevice(Device device)
        {
            if (device.DeviceType == DeviceType.Video)
            {
                videoDevice = device;
            }
            else
            {
                audioDevice = device;
            }
        }

        internal static string FileName
        {
            get { return fileName; }
        }

        public static void Start()
        {
            lock (Lock)
            {
                if (!initialized || videoDevice == null)
                {
                    throw new InvalidOperationException("the capture engine is not initialized");
                }
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new InvalidOperationException("no output file is set");
                }
                if (started)
                {
                    throw new InvalidOperationException("the capture is already started");
                }
                started = true;
                Clock.Reset();
                Clock.Start();
            }
        }

        public static void Pause()
        {
            lock (Lock)
            {
                if (!started || !Clock.IsRunning)
                {
                    throw new InvalidOperationException("the capture is not running");
                }
                Clock.Stop();
            }
        }

        public static void Resume()
        {
            lock (Lock)
            {
                if (!started || Clock.IsRunning)
                {
                    throw new InvalidOperationException("the capture is not paused");
                }
                Clock.Start();
            }
        }

        /// <summary>
        /// Ends the capture and writes its file; a capture that was never started writes nothing.
        /// </summary>
        public static void Stop()
        {
            lock (Lock)
            {
                if (!started)
                {
                    return;
                }
                Clock.Stop();
                started = false;
                Record(fileName, Math.Max(0.1, Clock.Elapsed.TotalSeconds));
            }
        }

        private static long Number(PropertyType property, long defaultValue)
        {
            long value;
            return Numbers.TryGetValue(property, out value) && value > 0 ? value : defaultValue;
        }

        private static void Record(string path, double seconds)
        {
            long frameSize = Number(PropertyType.FrameSize, (1280L << 32) | 720);
            long width = frameSize >> 32;
            long height = frameSize & 0xFFFFFFFF;
            double fps = Number(PropertyType.FrameRate, 30000000) / 1000000.0;
            bool wmv = Path.GetExtension(path).ToLower() == ".wmv";
            string arguments = string.Format(CultureInfo.InvariantCulture, "-v error -y -f lavfi -i testsrc=size={0}x{1}:rate={2} ", width, height, fps);
            string codecs = string.Format(CultureInfo.InvariantCulture, "-c:v {0} -b:v {1} ", wmv ? "wmv2" : "libx264 -pix_fmt yuv420p", Number(PropertyType.VideoBitrate, 1000000));
            if (audioDevice != null)
            {
                arguments += string.Format(CultureInfo.InvariantCulture, "-f lavfi -i sine=frequency=440:sample_rate={0} ", Number(PropertyType.SampleRate, 44100));
                codecs += string.Format(CultureInfo.InvariantCulture, "-c:a {0} -b:a {1} -ac {2} ", wmv ? "wmav2" : "aac", Number(PropertyType.AudioBitrate, 128000), Number(PropertyType.NumberOfChannel, 2));
            }
            arguments += string.Format(CultureInfo.InvariantCulture, "-t {0} {1}{2}", seconds, codecs, ExternalTool.Quote(path));
            ExternalTool.Run("ffmpeg", arguments);
        }
    }

    public static class FileMergeHandler
    {
        private static List<string> files;

        public static void CreateSession()
        {
            files = new List<string>();
        }

        public static void AppendVideoSource(VideoSource source)
        {
            files.Add(source.filePath);
        }

        public static void AppendAudioSource(AudioSource source)
        {
        }

        /// <summary>
        /// Joins the appended files into the file named by FileNameDefault (into "merged" beside
        /// them when it names a folder).
        /// </summary>
        public static void Concatenate()
        {
            string output = CaptureHandler.FileName;
            if (Directory.Exists(output))
            {
                output = Path.Combine(output, "merged" + Path.GetExtension(files[0]));
            }
            List<long> starts = new List<long>();
            List<long> durations = new List<long>();
            foreach (string file in files)
            {
                starts.Add(0);
                durations.Add(MediaConvertWrapper.GetMediaInfo(file).duration / 10000);
            }
            MediaConvertWrapper.JoinSegments(files, starts, durations, output);
        }

        public static void CloseSession()
        {
            files = null;
        }
    }
}
