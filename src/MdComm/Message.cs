/*
 * Singleton that turns a capture-engine error code into a Japanese message for the user. One code
 * gets a microphone-specific text and all other codes get a generic text; both are followed by the
 * code in hex.
 */
namespace MdComm.Resource.StringResource
{
    /// <summary>
    /// キャプチャエンジンのエラーコードからメッセージを作成します。
    /// </summary>
    public class Message
    {
        /// <summary>マイクが使用できなくなったときのエラーコード</summary>
        private const int MICROPHONE_INVALIDATED = unchecked((int)0xC00D4E86);

        private static readonly Message instance = new Message();

        private Message()
        {
        }

        public static Message Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// エラーコードのメッセージを作成します。
        /// </summary>
        public string CreateMessage(int errorCode)
        {
            string text = errorCode == MICROPHONE_INVALIDATED
                ? "マイクが使用できなくなりました。接続を確認してください。"
                : "キャプチャ中にエラーが発生しました。";
            // X8 prints the int's two's-complement bits, so a negative code such as -1 appears as
            // 0xFFFFFFFF.
            return string.Format("{0} (エラーコード: 0x{1:X8})", text, errorCode);
        }
    }
}
