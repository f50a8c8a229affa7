/*
 * Runs a screen capture session through the static CaptureHandler. SetAudioInput initializes the
 * handler, registers OnCallBack and selects the devices, and SetProfile and SetFile push settings
 * to the handler. Start, Pause and Stop move one state field, which raises EncoderStateChanged on
 * every change. Handler errors arrive through OnCallBack and are passed as exceptions to Error
 * subscribers rather than thrown. The output is treated as a single file: FileMarge is empty and
 * GetMediaCount returns 1. Dispose stops capture, then shuts down and uninitializes the handler.
 */
using System;
using System.IO;
using TalviTec.MediaDEPO.Author.DafConvert;
using TalviTec.MediaDEPO.Author.DafConvert.MediaFoundation.Common;
using log4net;
using MdComm.Resource.StringResource;
using System.Reflection;

namespace TalviTec.MediaDEPO.Author.Encode
{
    /// <summary>
    /// 画面取り込みエンコードのクラス
    /// </summary>
    public class AbstractScreenCaptureEncoder : ICaptureEncoder, IDisposable
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// エンコード状態
        /// </summary>
        private EncoderState _encoderState;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AbstractScreenCaptureEncoder()
        {
            // This runs before any handler can subscribe, so only the field changes here.
            SetEncoderState(EncoderState.EndPreProcess);
        }

        /// <summary>
        /// デストラクタ
        /// 参照が消えたときにエンコードの処理をStopする
        /// </summary>
        public void Dispose()
        {
            // Stop ignores its own failures, so the shutdown calls that follow still run.
            Stop();
            CaptureHandler.Shutdown();
            CaptureHandler.CoUninitialize();
        }

        /// <summary>
        /// エンコード開始
        /// </summary>
        public virtual void Start()
        {
            System.Diagnostics.Debug.WriteLine("Start");
            try
            {
                // Stopped and EndPreProcess start capturing and Paused resumes. Running or any
                // other state reaches the default throw, which the catch below wraps into a
                // CaptureEncodeException.
                switch (_encoderState)
                {
                    case EncoderState.Stopped:
                    case EncoderState.EndPreProcess:
                        CaptureHandler.Start();
                        SetEncoderState(EncoderState.Running);
                        break;
                    case EncoderState.Paused:
                        CaptureHandler.Resume();
                        SetEncoderState(EncoderState.Running);
                        break;
                    default:
                        throw new MediaFoundationException(AuthorMiddleRsc.INVALID_ENCODE_STATE);
                }
            }
            catch (Exception exception)
            {
                throw new CaptureEncodeException(string.Format(AuthorMiddleRsc.MSG_EX_CAPTURE_ENCODE_START_NOCODE, exception.Message), exception);
            }
        }

