/*
 * Its constructor builds a camera capture encoder that is ready to start. It initializes COM and
 * the capture handler and registers the error callback. It then selects the video and audio
 * devices, loads the profile and sets the output file, in that order, disposing and rethrowing if
 * any step fails.
 */
using System;
using MdComm.Resource.StringResource;
using TalviTec.MediaDEPO.Author.DafConvert;
using TalviTec.MediaDEPO.Author.DafConvert.MediaFoundation.Common;

namespace TalviTec.MediaDEPO.Author.Encode
{
    /// <summary>
    /// 取り込みエンコードのクラス
    /// </summary>
    public class CaptureEncoder : AbstractCaptureEncoder
    {
        /// <summary>
        /// コールバック処理
        /// </summary>
        /// <param name="eventCode"></param>
        /// <param name="errorCode"></param>
        public static void OnCallBack(EventCode eventCode, int errorCode)
        {
            // Handler errors are turned into a thrown MediaFoundationException rather than an
            // Error event, and the message comes from the error code.
            throw new MediaFoundationException(Message.Instance.CreateMessage(errorCode));
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="videoDevice"></param>
        /// <param name="audioDevice"></param>
        /// <param name="profile"></param>
        /// <param name="outputFile"></param>
        public CaptureEncoder(string videoDevice, string audioDevice, string profile, string outputFile)
        {
            System.Diagnostics.Debug.WriteLine("CaptureEncoder start.");
            try
            {
                // COMライブラリと、ビデオキャプチャデバイスを初期化します。
                CaptureHandler.CoInitialize(IntPtr.Zero);
                // Init follows CoInitialize and comes before the callback and every device or
                // property call, since those all act on the initialized handler.
                CaptureHandler.Init();
                CaptureHandler.SetCallBack(OnCallBack);

                // 取り込みデバイスの設定
                SetVideoInput(videoDevice);
                SetAudioInput(audioDevice);

                //設定ファイルからプロファイル設定読み込み
                SetProfile(profile);

                // 編集後ファイルの設定
                // 初回ファイル設定を行う
                SetFile(outputFile);
                System.Diagnostics.Debug.WriteLine("base.SetFile");
            }
            catch
            {
                //落ちた場合は一度dispose()を呼ぶ
                this.Dispose();
                System.Diagnostics.Debug.WriteLine("CaptureEncoder end.");
                // This rethrows the original exception with its stack trace after Dispose has run
                // Stop, Shutdown and CoUninitialize on the partial setup.
                throw;
            }
        }
    }
}
