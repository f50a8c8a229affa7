/*
 * Runs a device capture session through the static CaptureHandler and DeviceHandler. Protected
 * setters pick the video and audio devices, load an encode profile and record the output path.
 * Start, Pause and Stop move one state field between EndPreProcess, Running, Paused and Stopped,
 * and every change goes through SetEncoderState, which raises EncoderStateChanged. FileMarge turns
 * the list of part files into the output file: a move for one part, or a concatenation through
 * FileMergeHandler for several. Dispose stops capture and then shuts down and uninitializes the
 * handler, so no capture call should follow it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MdComm.Resource.StringResource;
using TalviTec.MediaDEPO.Author.DafConvert;
using TalviTec.MediaDEPO.Author.DafConvert.MediaFoundation.Common;

namespace TalviTec.MediaDEPO.Author.Encode
{
    /// <summary>
    /// 取り込みエンコードのクラス
    /// </summary>
    public class AbstractCaptureEncoder : ICaptureEncoder, IDisposable
    {
        /// <summary>
        /// 分割したファイル格納用リスト
        /// </summary>
        private readonly List<string> _partsOutputFileNameList;
        /// <summary>
        /// エンコード状態
        /// </summary>
        private EncoderState _encoderState;

        /// <summary>
        /// 出力ファイル名称
        /// </summary>
        private string _outputFileName = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AbstractCaptureEncoder()
        {
            // Created here so GetMediaCount reads 0 and FileMarge does nothing until the list
            // holds names.
            _partsOutputFileNameList = new List<string>();

            // No handler can be attached while the constructor runs, so this first change sets the
            // field without any listener seeing it.
            SetEncoderState(EncoderState.EndPreProcess);
        }

        /// <summary>
        /// デストラクタ
        /// 参照が消えたときにエンコードの処理をStopする
        /// </summary>
        public void Dispose()
        {
            // Stop swallows its own exceptions, so Shutdown and CoUninitialize still run even if
            // stopping fails.
            Stop();
            CaptureHandler.Shutdown();
            CaptureHandler.CoUninitialize();
        }

        /// <summary>
        /// エンコード開始
        /// </summary>
        public virtual void Start()
        {
            System.Diagnostics.Debug.WriteLine("StartEncode start.");
            try
            {
                // Stopped and EndPreProcess begin a new capture and Paused resumes the current
                // one. Any other state, such as Running after a second Start, reaches the default
                // throw.
                switch (_encoderState)
                {
                    case EncoderState.Stopped:
                    case EncoderState.EndPreProcess:
                        System.Diagnostics.Debug.WriteLine("before start.");
                        // The state becomes Running only after the handler call returns, so a
                        // failing start leaves the previous state in place.
                        CaptureHandler.Start();
                        SetEncoderState(EncoderState.Running);
                        System.Diagnostics.Debug.WriteLine("StartEncode done.");
                        break;
                    case EncoderState.Paused:
                        CaptureHandler.Resume();
                        SetEncoderState(EncoderState.Running);
                        System.Diagnostics.Debug.WriteLine("ResumeEncode done.");
                        break;
                    default:
                        // This exception is caught just below and wrapped like any handler
                        // failure, so callers always receive a CaptureEncodeException with this as
                        // its inner exception.
                        throw new MediaFoundationException(AuthorMiddleRsc.INVALID_ENCODE_STATE);
                }
            }
            catch (Exception exception)
            {
                // The failure's message is formatted into the resource text, and the original
                // exception is kept as the inner one.
                throw new CaptureEncodeException(string.Format(AuthorMiddleRsc.MSG_EX_CAPTURE_ENCODE_START_NOCODE, exception.Message), exception);
            }
            finally
            {
                System.Diagnostics.Debug.WriteLine("StartEncode end.");
            }
        }

        /// <summary>
        /// エンコード停止
        /// </summary>
        public virtual void Stop()
        {
            try
            {
                // Stop is sent in every state, with no check. The state becomes Stopped only if
                // the handler call does not throw; a failure is ignored and leaves the old state.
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
            try
            {
                // With zero parts neither branch runs and nothing is written. With one part, the
                // part file is renamed to the output name. With two or more, the parts are merged
                // and then deleted.
                if (_partsOutputFileNameList.Count == 1)
                {
                    File.Move(_partsOutputFileNameList[0], _outputFileName);
                }
                else if(_partsOutputFileNameList.Count > 1)
                {
                    UnionWmvFile();
                    //一時ファイルの削除
                    foreach (string fname in _partsOutputFileNameList)
                    {
                        // Deletion ends at the first file that fails, because the catch below ends
                        // the whole method silently.
                        File.Delete(fname);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 取り込みエンコードの一時停止
        /// </summary>
        public virtual void Pause()
        {
            try
            {
                // Pause is sent without checking the current state. The state becomes Paused only
                // when the handler call succeeds, which sends the next Start into the Resume
                // branch.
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
            // Reports how many part file names the list holds; FileMarge uses this count to choose
            // between moving and merging.
            get { return _partsOutputFileNameList.Count; }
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
        /// 取り込みの Video Input を設定する
        /// </summary>
        /// <param name="videoDeviceName"></param>
        protected void SetVideoInput(string videoDeviceName)
        {
            if (string.IsNullOrEmpty(videoDeviceName))
            {
                throw new CaptureEncodeException(AuthorMiddleRsc.MSG_EX_CAPTURE_ENCODE_VIDEO_SOURCE_NULL);
            }

            bool _flag = false;

            // Names compare ordinally and case-insensitively, and the first matching device is
            // selected.
            foreach (Device device in DeviceHandler.GetCaptureDeviceList(DeviceType.Video))
            {
                if (device.szDeviceName.Equals(videoDeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    DeviceHandler.SetDevice(device);
                    _flag = true;
                    break;
                }
            }

            if (!_flag)
            {
                // With no match, the first video device is used instead. With no video devices at
                // all, the [0] index throws ArgumentOutOfRangeException.
                DeviceHandler.SetDevice(DeviceHandler.GetCaptureDeviceList(DeviceType.Video)[0]);
            }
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

            // One specific device name is searched in the video device list and every other name
            // in the audio list. If nothing matches, no audio device is set and no exception is
            // raised.
            foreach (Device device in DeviceHandler.GetCaptureDeviceList(audioDeviceName.Equals("Microsoft DV Camera and VCR", StringComparison.OrdinalIgnoreCase) ? DeviceType.Video : DeviceType.Audio))
            {
                if (device.szDeviceName.Equals(audioDeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    DeviceHandler.SetDevice(device);
                    break;
                }
            }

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
            // The camera encoder sends profile value 3 here; the screen encoder sends 2.
            CaptureHandler.SetInt64Property(PropertyType.Profile, 3);
            // Profile values are scaled before they reach the handler. With the fallback profile,
            // the video bitrate 1500000 becomes 1500000 × 1024 = 1,536,000,000, and the frame rate
            // 29970 becomes 29,970,000.
            CaptureHandler.SetInt64Property(PropertyType.VideoBitrate, (videoProfile.Bitrate * 1024));
            CaptureHandler.SetInt64Property(PropertyType.FrameRate, (videoProfile.FrameRate * 1000));
            CaptureHandler.SetInt64Property(PropertyType.FrameSize, videoProfile.GetFrameSize());
            CaptureHandler.SetInt64Property(PropertyType.AudioFormat, audioProfile.Codec);
            // The fallback audio bitrate 128000 becomes 131,072,000 by the same × 1024 step.
            // Channels and sample rate pass through unchanged.
            CaptureHandler.SetInt64Property(PropertyType.AudioBitrate, (audioProfile.Bitrate * 1024));
            CaptureHandler.SetInt64Property(PropertyType.NumberOfChannel, (audioProfile.Channels));
            CaptureHandler.SetInt64Property(PropertyType.SampleRate, audioProfile.SampleRate);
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
            // The path goes to the handler and is also kept in the field, because FileMarge uses
            // it as the move target and UnionWmvFile uses its directory.
            CaptureHandler.SetStringProperty(PropertyType.FileNameDefault, wmvfileName);
            _outputFileName = wmvfileName;

        }

        /// <summary>
        /// エンコード状態が変化したらイベント発行
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnEncoderStateChanged(EventArgs e)
        {
            if (EncoderStateChanged != null)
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
            // The field is set before the event fires, so handlers reading EncoderState see the
            // new value.
            _encoderState = state;
            OnEncoderStateChanged(new EventArgs());
        }
        /// <summary>
        /// WMVファイルを結合する
        /// </summary>
        private Boolean UnionWmvFile()
        {
            // One source object of each kind is reused. Only filePath changes per part, while
            // start time and duration stay 0.
            AudioSource audioSource = new AudioSource()
            {
                filePath = string.Empty,
                startTime = 0,
                duration = 0
            };
            VideoSource videoSource = new VideoSource()
            {
                filePath = string.Empty,
                startTime = 0,
                duration = 0,
                frameColor = string.Empty
            };

            FileMergeHandler.CreateSession();
            try
            {
                // Before merging, the handler's default file name is pointed at the output file's
                // directory; for C:\out\a.wmv this is C:\out.
                CaptureHandler.SetStringProperty(PropertyType.FileNameDefault, Path.GetDirectoryName(_outputFileName));
                // Each part is appended as both a video and an audio source in list order, so the
                // merged result follows the order of names in the list.
                for (int i = 0; i < _partsOutputFileNameList.Count; i++ )
                {
                    videoSource.filePath = _partsOutputFileNameList[i];
                    FileMergeHandler.AppendVideoSource(videoSource);
                    audioSource.filePath = _partsOutputFileNameList[i];
                    FileMergeHandler.AppendAudioSource(audioSource);
                }

                FileMergeHandler.Concatenate();
                return true;
            }
            catch
            {
                // Any failure while appending or concatenating becomes a false result instead of
                // an exception.
                return false;
            }
            finally
            {
                // The finally block closes the merge session and uninitializes COM on success and
                // on failure alike.
                FileMergeHandler.CloseSession();
                CaptureHandler.CoUninitialize();
            }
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
            // A null Profile after loading means the named profile was not read, so fixed defaults
            // are used. FrameWidth, FrameHeight and BitsPerSample are then left as the new objects
            // hold them.
            if (captureEncodeProfileManager.Profile == null)
            {
                videoProfile.Bitrate = 1500000;
                videoProfile.FrameRate = 29970;
                audioProfile.Codec = 1;
                audioProfile.Bitrate = 128000;
                audioProfile.Channels = 2;
                audioProfile.SampleRate = 44100;
                return;
            }
            videoProfile.Bitrate = captureEncodeProfileManager.Profile.VideoBitrate;
            videoProfile.FrameRate = captureEncodeProfileManager.Profile.Framerate;
            videoProfile.FrameWidth = captureEncodeProfileManager.Profile.FrameWidth;
            videoProfile.FrameHeight = captureEncodeProfileManager.Profile.FrameHeight;
            // The audio codec is fixed at 1 whether or not a profile was loaded; only bitrate,
            // channels, bits per sample and sample rate come from the profile.
            audioProfile.Codec = 1;
            audioProfile.Bitrate = captureEncodeProfileManager.Profile.AudioBitrate;
            audioProfile.Channels = captureEncodeProfileManager.Profile.AudioChannel;
            audioProfile.BitsPerSample = captureEncodeProfileManager.Profile.AudioBitsPerSample;
            audioProfile.SampleRate = captureEncodeProfileManager.Profile.AudioSampleRate;
        }
    }
}
