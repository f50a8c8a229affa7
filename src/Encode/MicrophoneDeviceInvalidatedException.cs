namespace TalviTec.MediaDEPO.Author.Encode
{
    /// <summary>
    /// マイク(利用しているオーディオデバイス)が抜けた時の例外
    /// </summary>
    public class MicrophoneDeviceInvalidatedException : CaptureEncodeException
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">イベントメッセージ</param>
        public MicrophoneDeviceInvalidatedException(string message) : base(message)
        {
        }
    }

}
