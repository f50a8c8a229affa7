/*
 * Plain data holder for one capture image: an ID, a title, a file ID, the Url of the full-size
 * file, and a path plus a width and height for each of three sizes (full, medium and small). Every
 * property reads or writes its field directly with no validation, so after the parameterless
 * constructor all values are null or zero until callers fill them in. Nothing in the class links
 * the three sizes together; keeping each path matched to its own width and height is up to the
 * code that sets them.
 */
namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     キャプチャ情報を保持します。
    /// </summary>
    public class CaptureInfo
    {
        #region メンバー

        /// <summary>
        /// Zero until CaptureId is assigned; nothing here makes IDs unique.
        /// </summary>
        int _captureId;                     // キャプチャID
        string _fileId;                     // ファイルID
        string _fullSizeFilePath;           // フルサイズファイルへのパス
        /// <summary>
        /// Widths and heights are independent ints with no range check, so zero or negative sizes
        /// are stored as given.
        /// </summary>
        int _fullsizeHeight;                // フルサイズ縦サイズ
        int _fullsizeWidth;                 // フルサイズ横サイズ
        /// <summary>
        /// The medium size has its own path and dimensions, set separately from the full-size
        /// values; no scaling between sizes is computed here.
        /// </summary>
        string _mediumSizeFilePath;         // ミディアムサイズファイルへのパス
        int _mediumsizeHeight;              // ミディアムサイズ縦サイズ
        int _mediumsizeWidth;               // ミディアムサイズ横サイズ
        string _smallSizeFilePath;          // スモールサイズファイルへのパス
        int _smallsizeHeight;               // スモール縦サイズ
        int _smallsizeWidth;                // スモール横サイズ
        string _title;                      // キャプチャタイトル

        /// <summary>
        /// Kept apart from the full-size file path; setting one does not update the other.
        /// </summary>
        string _url;                        // フルサイズファイルのUrl

        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        public CaptureInfo()
        {
        }

        #region プロパティ

        /// <summary>
        ///     このプロパティを取得、設定します：フルサイズファイルのUrl
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：キャプチャID
        /// </summary>
        public int CaptureId
        {
            get { return _captureId; }
            set { _captureId = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：タイトル
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ファイルID
        /// </summary>
        public string FileId
        {
            get { return _fileId; }
            set{ _fileId = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：フルサイズ横サイズ
        /// </summary>
        public int FullsizeWidth
        {
            get { return _fullsizeWidth; }
            set { _fullsizeWidth = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：フルサイズ縦サイズ
        /// </summary>
        public int FullsizeHeight
        {
            get { return _fullsizeHeight; }
            set { _fullsizeHeight = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ミディアムサイズ横サイズ
        /// </summary>
        public int MediumsizeWidth
        {
            get { return _mediumsizeWidth; }
            set { _mediumsizeWidth = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ミディアムサイズ縦サイズ
        /// </summary>
        public int MediumsizeHeight
        {
            get { return _mediumsizeHeight; }
            set { _mediumsizeHeight = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：スモールサイズ横サイズ
        /// </summary>
        public int SmallsizeWidth
        {
            get { return _smallsizeWidth; }
            set { _smallsizeWidth = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：スモールサイズ縦サイズ
        /// </summary>
        public int SmallsizeHeight
        {
            get { return _smallsizeHeight; }
            set { _smallsizeHeight = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：フルサイズ画像保存フォルダパス
        /// </summary>
        public string FullSizeFilePath
        {
            // Returned exactly as set; no existence check or path combining happens here.
            get { return _fullSizeFilePath; }
            set { _fullSizeFilePath = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ミディアムサイズ画像保存フォルダパス
        /// </summary>
        public string MediumSizeFilePath
        {
            get { return _mediumSizeFilePath; }
            set { _mediumSizeFilePath = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：スモールサイズ画像保存フォルダパス
        /// </summary>
        public string SmallSizeFilePath
        {
            get { return _smallSizeFilePath; }
            set { _smallSizeFilePath = value; }
        }
        #endregion
    }
}
