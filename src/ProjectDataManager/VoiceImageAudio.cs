/*
 * Describes one recorded audio file for a voice image. The file ID and path are fixed at
 * construction, while the MIME type, codec, bit rate, channel count, duration and a file-name
 * prefix and suffix are set later. FileName is built from prefix, file ID and suffix on every
 * read, so it follows any later change to Prefix or Suffix. FilePath is stored separately and is
 * never rebuilt from FileName.
 */
namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     ボイスイメージ情報を保持します。
    /// </summary>
    public class VoiceImageAudio
    {
        #region メンバー

        /// <summary>
        /// Held as a string rather than a number, so no unit or format is enforced here.
        /// </summary>
        string _bitRate;                    // ビットレート
        int _channels;                      // チャンネル数
        string _codec;                      // コーデック
        /// <summary>
        /// Set through Duration and 0 until assigned; no unit is enforced here.
        /// </summary>
        long _duration;                     // 録音時間
        string _fileId;                     // ファイルID
        string _filePath;                   // ファイルパス
        string _mimeType;                   // mime-type
        string _prefix;                     // プレフィクス
        string _suffix;                     // サフィックス

        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="fileId">ファイルID</param>
        /// <param name="filePath">ファイルパス</param>
        public VoiceImageAudio(string fileId, string filePath)
        {
            // These are the only two values that are read-only afterwards.
            _fileId = fileId;
            _filePath = filePath;
        }

        #region プロパティ
        /// <summary>
        ///     このプロパティを取得、設定します：mime-type
        /// </summary>
        public string MimeType
        {
            get { return _mimeType; }
            set { _mimeType = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：プレフィクス
        ///     （ファイル名の先頭に付加される文字列）
        /// </summary>
        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：サフィックス
        ///     （ファイル名の末尾に付加される文字列）
        /// </summary>
        public string Suffix
        {
            get { return _suffix; }
            set { _suffix = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ビットレート
        /// </summary>
        public string BitRate
        {
            get { return _bitRate; }
            set { _bitRate = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：チャンネル数
        /// </summary>
        public int Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：コーデック
        /// </summary>
        public string Codec
        {
            get { return _codec; }
            set { _codec = value; }
        }

        /// <summary>
        ///     このプロパティを取得します：ファイルID
        /// </summary>
        public string FileId
        {
            get { return _fileId; }
        }

        /// <summary>
        ///     このプロパティを取得します：プレフィクス＋ファイルID＋サフィックス
        /// </summary>
        public string FileName
        {
            // Plain concatenation in which a null part counts as empty: prefix "v_", ID "123" and
            // suffix ".wav" give "v_123.wav", and with no prefix or suffix set the result is just
            // the file ID.
            get { return _prefix + _fileId + _suffix; }
        }
        /// <summary>
        ///     このプロパティを取得します：ファイルパス
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
        }
        /// <summary>
        ///     このプロパティを取得、設定します：録音時間
        /// </summary>
        public long Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        #endregion
    }
}