        /// <summary>
        /// エンコード停止
        /// </summary>
        public virtual void Stop()
        {
            try
            {
                // Stop is sent in every state. A handler failure is swallowed and leaves the
                // previous state unchanged.
                CaptureHandler.Stop();
                SetEncoderState(EncoderState.Stopped);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 出力ファイルマージ
        /// </summary>
        public virtual void FileMarge()
        {
        }

        /// <summary>
        /// 取り込みエンコードの一時停止
        /// </summary>
        public virtual void Pause()
        {
            try
            {
                // No state check happens here. On success the state becomes Paused, which sends
                // the next Start to Resume.
                CaptureHandler.Pause();
                SetEncoderState(EncoderState.Paused);
            }
            catch (Exception exception)
            {
                throw new CaptureEncodeException(string.Format(AuthorMiddleRsc.MSG_EX_CAPTURE_ENCODE_PAUSE_NOCODE, exception.Message), exception);
            }
        }

        /// <summary>
        /// エンコード状態
        /// </summary>
        public EncoderState EncoderState
        {
            get { return _encoderState; }
        }
        /// <summary>
        /// 現在のファイル数
        /// </summary>
        public long GetMediaCount
        {
            get { return 1; }
        }

        /// <summary>
        /// エンコード状態変更イベント
        /// </summary>
        public event EventHandler EncoderStateChanged;

        /// <summary>
        /// エラーイベント
        /// </summary>
        public event ErrorEventHandler Error;

        /// <summary>
        /// コールバック処理
        /// </summary>
        /// <param name="eventCode"></param>
        /// <param name="errorCode"></param>
        private void OnCallBack(EventCode eventCode, int errorCode)
        {
            Exception exception;
            // The handler's error code is turned into a message first, so either exception type
            // carries the same text.
            string message = Message.Instance.CreateMessage(errorCode);
            // The code is negated before the comparison. One fixed value selects
            // MicrophoneDeviceInvalidatedException, and every other code selects
            // MediaFoundationException.
            int error = -errorCode;
            if (error == 1072869754)
            {
                exception = new MicrophoneDeviceInvalidatedException(message);
            }
            else
            {
                exception = new MediaFoundationException(message);
            }
            // The exception is raised through the Error event rather than thrown, so with no
            // subscribers nothing further happens.
            OnError(new ErrorEventArgs(exception));
        }
        /// <summary>
        /// 取り込みの Audio Input を設定する
        /// </summary>
        /// <param name="audioDeviceName"></param>
        protected void SetAudioInput(string audioDeviceName)
        {
            if (string.IsNullOrEmpty(audioDeviceName))
            {
                throw new CaptureEncodeException(AuthorMiddleRsc.MSG_EX_CAPTURE_ENCODE_AUDIO_SOURCE_NULL);
            }

            // The name must first match an audio device, ignoring case. Only then is the handler
            // set up, so an unknown name throws before CaptureHandler is initialized.
            foreach (Device device in DeviceHandler.GetCaptureDeviceList(DeviceType.Audio))
            {
                if (device.szDeviceName.Equals(audioDeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    // In this class the handler is initialized only here, so SetAudioInput has to
                    // run before SetProfile and SetFile push properties to it.
                    CaptureHandler.CoInitialize(IntPtr.Zero);
                    CaptureHandler.Init();

                    CaptureHandler.SetCallBack(OnCallBack);

                    // The list is searched again, in the video list for one specific name and in
                    // the audio list otherwise, and the first match is set.
                    foreach (Device deviceList in DeviceHandler.GetCaptureDeviceList(audioDeviceName.Equals("Microsoft DV Camera and VCR", StringComparison.OrdinalIgnoreCase) ? DeviceType.Video : DeviceType.Audio))
                    {
                        if (deviceList.szDeviceName.Equals(audioDeviceName, StringComparison.OrdinalIgnoreCase))
                        {
                            DeviceHandler.SetDevice(deviceList);
                            break;
                        }
                    }
                    // The first video device is set as well. With no video devices, the [0] index
                    // throws ArgumentOutOfRangeException after initialization has already
                    // happened.
                    DeviceHandler.SetDevice(DeviceHandler.GetCaptureDeviceList(DeviceType.Video)[0]);
                    return;
                }
            }
            // This is reached when no audio device name matched, and it reuses the message for a
            // missing name.
            throw new CaptureEncodeException(AuthorMiddleRsc.MSG_EX_CAPTURE_ENCODE_AUDIO_SOURCE_NULL);
        }

        /// <summary>
        /// エンコードに使用するプロファイルを設定する
        /// </summary>
        /// <param name="profileName"></param>
        protected void SetProfile(string profileName)
        {
            if (string.IsNullOrEmpty(profileName))
            {
                throw new CaptureEncodeException(AuthorMiddleRsc.MSG_EX_CAPTURE_ENCODE_PROFILE_NULL);
            }
            VideoProfile videoProfile;
            AudioProfile audioProfile;
            ReadXMLFile(profileName, out videoProfile, out audioProfile);

            if (videoProfile != null)
            {
                // The screen encoder sends profile value 2 and sets no frame size.
                CaptureHandler.SetInt64Property(PropertyType.Profile, 2);
                // Bitrates are scaled by 1024, as the camera encoder does.
                CaptureHandler.SetInt64Property(PropertyType.VideoBitrate, (videoProfile.Bitrate*1024));
                // The frame rate is scaled by 1000, so the fallback 29970 reaches the handler as
                // 29,970,000. The fallback bitrate 1500000 becomes 1,536,000,000 by the × 1024
                // step above.
                CaptureHandler.SetInt64Property(PropertyType.FrameRate, (videoProfile.FrameRate * 1000));
            }
            if (audioProfile != null)
            {
                // When the profile names no audio codec, these are whatever values the new
                // AudioProfile holds from its constructor.
                CaptureHandler.SetInt64Property(PropertyType.AudioFormat, audioProfile.Codec);
                CaptureHandler.SetInt64Property(PropertyType.AudioBitrate, (audioProfile.Bitrate * 1024));
                CaptureHandler.SetInt64Property(PropertyType.NumberOfChannel, (audioProfile.Channels));
                CaptureHandler.SetInt64Property(PropertyType.SampleRate, audioProfile.SampleRate);
            }
        }

        /// <summary>
        /// エンコード後の出力ファイルを設定する
        /// </summary>
        /// <param name="wmvfileName"></param>
        protected void SetFile(string wmvfileName)
        {
            if (string.IsNullOrEmpty(wmvfileName))
            {
                throw new CaptureEncodeException(AuthorMiddleRsc.MSG_EX_CAPTURE_ENCODE_OUTPUT_FILE_NULL);
            }
            // The path is only handed to the handler and is not kept, since FileMarge has nothing
            // to merge.
            CaptureHandler.SetStringProperty(PropertyType.FileNameDefault, wmvfileName);
        }

        /// <summary>
        /// エンコード状態が変化したらイベント発行
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnEncoderStateChanged(EventArgs e)
        {
            if(EncoderStateChanged != null)
            {
                EncoderStateChanged(this, e);
            }
        }
        /// <summary>
        /// エラー発生時にイベント発行
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnError(ErrorEventArgs e)
        {
            if (Error != null)
            {
                Error(this, e);
            }
        }
        /// <summary>
        /// エンコードの状態を変更する
        /// </summary>
        /// <param name="state">エンコード状態</param>
        private void SetEncoderState(EncoderState state)
        {
            // The field is set before the event is raised, so handlers reading EncoderState see
            // the new value.
            _encoderState = state;

            OnEncoderStateChanged(new EventArgs());
        }

        /// <summary>
        /// XMLからプロファイルを読む。指定ファイルに読めない場合は標準のプロファイルを使用する
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="videoProfile">ビデオプロファイル</param>
        /// <param name="audioProfile">オーディオプロファイル</param>
        private void ReadXMLFile(string profileName, out VideoProfile videoProfile, out AudioProfile audioProfile)
        {
            CaptureEncodeProfileManager captureEncodeProfileManager = new CaptureEncodeProfileManager();
            captureEncodeProfileManager.LoadEncodeProfile(profileName);

            videoProfile = new VideoProfile();
            audioProfile = new AudioProfile();
            // Without a loaded profile, fixed defaults are used with codec 0, and BitsPerSample is
            // left as the new AudioProfile holds it.
            if (captureEncodeProfileManager.Profile == null)
            {
                videoProfile.Bitrate = 1500000;
                videoProfile.FrameRate = 29970;
                audioProfile.Codec = 0;
                audioProfile.Bitrate = 128000;
                audioProfile.Channels = 2;
                audioProfile.SampleRate = 44100;
                return;
            }
            videoProfile.Bitrate = captureEncodeProfileManager.Profile.VideoBitrate;
            videoProfile.FrameRate = captureEncodeProfileManager.Profile.Framerate;
            // Audio settings are copied only when the profile names an audio codec. The named
            // codec text itself is not passed on, because Codec is set to 0.
            if (!string.IsNullOrEmpty(captureEncodeProfileManager.Profile.AudioCodec))
            {
                audioProfile.Codec = 0;
                audioProfile.Bitrate = captureEncodeProfileManager.Profile.AudioBitrate;
                audioProfile.Channels = captureEncodeProfileManager.Profile.AudioChannel;
                audioProfile.BitsPerSample = captureEncodeProfileManager.Profile.AudioBitsPerSample;
                audioProfile.SampleRate = captureEncodeProfileManager.Profile.AudioSampleRate;
            }
        }
    }
}
