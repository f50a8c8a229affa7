/*
 * Tests for the capture encoders: listing devices and profiles, camera recording through pause and
 * resume, screen recording with and without sound, errors raised from the engine callback, and the
 * preview encoder. Record starts an encoder, lets it run one second, stops and disposes it, and
 * only then probes the file it wrote. Several tests read private static fields of CaptureHandler
 * by reflection (Numbers, callBack, videoDevice). They therefore rely on those names, and on that
 * state being static and shared by every encoder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using TalviTec.MediaDEPO.Author.DafConvert;
using TalviTec.MediaDEPO.Author.DafConvert.MediaFoundation.Common;
using TalviTec.MediaDEPO.Author.Encode;
using TalviTec.MediaDEPO.Author.Ui.Logics;
using Xunit;

namespace TalviTec.MediaDEPO.Author.Tests
{
    public class EncoderTests
    {
        /// <summary>
        /// Each access creates a new viewer and takes the first device it lists.
        /// </summary>
        private static string Camera { get { return new CaptureDeviceViewer().GetVideoDeviceList()[0]; } }
        private static string Microphone { get { return new CaptureDeviceViewer().GetAudioDeviceList()[0]; } }

        private static MediaFileInfo Record(ICaptureEncoder encoder, string file)
        {
            using (encoder)
            {
                encoder.Start();
                Thread.Sleep(1000);
                encoder.Stop();
            }
            MediaFileInfo info = new MediaFileInfo();
            info.GetMediaInfo(file);
            return info;
        }

        [Fact]
        public void DeviceViewerAndProfileViewersListWhatIsThere()
        {
            // Each device list must hold exactly one named device.
            Assert.Equal(new[] { "Stand-in Camera" }, new CaptureDeviceViewer().GetVideoDeviceList());
            Assert.Equal(new[] { "Stand-in Microphone" }, new CaptureDeviceViewer().GetAudioDeviceList());
            IProfileViewer[] viewers = { new DepoAuthorProfileViewer(), new LiveRecorderProfileViewer(), new ScreenCaptureProfileViewer(), new ScreenAudioCaptureProfileViewer() };
            foreach (IProfileViewer viewer in viewers)
            {
                Profile profile = viewer.GetProfileList()[0];
                // Each viewer's first profile must lie in that viewer's own profile folder and
                // have a name.
                Assert.Equal(viewer.GetProfileFolder(), Path.GetDirectoryName(profile.FilePath));
                Assert.False(string.IsNullOrEmpty(profile.Name));
            }
        }

        [Fact]
        public void CameraEncoderRecordsThroughPauseAndResume()
        {
            string file = Path.Combine(TestUtil.NewFolder(), "out.wmv");
            string profile = new DepoAuthorProfileViewer().GetProfileList()[0].FilePath;
            CaptureEncoder encoder = new CaptureEncoder(Camera, Microphone, profile, file);
            List<EncoderState> states = new List<EncoderState>();
            // Records the state at each change event, to check the order of the changes.
            encoder.EncoderStateChanged += (s, e) => states.Add(encoder.EncoderState);
            using (encoder)
            {
                encoder.Start();
                // Starting an encoder that is already running must throw.
                Assert.Throws<CaptureEncodeException>(() => encoder.Start());
                Thread.Sleep(600);
                encoder.Pause();
                Thread.Sleep(500);
                // Start after Pause resumes the recording.
                encoder.Start();
                Thread.Sleep(600);
                encoder.Stop();
            }
            // Only the first four changes are compared, so any later state change from Dispose
            // does not matter.
            Assert.Equal(new[] { EncoderState.Running, EncoderState.Paused, EncoderState.Running, EncoderState.Stopped }, states.GetRange(0, 4).ToArray());
            MediaFileInfo info = new MediaFileInfo();
            info.GetMediaInfo(file);
            Assert.True(info.HasVideo && info.HasAudio);
            // About 1200 ms ran (600 + 600). The 1000 to 1600 ms range fails if the 500 ms pause
            // is counted, which would give 1700 ms.
            Assert.InRange(info.Duration, 1000, 1600);
            Assert.Equal(640, info.ImageSize.Width);
            Assert.Equal(480, info.ImageSize.Height);
        }

        [Fact]
        public void ScreenEncodersRecordAndRefuseAnUnknownMicrophone()
        {
            string folder = TestUtil.NewFolder();
            Assert.True(Record(new ScreenCaptureEncoder(Path.Combine(folder, "a.wmv")), Path.Combine(folder, "a.wmv")).HasVideo);
            string profile = new ScreenCaptureProfileViewer().GetProfileList()[0].FilePath;
            using (new ScreenCaptureEncoder(Path.Combine(folder, "b.wmv"), profile))
            {
                // the profile's 1000 and 128 are scaled as the camera encoder scales them
                var handler = (Dictionary<PropertyType, long>)typeof(CaptureHandler).GetField("Numbers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // For example, 1000 becomes 1,024,000 and 128 becomes 131,072.
                Assert.Equal(new[] { 1000L * 1024, 128L * 1024 }, new[] { handler[PropertyType.VideoBitrate], handler[PropertyType.AudioBitrate] });
            }
            // After the first encoder on b.wmv is disposed, a new one must record to the same
            // path.
            Assert.True(Record(new ScreenCaptureEncoder(Path.Combine(folder, "b.wmv"), profile), Path.Combine(folder, "b.wmv")).HasVideo);
            MediaFileInfo withSound = Record(new ScreenAudioCaptureEncoder(Microphone, Path.Combine(folder, "c.wmv")), Path.Combine(folder, "c.wmv"));
            Assert.True(withSound.HasVideo && withSound.HasAudio);
            // An unknown microphone is refused in the constructor, before anything is recorded.
            Assert.Throws<CaptureEncodeException>(() => new ScreenAudioCaptureEncoder("no such microphone", Path.Combine(folder, "d.wmv")));
        }

        [Fact]
        public void ScreenAudioEncoderReportsEngineErrors()
        {
            List<Exception> errors = new List<Exception>();
            using (ScreenAudioCaptureEncoder encoder = new ScreenAudioCaptureEncoder(Microphone, Path.Combine(TestUtil.NewFolder(), "e.wmv")))
            {
                encoder.Error += (s, e) => errors.Add(e.GetException());
                // Takes the static callback and calls it as the engine would.
                CaptureCallBack engine = (CaptureCallBack)typeof(CaptureHandler).GetField("callBack", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // The unchecked casts are needed because both codes exceed int.MaxValue.
                engine(EventCode.Error, unchecked((int)0xC00D4E86));
                engine(EventCode.Error, unchecked((int)0x80004005));
            }
            // The errors are expected in the order they were raised: the first one is a
            // MicrophoneDeviceInvalidatedException whose message holds the code in hex, and the
            // second is a plain MediaFoundationException.
            Assert.IsType<MicrophoneDeviceInvalidatedException>(errors[0]);
            Assert.Contains("C00D4E86", errors[0].Message);
            Assert.IsType<MediaFoundationException>(errors[1]);
        }

        [Fact]
        public void PreviewEncoderStartsOnTheNamedCameraAndDisposes()
        {
            using (new CapturePreviewEncoder(Camera, null))
            {
                // While the preview is alive, the shared videoDevice must be the named camera.
                Assert.Equal(Camera, ((Device)typeof(CaptureHandler).GetField("videoDevice", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).szDeviceName);
            }
        }
    }
}
