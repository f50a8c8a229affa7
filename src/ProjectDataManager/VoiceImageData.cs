/*
 * Holds a voice-with-images project: captured images (CaptureInfo), a time-ordered list of
 * commands that switch the shown image or overlay tag text, and per-page pointer tracks
 * (VoiceImageItem) tied to the page switch commands. Load reads captureInfo.xml through
 * ParseCaptureInfo and then the playlist XML through Parse, which rebuilds commands, playlist
 * items and any captures not yet loaded; Save writes both files back through ToXml and
 * XmlSerializer. Editing methods keep _captureCommandList sorted by StartPosition, move tags and
 * pointer tracks with their page, raise the matching event and call SetDirty. Image import runs on
 * a BeginInvoke worker, with _usingAsync allowing one at a time, and rebuilds the capture list
 * from captureDictionary in id order.
 */
namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Serialization;
    using TalviTec.MediaDEPO.Author.Ui.Logics;
    using TalviTec.MediaDEPO.Framework;
    using TalviTec.MediaDEPO.Server;
    using ProjectDataManager;

    /// <summary>
    /// ボイス付き画像クラス
    /// </summary>
    public class VoiceImageData : DataManagerBase, IXmlString
    {
        #region 定数定義

        /// <summary>ページタイトルの最大文字数</summary>
        private const int PAGE_TITLE_MAX_LENGTH = 127;

        /// <summary>最大キャプチャコマンド個数</summary>
        private const int MAX_CAPTURE_COMMAND_COUNT = 500;

        #endregion

        #region プライベート変数宣言

        /// <summary>キャプチャ操作リスト</summary>
        private List<ICaptureCommand> _captureCommandList;

        /// <summary>キャプチャ情報リスト</summary>
        private List<CaptureInfo> _captureList;

        /// <summary>フルサイズ画像のmimetype</summary>
        private string _fullSizeMimeType;

        /// <summary>フルサイズ画像のファイル名（prefix）</summary>
        private string _fullSizePrefix;

        /// <summary>フルサイズ画像のファイル名（suffix）</summary>
        private string _fullSizeSuffix;

        /// <summary>中サイズ画像のmimetype</summary>
        private string _mediumSizeMimeType;

        /// <summary>中サイズ画像のファイル名（prefix）</summary>
        private string _mediumSizePrefix;

        /// <summary>中サイズ画像のファイル名（suffix）</summary>
        private string _mediumSizeSuffix;

        /// <summary>次のキャプチャコマンドID</summary>
        private int _nextCommandId;

        /// <summary>次のキャプチャID</summary>
        private int _nextCaptureId;

        /// <summary>キャプチャ実行リスト</summary>
        private List<VoiceImageItem> _playList;

        /// <summary>再生リスト時間</summary>
        private long _playListDuration;

        /// <summary>小サイズ画像のmimetype</summary>
        private string _smallSizeMimeType;

        /// <summary>小サイズ画像のファイル名（prefix）</summary>
        private string _smallSizePrefix;

        /// <summary>小サイズ画像のファイル名（suffix）</summary>
        private string _smallSizeSuffix;

        /// <summary>非同期実行の同時処理数カウント</summary>
        private int _usingAsync;

        /// <summary>ボイス付き画像の音声情報</summary>
        private VoiceImageAudio _voiceImageAudio;

        /// <summary>キャプチャIDでソートされたキャプチャ情報</summary>
        private SortedDictionary<int, CaptureInfo> captureDictionary;

        /// <summary>簡単キャプチャ画像フォルダの小文字Path</summary>
        private string easyCaptureFolderLowerPath;

        /// <summary>音声ファイルパス</summary>
        private string soundFilePath;

        /// <summary>フォルダの小文字Path</summary>
        private string folderLowerPath;

        #endregion
        #region プロパティ

        /// <summary>
        /// ボイス付き画像の音声情報を取得する。
        /// </summary>
        public VoiceImageAudio VoiceImageAudio
        {
            get
            {
                // Null until Parse has read a voice element; ToXml reads the members of this
                // object, so it needs Parse to have run first.
                return _voiceImageAudio;
            }
        }

        /// <summary>
        /// FullSizeのMIMETypeを取得する
        /// </summary>
        public string FullSizeMimeType
        {
            get
            {
                // This and the other eight format values below are set only by Parse, from the
                // image element inside filespec; CaptureImageImport builds new file names from the
                // prefix and suffix pairs, and ToXml writes all nine back.
                return _fullSizeMimeType;
            }
        }

        /// <summary>
        /// FullSizeの接頭辞を取得する
        /// </summary>
        public string FullSizePrefix
        {
            get
            {
                return _fullSizePrefix;
            }
        }

        /// <summary>
        /// FullSizeの接尾辞を取得する
        /// </summary>
        public string FullSizeSuffix
        {
            get
            {
                return _fullSizeSuffix;
            }
        }

        /// <summary>
        /// MediumSizeのMIMETypeを取得する
        /// </summary>
        public string MediumSizeMimeType
        {
            get
            {
                return _mediumSizeMimeType;
            }
        }

        /// <summary>
        /// MediumSizeの接頭辞を取得する
        /// </summary>
        public string MediumSizePrefix
        {
            get
            {
                return _mediumSizePrefix;
            }
        }

        /// <summary>
        /// MediumSizeの接尾辞を取得する
        /// </summary>
        public string MediumSizeSuffix
        {
            get
            {
                return _mediumSizeSuffix;
            }
        }

        /// <summary>
        /// SmallSizeのMIMETypeを取得する
        /// </summary>
        public string SmallSizeMimeType
        {
            get
            {
                return _smallSizeMimeType;
            }
        }

        /// <summary>
        /// SmallSizeの接頭辞を取得する
        /// </summary>
        public string SmallSizePrefix
        {
            get
            {
                return _smallSizePrefix;
            }
        }

        /// <summary>
        /// SmallSizeの接尾辞を取得する
        /// </summary>
        public string SmallSizeSuffix
        {
            get
            {
                return _smallSizeSuffix;
            }
        }

        /// <summary>
        /// ボイス付き画像の再生時間を取得、設定する
        /// </summary>
        public long PlayListDuration
        {
            get
            {
                return _playListDuration;
            }

            // Parse sets this from the playlist's duration attribute and ToXml writes it back; the
            // setter neither calls SetDirty nor refits command ends, which
            // ResetCaptureCommandDuration does when handed the value.
            set
            {
                _playListDuration = value;
            }
        }

        /// <summary>
        /// ボイス付き画像の次キャプチャコマンドIDを取得する
        /// </summary>
        public int NextCommandId
        {
            get
            {
                // Advances by one for every command Parse builds and on each AddCaptureCommand
                // call, and UndoCaptureCommand restores it from a snapshot.
                return _nextCommandId;
            }
        }

        /// <summary>
        /// キャプチャ情報の個数を取得する
        /// </summary>
        public int CaptureInfoCount
        {
            get
            {
                int count = 0;
                if (_captureList != null)
                {
                    count = _captureList.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// キャプチャ情報リスト
        /// </summary>
        public List<CaptureInfo> CaptureInfoList
        {
            get
            {
                // Hands out the stored list itself, not a copy, so changes made through it raise
                // no events and skip SetDirty; GetCaptureInfoList returns copies instead.
                return _captureList;
            }
        }

        /// <summary>
        /// VoiceImageの個数を取得する
        /// </summary>
        public int PlayListCount
        {
            get
            {
                int count = 0;
                if (_playList != null)
                {
                    count = _playList.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// キャプチャー操作の個数を取得する
        /// </summary>
        public int CaptureCommandCount
        {
            get
            {
                int count = 0;
                if (_captureCommandList != null)
                {
                    count = _captureCommandList.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// 切替コマンド数を取得する
        /// </summary>
        public int CaptureChangeCommandCount
        {
            get
            {
                // Counted on the copies from GetCaptureCommandList, which yields nothing while
                // there are no capture infos, so this reads 0 then even when page switches are
                // stored; for example 3 switches and 0 captures give 0.
                return GetCaptureCommandList(CaptureCommandType.Capture).Count;
            }
        }

        /// <summary>
        /// タグコマンド数を取得する
        /// </summary>
        public int TagCommandCount
        {
            get
            {
                // Same rule as the switch count: 0 whenever the capture list is empty, whatever
                // tags are stored.
                return GetCaptureCommandList(CaptureCommandType.Tag).Count;
            }
        }

        /// <summary>
        /// Playリストを取得するプロパティ
        /// </summary>
        public List<VoiceImageItem> PlayList
        {
            get
            {
                // Also the live list; each item's ReferenceCommandId names the page switch command
                // whose pointer track it holds.
                return _playList;
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VoiceImageData()
        {
            // The playlist XML path and the image folder are resource paths relative to the
            // project folder; Load, Save and CaptureImageImport combine them with the project
            // path.
            xmlLowerPath = AuthorMiddleRsc.EASY_CAPTURE_XML_LOWER_PATH;
            folderLowerPath = AuthorMiddleRsc.EASY_CAPTURE_FOLDER_LOWER_PATH;
            captureDictionary = new SortedDictionary<int, CaptureInfo>();
            // Command ids start at 1, while _nextCaptureId keeps its default of 0 here and is
            // raised only by Load and Parse from the ids already in use.
            _nextCommandId = 1;
            _playList = new List<VoiceImageItem>();
            _captureList = new List<CaptureInfo>();
            _captureCommandList = new List<ICaptureCommand>();

            option = this;
        }

        #endregion

        #region イベント

        /// <summary>
        /// スライド情報の変更通知ハンドラ
        /// </summary>
        public event CaptureUpdatedEventHandler CaptureUpdated;

        /// <summary>
        /// キャプチャ操作の変更通知ハンドラ
        /// </summary>
        public event CaptureCommandUpdatedEventHandler CaptureCommandUpdated;

        /// <summary>
        /// キャプチャ操作消去通知ハンドラ
        /// </summary>
        public event EventHandler CaptureCommandRemoved;

        /// <summary>
        /// キャプチャ操作クリア通知ハンドラ
        /// </summary>
        public event EventHandler CaptureCommandCleared;

        /// <summary>
        /// キャプチャ操作チェック通知ハンドラ
        /// </summary>
        public event CaptureCommandsUpdatedEventHandler CaptureCommandsUpdated;

        /// <summary>
        /// スライド画像インポート終了通知ハンドラ
        /// </summary>
        public event AsyncCompletedEventHandler CaptureImageImportCompleted;

        /// <summary>
        /// キャプチャ画像情報削除通知ハンドラ
        /// </summary>
        public event CaptureImageRemovedEventHandler CaptureImageRemoved;

        /// <summary>
        /// キャプチャ画像情報の変更通知ハンドラ
        /// </summary>
        public event CaptureImageImportProgressChangedEventHandler CaptureImageImportProgressChanged;

        /// <summary>
        /// キャプチャ画像インポート通知ハンドラ
        /// </summary>
        public event AsyncCompletedEventHandler CaptureImageImported;

        #endregion

        #region イベントの呼出し

        /// <summary>
        /// スライド情報の変更通知イベント呼出し
        /// </summary>
        /// <param name="captureInfo">キャプチャ情報</param>
        private void OnCaptureUpdated(CaptureInfo captureInfo)
        {
            // Raised synchronously on the caller's thread, with the same CaptureInfo instance that
            // UpdateCaptureInfo has just stored in the list.
            if (this.CaptureUpdated != null)
            {
                this.CaptureUpdated(this, new CaptureUpdatedEventArgs(captureInfo));
            }
        }

        /// <summary>
        /// キャプチャ操作の変更通知イベント呼出し
        /// </summary>
        /// <param name="captureCommand">キャプチャ操作</param>
        private void OnCaptureCommandUpdated(ICaptureCommand captureCommand)
        {
            if (this.CaptureCommandUpdated != null)
            {
                this.CaptureCommandUpdated(this, new CaptureCommandUpdatedEventArgs(captureCommand));
            }
        }

        /// <summary>
        /// キャプチャ操作消去通知イベント呼出し
        /// </summary>
        private void OnCaptureCommandRemoved()
        {
            if (this.CaptureCommandRemoved != null)
            {
                // Passes null as the event arguments, so handlers must not read them;
                // RemoveCaptureCommand, DeleteCaptureCommand and, through it, RemoveCaptureImage
                // raise this.
                this.CaptureCommandRemoved(this, null);
            }
        }

        /// <summary>
        /// キャプチャ操作クリア通知イベント呼出し
        /// </summary>
        private void OnCaptureCommandCleared()
        {
            if (this.CaptureCommandCleared != null)
            {
                this.CaptureCommandCleared(this, null);
            }
        }

        /// <summary>
        /// スライド画像インポート終了通知イベント呼出し
        /// </summary>
        private void OnCaptureImageImported()
        {
            if (this.CaptureImageImported != null)
            {
                // Raised by CaptureImageImportCallback right after CaptureImageImportCompleted, on
                // the same worker thread that ran the callback, and also with null arguments.
                this.CaptureImageImported(this, null);
            }
        }

        /// <summary>
        /// スライド情報削除通知イベント呼出し
        /// </summary>
        /// <param name="info">削除されたスライド情報</param>
        private void OnCaptureImageRemove(CaptureInfo info)
        {
            if (this.CaptureImageRemoved != null)
            {
                // info may be null when RemoveCaptureImage is given an id that is not in the list,
                // because GetCaptureInfo returns null then.
                this.CaptureImageRemoved(this, new CaptureImageRemovedEventArgs(info));
            }
        }

        /// <summary>
        /// キャプチャ操作チェック通知イベント呼出し
        /// </summary>
        /// <param name="captureCommandList">キャプチャ操作リスト</param>
        private void OnCaptureCommandUpdated(List<ICaptureCommand> captureCommandList)
        {
            if (this.CaptureCommandsUpdated != null)
            {
                // UpdateCaptureCommands and UndoCaptureCommand pass the stored list itself, so
                // handlers see the live commands rather than a snapshot.
                this.CaptureCommandsUpdated(this, new CaptureCommandsUpdatedEventArgs(captureCommandList));
            }
        }

        #endregion

        #region パブリック メソッド

        /// <summary>
        /// データを保存します。
        /// </summary>
        public override void Save()
        {
            // Save needs the project path that Load sets; calling it earlier throws before any
            // file is touched.
            if (this.projectPath == null)
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
            }

            this.PreSave();

            // The playlist XML is written only when the playlist has items, and an earlier one is
            // removed when it has none. captureInfo.xml is always written.
            if (PlayList != null && PlayList.Count > 0)
            {
                try
                {
                    string resourceXml = this.ToXml();

                    // The playlist XML's directory is created when absent so the StreamWriter
                    // below can open the file.
                    string path = Path.Combine(projectPath, xmlLowerPath);
                    if (!Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                    }

                    // Written as UTF-16 (Encoding.Unicode), replacing any earlier file; Load reads
                    // it back with the same encoding, so the two must change together.
                    using (StreamWriter sw = new StreamWriter(path, false, Encoding.Unicode))
                    {
                        sw.Write(resourceXml);
                        sw.Close();
                    }

                    this.fileExists = true;
                }
                catch (Exception ex)
                {
                    throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
                }
            }
            else if (File.Exists(Path.Combine(projectPath, xmlLowerPath)))
            {
                // An empty playlist leaves no playlist XML behind, so a later Load takes the
                // branch that reads captures only.
                File.Delete(Path.Combine(projectPath, xmlLowerPath));
                this.fileExists = false;
            }

            // captureInfo.xml is written in full on every save, and FileMode.Create truncates an
            // earlier file; its folder inside the project must already exist, as nothing here
            // creates it.
            string _captureInfoPath = Path.Combine(projectPath, "project\\captureInfo.xml");

            XmlSerializer formatter = new XmlSerializer(typeof(List<CaptureInfo>));

            FileStream fileStreamCaptureList = new FileStream(_captureInfoPath, FileMode.Create);
            try
            {
                // The list is stored with the file paths it holds; on load ParseCaptureInfo keeps
                // only their file names and rebases them on the current project's document folder.
                formatter.Serialize(fileStreamCaptureList, this._captureList);
            }
            catch (Exception ex)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
            }
            finally
            {
                fileStreamCaptureList.Close();
            }

            // Reached only when both writes succeed; a failure above throws first, so
            // SetDirty(false) is not called.
            this.SetDirty(false);
        }

        /// <summary>
        /// ボイス付き画像のデータを読み込みます。
        /// </summary>
        /// <param name="projectPath">プロジェクトへのパス</param>
        public override void Load(string projectPath)
        {
            // Both paths below are set before ParseCaptureInfo and Parse run, because both methods
            // build file paths from easyCaptureFolderLowerPath and Parse checks whether
            // soundFilePath exists.
            string path = Path.Combine(projectPath, xmlLowerPath);
            this.easyCaptureFolderLowerPath = Path.Combine(projectPath, AuthorMiddleRsc.DOC_FOLDER_LOWER_PATH);
            this.soundFilePath = Path.Combine(projectPath, "wmv\\sound.mp4");

            // A project without the XML file still records its path, so Save can run later and
            // create the file. Its captures, which Save keeps in captureInfo.xml, are read all the same.
            if (!File.Exists(path))
            {
                this.fileExists = false;
                this.projectPath = projectPath;
                this.ParseCaptureInfo(projectPath);
                foreach (CaptureInfo info in this._captureList)
                {
                    // SortedDictionary.Add throws on a repeated key, so captureInfo.xml must hold
                    // unique CaptureIds. _nextCaptureId ends one past the largest id, for example
                    // 8 for ids 2, 5 and 7.
                    this.captureDictionary.Add(info.CaptureId, info);
                    this._nextCaptureId = Math.Max(this._nextCaptureId, info.CaptureId + 1);
                }
                return;
            }

            string resourceXml;
            try
            {
                // Read with Encoding.Unicode to match Save; read errors surface as
                // MdSystemException, while parse errors below surface as MdApplicationException.
                using (StreamReader sr = new StreamReader(path, Encoding.Unicode))
                {
                    resourceXml = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
            }

            XmlDocument doc = new XmlDocument();
            // A null XmlResolver keeps LoadXml from resolving external DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                // LoadXml here only checks that the text is well-formed; Parse loads it again
                // itself. ParseCaptureInfo must run first, because Parse matches playlist items to
                // loaded captures by FileId and numbers new captures after the largest loaded id.
                doc.LoadXml(resourceXml);
                this.ParseCaptureInfo(projectPath);
                this.Parse(resourceXml);
            }
            catch (Exception ex)
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
            }

            // projectPath and fileExists change only after parsing succeeds, so a failed load
            // leaves them as they were.
            this.projectPath = projectPath;
            this.fileExists = true;

            foreach (var _captureInfo in this._captureList)
            {
                // Registers every capture, including those Parse added for playlist items missing
                // from captureInfo.xml; the dictionary is not cleared first, so an id already
                // present throws here.
                this.captureDictionary.Add(_captureInfo.CaptureId, _captureInfo);
            }
        }

        /// <summary>
        /// XML文字列を作成する。
        /// </summary>
        /// <returns>XML文字列</returns>
        public string ToXml()
        {
            // Builds the playlist XML: a content root holding filespec, with the audio and the
            // three image formats, and playlist, with one item per page switch in stored order
            // carrying its image sizes, pointer track and tags.
            string strXml = null;
            StringWriter sw = new StringWriter();
            XmlDocument doc = new XmlDocument();

            try
            {
                // タグメソッド
                //// AddChild(doc, 親ノード, "タグ名", innerText);
                // 属性メソッド
                //// AddAttribute(doc, 属性を付加するノード, "属性名", "値");
                XmlElement root = this.AddChild(doc, doc, "content");

                    XmlElement filespec = this.AddChild(doc, root, "filespec");

                        XmlElement voice = this.AddChild(doc, filespec, "voice");
                        // _voiceImageAudio must already be set, which only Parse does, so ToXml
                        // relies on a prior Load of a playlist XML with a voice element.
                        this.AddAttribute(doc, voice, "mimetype", this._voiceImageAudio.MimeType);
                        this.AddAttribute(doc, voice, "prefix", this._voiceImageAudio.Prefix);
                        this.AddAttribute(doc, voice, "suffix", this._voiceImageAudio.Suffix);
                        this.AddAttribute(doc, voice, "bitrate", this._voiceImageAudio.BitRate);
                        this.AddAttribute(doc, voice, "channels", this._voiceImageAudio.Channels.ToString());
                        this.AddAttribute(doc, voice, "codec", this._voiceImageAudio.Codec);
                        this.AddAttribute(doc, voice, "fileID", this._voiceImageAudio.FileId);

                        XmlElement image = this.AddChild(doc, filespec, "image");

                            XmlElement fullsize = this.AddChild(doc, image, "fullsize");
                            this.AddAttribute(doc, fullsize, "mimetype", this.FullSizeMimeType);
                            this.AddAttribute(doc, fullsize, "prefix", this.FullSizePrefix);
                            this.AddAttribute(doc, fullsize, "suffix", this.FullSizeSuffix);

                            XmlElement mediumsize = this.AddChild(doc, image, "mediumsize");
                            this.AddAttribute(doc, mediumsize, "mimetype", this.MediumSizeMimeType);
                            this.AddAttribute(doc, mediumsize, "prefix", this.MediumSizePrefix);
                            this.AddAttribute(doc, mediumsize, "suffix", this.MediumSizeSuffix);

                            XmlElement smallsize = this.AddChild(doc, image, "smallsize");
                            this.AddAttribute(doc, smallsize, "mimetype", this.SmallSizeMimeType);
                            this.AddAttribute(doc, smallsize, "prefix", this.SmallSizePrefix);
                            this.AddAttribute(doc, smallsize, "suffix", this.SmallSizeSuffix);

                XmlElement playList = this.AddChild(doc, root, "playlist");

                // Written from PlayListDuration; Parse reads it back and hands it to
                // ResetCaptureCommandDuration as the end of the last page.
                this.AddAttribute(doc, playList, "duration", this.PlayListDuration.ToString());

                // order is 1-based and follows the command list, which is kept sorted by
                // StartPosition, so order 1 is the earliest page switch.
                int i = 1;

                foreach (CaptureCommand capCommand in this.GetCaptureCommandList(CaptureCommandType.Capture))
                {
                    // GetCaptureInfo returns a copy, or null when no capture has that id; Title is
                    // read from it next, so every page switch must point to an existing capture.
                    CaptureInfo captInfo = this.GetCaptureInfo(capCommand.ReferenceCaptureId);

                    XmlElement item = this.AddChild(doc, playList, "item");
                    this.AddAttribute(doc, item, "order", i.ToString());
                    // Parse rebuilds the start of each page by adding up the earlier items' values
                    // in turn, so both these durations and their order decide the reloaded
                    // timeline.
                    this.AddAttribute(doc, item, "duration", capCommand.Duration.ToString());
                    this.AddAttribute(doc, item, "title", captInfo.Title);
                    // fileID ties the item to its image files (prefix + fileID + suffix) and, on
                    // reload, to the CaptureInfo with the same FileId.
                    this.AddAttribute(doc, item, "fileID", captInfo.FileId);

                    XmlElement capInfo = this.AddChild(doc, item, "image");

                    XmlElement capFullsize = this.AddChild(doc, capInfo, "fullsize");
                    this.AddAttribute(doc, capFullsize, "width", captInfo.FullsizeWidth.ToString());
                    this.AddAttribute(doc, capFullsize, "height", captInfo.FullsizeHeight.ToString());

                    XmlElement capMediumsize = this.AddChild(doc, capInfo, "mediumsize");
                    this.AddAttribute(doc, capMediumsize, "width", captInfo.MediumsizeWidth.ToString());
                    this.AddAttribute(doc, capMediumsize, "height", captInfo.MediumsizeHeight.ToString());

                    XmlElement capSmallsize = this.AddChild(doc, capInfo, "smallsize");
                    this.AddAttribute(doc, capSmallsize, "width", captInfo.SmallsizeWidth.ToString());
                    this.AddAttribute(doc, capSmallsize, "height", captInfo.SmallsizeHeight.ToString());
                    
                    // ポインタ情報
                    VoiceImageItem voiceImageItem = this.GetVoiceImageItem(capCommand.CommandId);
                    // Pages without a playlist item get no pointer element; pointer times are
                    // written as stored, relative to the page start.
                    if (voiceImageItem != null)
                    {
                        XmlElement pointerInfo = this.AddChild(doc, item, "pointer");
                        // bool.ToString writes True or False, which bool.Parse reads back in
                        // Parse.
                        this.AddAttribute(doc, pointerInfo, "visible", voiceImageItem.PointerVisible.ToString());
                        this.AddAttribute(doc, pointerInfo, "color", voiceImageItem.PointerColor);

                        foreach (VoiceImagePointer voiceImagePointer in voiceImageItem.VoiceImagePointerList)
                        {
                            XmlElement position = this.AddChild(doc, pointerInfo, "position");
                            this.AddAttribute(doc, position, "time", voiceImagePointer.Time.ToString());
                            this.AddAttribute(doc, position, "x", voiceImagePointer.X.ToString());
                            this.AddAttribute(doc, position, "y", voiceImagePointer.Y.ToString());
                            this.AddAttribute(doc, position, "status", voiceImagePointer.Status.ToString());
                        }
                    }

                    // タグ情報
                    List<ICaptureCommand> tagList = this.GetRelationTagCommand(capCommand.CommandId);
                    // GetRelationTagCommand never returns null, so every item gets a tag element,
                    // empty when the page has no tags.
                    if (tagList != null)
                    {
                        XmlElement tagInfo = this.AddChild(doc, item, "tag");
                        foreach (TagCommand tagCommand in tagList)
                        {
                            XmlElement tagInformation = this.AddChild(doc, tagInfo, "position");
                            // The Color text is written here, while Parse maps it to ColorType
                            // from three fixed strings, so a colour outside those reloads with
                            // ColorType as the constructor left it.
                            this.AddAttribute(doc, tagInformation, "color", tagCommand.Color);
                            this.AddAttribute(doc, tagInformation, "starttime", tagCommand.StartPosition.ToString());
                            this.AddAttribute(doc, tagInformation, "endtime", tagCommand.EndPosition.ToString());
                            this.AddAttribute(doc, tagInformation, "x", tagCommand.X.ToString());
                            this.AddAttribute(doc, tagInformation, "y", tagCommand.Y.ToString());
                            this.AddAttribute(doc, tagInformation, "fontsize", tagCommand.FontSize.ToString());
                            this.AddAttribute(doc, tagInformation, "text", tagCommand.Text);
                        }
                    }

                    i++;
                }

                doc.Save(sw);
                strXml = sw.ToString();
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }

            return strXml;
        }

        /// <summary>
        /// 属性を新規に作成し、指定したノードへ追加する
        /// </summary>
        /// <param name="xmlDoc">XMLドキュメント</param>
        /// <param name="targetElement">属性を追加するノード</param>
        /// <param name="attribute">属性の名前</param>
        /// <param name="value">属性の値</param>
        /// <returns>追加した属性</returns>
        private XmlAttribute AddAttribute(XmlDocument xmlDoc, XmlElement targetElement, string attribute, string value)
        {
            // XmlAttributeCollection.Append replaces an existing attribute of the same name, so a
            // repeated call with one name keeps only the last value.
            XmlAttribute dom = xmlDoc.CreateAttribute(attribute);
            dom.Value = value;
            targetElement.Attributes.Append(dom);
            return dom;
        }

        /// <summary>
        /// ノード作成し、子ノードの作成と追加を行う
        /// </summary>
        /// <param name="parent">追加した子ノードの親ノード名</param>
        /// <param name="nodeName">追加した子ノードの名前</param>
        /// <param name="innerText">追加した子ノードのInnerText</param>
        /// <returns>追加した子ノード</returns>
        private XmlElement AddChild(XmlDocument doc, XmlNode parent, string nodeName, object innerText)
        {
            XmlElement child = null;
            // With null innerText nothing is created and null is returned; the three-argument
            // overload passes an empty string, so it always creates and appends the element.
            if (innerText != null)
            {
                child = doc.CreateElement(nodeName);
                child.InnerText = innerText.ToString();
                parent.AppendChild(child);
            }

            return child;
        }

        /// <summary>
        /// ノード作成し、子ノードの作成と追加を行う
        /// </summary>
        /// <param name="parent">追加した子ノードの親ノード名</param>
        /// <param name="nodeName">追加した子ノードの名前</param>
        /// <returns>追加した子ノード</returns>
        private XmlElement AddChild(XmlDocument doc, XmlNode parent, string nodeName)
        {
            return this.AddChild(doc, parent, nodeName, string.Empty);
        }

        /// <summary>
        /// ボイス付き画像のキャプチャ情報を解析する。（仮）
        /// </summary>
        /// <param name="projectPath">プロジェクトへのパス</param>
        public void ParseCaptureInfo(string projectPath)
        {
            // Reads the serialized CaptureInfo list; when the file is absent the current list is
            // kept, which after construction is empty.
            string _captureInfoPath = Path.Combine(projectPath, "project\\captureInfo.xml");

            if (File.Exists(_captureInfoPath))
            {
                XmlSerializer formatter = new XmlSerializer(typeof(List<CaptureInfo>));

                // The using block closes the file even when deserializing throws; Load wraps that
                // exception in the branch with a playlist XML and lets it pass unwrapped in the
                // other.
                using (FileStream fileStreamCaptureList = new FileStream(_captureInfoPath, FileMode.Open))
                {
                    this._captureList = (List<CaptureInfo>)formatter.Deserialize(fileStreamCaptureList);
                }

                // 保存したファイルパスがプロジェクトフォルダのファイルパスに置き換わるようにする
                foreach (CaptureInfo captInfo in this._captureList)
                {
                    // Only each stored path's file name is kept and rebased on
                    // easyCaptureFolderLowerPath, which Load must have set; a stored path ending
                    // in f_abc.png becomes the document folder joined with f_abc.png.
                    captInfo.FullSizeFilePath = Path.Combine(this.easyCaptureFolderLowerPath, Path.GetFileName(captInfo.FullSizeFilePath));
                    captInfo.MediumSizeFilePath = Path.Combine(this.easyCaptureFolderLowerPath, Path.GetFileName(captInfo.MediumSizeFilePath));
                    captInfo.SmallSizeFilePath = Path.Combine(this.easyCaptureFolderLowerPath, Path.GetFileName(captInfo.SmallSizeFilePath));
                }
            }
        }

        /// <summary>
        /// ボイス付き画像のデータを解析する。（仮）
        /// </summary>
        /// <param name="strXml">XMLファイルから取得した文字列</param>
        public void Parse(string strXml)
        {
            // Parses the playlist XML in three stages, voice, image formats and playlist,
            // returning early without error when one of those elements is missing, so later stages
            // stay unparsed. It appends to _captureCommandList and _playList rather than replacing
            // them, and expects ParseCaptureInfo to have filled _captureList.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(strXml);

            XmlNodeList nodelist;

            #region 音声ファイル情報

            nodelist = doc.GetElementsByTagName("voice");
            if (nodelist.Count == 0) { return; }
            XmlNode voice = nodelist.Item(0);

            // A sound.mp4 under the project's wmv folder takes precedence: the audio is then
            // described with fixed mp4 values, and the voice element supplies only bitrate,
            // channels and codec.
            if (File.Exists(this.soundFilePath))
            {
                this._voiceImageAudio = new VoiceImageAudio("sound", this.soundFilePath);
                this._voiceImageAudio.MimeType = "audio/mp4";
                this._voiceImageAudio.Prefix = "";
                this._voiceImageAudio.Suffix = ".mp4";
            }
            else
            {
                // Otherwise the audio file is looked up in the document folder as prefix + fileID
                // + suffix; a missing attribute makes the indexer return null and reading .Value
                // throw, which Load wraps.
                this._voiceImageAudio = new VoiceImageAudio(
                    voice.Attributes["fileID"].Value,
                    Path.Combine(this.easyCaptureFolderLowerPath, voice.Attributes["prefix"].Value + voice.Attributes["fileID"].Value + voice.Attributes["suffix"].Value));
                this._voiceImageAudio.MimeType = voice.Attributes["mimetype"].Value;
                this._voiceImageAudio.Prefix = voice.Attributes["prefix"].Value;
                this._voiceImageAudio.Suffix = voice.Attributes["suffix"].Value;
            }

            this._voiceImageAudio.BitRate = voice.Attributes["bitrate"].Value;
            // int.Parse uses the current culture and throws on a non-numeric channels value.
            this._voiceImageAudio.Channels = int.Parse(voice.Attributes["channels"].Value);
            this._voiceImageAudio.Codec = voice.Attributes["codec"].Value;

            #endregion

            #region 画像ファイル情報

            nodelist = doc.GetElementsByTagName("image");
            if (nodelist.Count == 0) { return; }
            XmlNode image = nodelist.Item(0);

            // Walks the children of the first image element in document order, which is the one
            // inside filespec because filespec precedes playlist; the per-item image elements come
            // later.
            XmlNode imagenode = image.FirstChild;
            while (imagenode != null)
            {
                if (imagenode.Name == "fullsize")
                {
                    this._fullSizePrefix = imagenode.Attributes["prefix"].Value;
                    this._fullSizeSuffix = imagenode.Attributes["suffix"].Value;
                    this._fullSizeMimeType = imagenode.Attributes["mimetype"].Value;
                }

                if (imagenode.Name == "mediumsize")
                {
                    this._mediumSizePrefix = imagenode.Attributes["prefix"].Value;
                    this._mediumSizeSuffix = imagenode.Attributes["suffix"].Value;
                    this._mediumSizeMimeType = imagenode.Attributes["mimetype"].Value;
                }

                if (imagenode.Name == "smallsize")
                {
                    this._smallSizePrefix = imagenode.Attributes["prefix"].Value;
                    this._smallSizeSuffix = imagenode.Attributes["suffix"].Value;
                    this._smallSizeMimeType = imagenode.Attributes["mimetype"].Value;
                }

                imagenode = imagenode.NextSibling;
            }

            #endregion

            #region 再生リスト

            nodelist = doc.GetElementsByTagName("playlist");
            if (nodelist.Count == 0) { return; }
            XmlNode playlist = nodelist.Item(0);
            // The duration attribute is optional; without it _playListDuration keeps its current
            // value, 0 on a new instance, and that value becomes the end of the last page below.
            if (playlist.Attributes["duration"] != null)
            {
                this._playListDuration = long.Parse(playlist.Attributes["duration"].Value);
            }

            
            // The audio length is read from the file itself through MediaFileInfo, and only once a
            // playlist element has been found.
            MediaFileInfo mediaInfo = new MediaFileInfo();
            mediaInfo.GetMediaInfo(this._voiceImageAudio.FilePath);
            this._voiceImageAudio.Duration = mediaInfo.Duration;

            XmlNode item;
            XmlNode child;
            XmlNode grandChild;
            item = playlist.FirstChild;
            CaptureInfo captInfo = null;
            VoiceImageItem voiceImageItem = null;
            CaptureCommand capCommand = null;
            string filePath = "";
            // addVoiceImagePointerInterval is the running start time of the next page, and
            // pointerId numbers pointers across all pages, starting at 1.
            long addVoiceImagePointerInterval = 0;
            int pointerId = 1;

            // To resolve the problem that the data is missing which is recorded for the second time,
            // new ids follow the largest id in use.
            this._nextCaptureId = 1;
            foreach (CaptureInfo info in this._captureList)
            {
                if (this._nextCaptureId <= info.CaptureId)
                {
                    this._nextCaptureId = info.CaptureId + 1;
                }
            }

            while (item != null)
            {
                bool isExistCaptureInfo = false;

                if (item.Name == "item")
                {
                    captInfo = new CaptureInfo();
                    // An item whose fileID matches a loaded capture reuses that CaptureInfo; the
                    // loop does not stop at a match, so if several captures share the FileId the
                    // last one wins.
                    string fileId = item.Attributes["fileID"].Value;

                    foreach (var _captureInfo in this._captureList)
                    {
                        if (fileId == _captureInfo.FileId)
                        {
                            captInfo = _captureInfo;
                            isExistCaptureInfo = true;
                        }
                    }

                    // An item with no matching capture gets a new CaptureInfo built from the
                    // filespec prefixes and suffixes and the next free id; with loaded ids 1 to 4,
                    // two such items get 5 and 6.
                    if (!isExistCaptureInfo)
                    {
                        captInfo.Title = item.Attributes["title"].Value;

                        filePath = this._fullSizePrefix + item.Attributes["fileID"].Value + this._fullSizeSuffix;
                        captInfo.FullSizeFilePath = Path.Combine(this.easyCaptureFolderLowerPath, filePath);

                        filePath = this._mediumSizePrefix + item.Attributes["fileID"].Value + this._mediumSizeSuffix;
                        captInfo.MediumSizeFilePath = Path.Combine(this.easyCaptureFolderLowerPath, filePath);

                        filePath = this._smallSizePrefix + item.Attributes["fileID"].Value + this._smallSizeSuffix;
                        captInfo.SmallSizeFilePath = Path.Combine(this.easyCaptureFolderLowerPath, filePath);

                        captInfo.CaptureId = this._nextCaptureId;
                        this._nextCaptureId++;

                        captInfo.FileId = item.Attributes["fileID"].Value;
                    }

                    // Each item yields one page switch command and one playlist item that share
                    // the same command id and start at the running total.
                    voiceImageItem = new VoiceImageItem();
                    voiceImageItem.StartPosition = addVoiceImagePointerInterval;
                    voiceImageItem.ReferenceCommandId = this._nextCommandId;

                    capCommand = new CaptureCommand(
                        this._nextCommandId,
                        captInfo.CaptureId);
                    capCommand.StartPosition = addVoiceImagePointerInterval;
                    // The end is the start plus the item's duration attribute;
                    // ResetCaptureCommandDuration, called after the loop, later sets each page's
                    // end to the next page's start.
                    capCommand.EndPosition = addVoiceImagePointerInterval + long.Parse(item.Attributes["duration"].Value);
                    this._captureCommandList.Add(capCommand);

                    this._nextCommandId++;

                    addVoiceImagePointerInterval += capCommand.Duration;

                    child = item.FirstChild;
                    while (child != null)
                    {
                        // 画像サイズ情報
                        if (!isExistCaptureInfo && child.Name == "image")
                        {
                            // Sizes are read only for newly built captures; a reused capture keeps
                            // the sizes from captureInfo.xml.
                            grandChild = child.FirstChild;

                            while (grandChild != null)
                            {
                                if (grandChild.Name == "fullsize")
                                {
                                    captInfo.FullsizeWidth = int.Parse(grandChild.Attributes["width"].Value);
                                    captInfo.FullsizeHeight = int.Parse(grandChild.Attributes["height"].Value);
                                }

                                if (grandChild.Name == "mediumsize")
                                {
                                    captInfo.MediumsizeWidth = int.Parse(grandChild.Attributes["width"].Value);
                                    captInfo.MediumsizeHeight = int.Parse(grandChild.Attributes["height"].Value);
                                }

                                if (grandChild.Name == "smallsize")
                                {
                                    captInfo.SmallsizeWidth = int.Parse(grandChild.Attributes["width"].Value);
                                    captInfo.SmallsizeHeight = int.Parse(grandChild.Attributes["height"].Value);
                                }

                                grandChild = grandChild.NextSibling;
                            }
                        }

                        // ポインタ情報
                        if (child.Name == "pointer")
                        {
                            // Pointers keep their times as read, relative to the page start, and
                            // each takes the page's pointer colour.
                            voiceImageItem.PointerVisible = bool.Parse(child.Attributes["visible"].Value);
                            voiceImageItem.PointerColor = child.Attributes["color"].Value;

                            grandChild = child.FirstChild;
                            while (grandChild != null)
                            {
                                VoiceImagePointer voiceImagepointer = new VoiceImagePointer();
                                voiceImagepointer.Status = bool.Parse(grandChild.Attributes["status"].Value);
                                voiceImagepointer.Time = long.Parse(grandChild.Attributes["time"].Value);
                                voiceImagepointer.X = float.Parse(grandChild.Attributes["x"].Value);
                                voiceImagepointer.Y = float.Parse(grandChild.Attributes["y"].Value);
                                voiceImagepointer.Color = voiceImageItem.PointerColor;
                                voiceImagepointer.PointerId = pointerId;

                                voiceImageItem.VoiceImagePointerList.Add(voiceImagepointer);

                                grandChild = grandChild.NextSibling;
                                pointerId++;
                            }
                        }

                        // タグ情報
                        if (child.Name == "tag")
                        {
                            grandChild = child.FirstChild;
                            while (grandChild != null)
                            {
                                // Tags take the command ids right after their page switch and
                                // reference both its capture and its command id: for a switch with
                                // id 5 and two tags, the tags get 6 and 7 and the next page's
                                // switch gets 8.
                                TagCommand tagCommand = new TagCommand(
                                    this._nextCommandId,
                                    captInfo.CaptureId,
                                    capCommand.CommandId);
                                tagCommand.StartPosition = int.Parse(grandChild.Attributes["starttime"].Value);
                                tagCommand.EndPosition = int.Parse(grandChild.Attributes["endtime"].Value);

                                // Only three colour strings map to a ColorType; any other value
                                // leaves ColorType as the constructor set it.
                                switch (grandChild.Attributes["color"].Value)
                                {
                                    case "#C8C8FF":
                                        tagCommand.ColorType = TagColorType.Blue;
                                        break;

                                    case "#FFFFD6":
                                        tagCommand.ColorType = TagColorType.Yellow;
                                        break;

                                    case "#DAFFDA":
                                        tagCommand.ColorType = TagColorType.Lime;
                                        break;
                                }

                                tagCommand.X = float.Parse(grandChild.Attributes["x"].Value);
                                tagCommand.Y = float.Parse(grandChild.Attributes["y"].Value);
                                tagCommand.FontSize = int.Parse(grandChild.Attributes["fontsize"].Value);
                                tagCommand.Text = grandChild.Attributes["text"].Value;

                                this._captureCommandList.Add(tagCommand);

                                grandChild = grandChild.NextSibling;
                                this._nextCommandId++;
                            }
                        }

                        child = child.NextSibling;
                    }

                    // New captures join _captureList only after the item's children are read, so
                    // their sizes are complete; Load then registers them in captureDictionary.
                    if (!isExistCaptureInfo)
                    {
                        this._captureList.Add(captInfo);
                    }

                    this._playList.Add(voiceImageItem);
                }

                item = item.NextSibling;
            }

            // The playlist's duration becomes the end of the last page switch.
            this.ResetCaptureCommandDuration(this._playListDuration);

            #endregion

        }    

        /// <summary>
        /// キャプチャ情報をリスト化し返す
        /// </summary>
        /// <returns>キャプチャ情報のリスト</returns>
        public List<CaptureInfo> GetCaptureInfoList()
        {
            // Returns field-by-field copies, so callers may edit them freely; an empty or null
            // list gives an empty result.
            List<CaptureInfo> captInfoList = new List<CaptureInfo>();
            if (this.CaptureInfoCount == 0)
            {
                return captInfoList;
            }

            foreach (CaptureInfo item in this._captureList)
            {
                CaptureInfo _item = new CaptureInfo();
                _item.CaptureId = item.CaptureId;
                _item.FileId = item.FileId;
                _item.Title = item.Title;
                _item.FullSizeFilePath = item.FullSizeFilePath;
                _item.FullsizeHeight = item.FullsizeHeight;
                _item.FullsizeWidth = item.FullsizeWidth;
                _item.MediumSizeFilePath = item.MediumSizeFilePath;
                _item.MediumsizeHeight = item.MediumsizeHeight;
                _item.MediumsizeWidth = item.MediumsizeWidth;
                _item.SmallSizeFilePath = item.SmallSizeFilePath;
                _item.SmallsizeHeight = item.SmallsizeHeight;
                _item.SmallsizeWidth = item.SmallsizeWidth;

                captInfoList.Add(_item);
            }

            return captInfoList;
        }

        /// <summary>
        /// キャプチャ情報リスト内の指定要素をコピーで返す
        /// </summary>
        /// <param name="captureId">キャプチャ情報ID</param>
        /// <returns>キャプチャ情報</returns>
        public CaptureInfo GetCaptureInfo(int captureId)
        {
            // Linear search by CaptureId; the result is a copy, so editing it changes nothing
            // until it is passed to UpdateCaptureInfo.
            CaptureInfo captInfo = this._captureList.Find(
                delegate(CaptureInfo captureInfo)
                {
                    return (captureInfo.CaptureId == captureId); 
                });

            if (captInfo == null)
            {
                return null;
            }

            return new CaptureInfo()
            {
                CaptureId = captInfo.CaptureId,
                FileId = captInfo.FileId,
                Title = captInfo.Title,
                FullSizeFilePath = captInfo.FullSizeFilePath,
                FullsizeHeight = captInfo.FullsizeHeight,
                FullsizeWidth = captInfo.FullsizeWidth,
                MediumSizeFilePath = captInfo.MediumSizeFilePath,
                MediumsizeHeight = captInfo.MediumsizeHeight,
                MediumsizeWidth = captInfo.MediumsizeWidth,
                SmallSizeFilePath = captInfo.SmallSizeFilePath,
                SmallsizeHeight = captInfo.SmallsizeHeight,
                SmallsizeWidth = captInfo.SmallsizeWidth
            };
        }

        /// <summary>
        /// 現在表示中のキャプチャ情報の前のキャプチャ情報を返す
        /// </summary>
        /// <param name="captureId">キャプチャ情報ID</param>
        /// <returns>前キャプチャ情報</returns>
        public CaptureInfo GetPrevCaptureInfo(int captureId)
        {
            // Neighbours follow the order of _captureList, not id order: for ids 3, 9 and 5 in
            // that order, the capture before 5 is 9. The loop starts at 1 since index 0 has no
            // predecessor, and an unknown id gives null.
            if (this.IsFirstData(captureId))
            {
                return null;
            }

            for (int i = 1; i < this.CaptureInfoCount; i++)
            {
                if (captureId == this._captureList[i].CaptureId)
                {
                    return this.GetCaptureInfo(this._captureList[i - 1].CaptureId);
                }
            }

            return null;
        }

        /// <summary>
        /// 現在表示中のキャプチャ情報の次のキャプチャ情報を返す
        /// </summary>
        /// <param name="captureId">キャプチャ情報ID</param>
        /// <returns>次キャプチャ情報</returns>
        public CaptureInfo GetNextCaptureInfo(int captureId)
        {
            // Mirrors GetPrevCaptureInfo: the loop stops one before the end because the last entry
            // has no successor, and an unknown id gives null.
            if (this.IsLastData(captureId))
            {
                return null;
            }

            for (int i = 0; i < (this.CaptureInfoCount - 1); i++)
            {
                if (captureId == this._captureList[i].CaptureId)
                {
                    return this.GetCaptureInfo(this._captureList[i + 1].CaptureId);
                }
            }

            return null;
        }

        /// <summary>
        /// 指定したキャプチャ情報が一覧の先頭であるかを返す
        /// </summary>
        /// <param name="captureId">キャプチャ情報ID</param>
        /// <returns>結果</returns>
        public bool IsFirstData(int captureId)
        {
            // The count check keeps an empty list from being indexed; an unknown id returns false.
            if (this.CaptureInfoCount > 0 &&
                this._captureList[0].CaptureId == captureId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定したキャプチャ情報が一覧の最後であるかを返す
        /// </summary>
        /// <param name="captureId">キャプチャ情報ID</param>
        /// <returns>結果</returns>
        public bool IsLastData(int captureId)
        {
            if (this.CaptureInfoCount > 0 &&
                this._captureList[this.CaptureInfoCount - 1].CaptureId == captureId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// キャプチャー画像情報を更新する
        /// </summary>
        /// <param name="captureInfo">キャプチャ情報</param>
        public void UpdateCaptureInfo(CaptureInfo captureInfo)
        {
            // Stores the caller's object itself in place of the old entry, so later changes to it
            // reach the stored data; captureDictionary keeps the old entry until
            // CaptureImageImport rebuilds it from the list. An unknown id changes nothing, raises
            // no event and does not call SetDirty.
            for (int i = 0; i < this.CaptureInfoCount; i++)
            {
                if (captureInfo.CaptureId == this._captureList[i].CaptureId)
                {
                    this._captureList[i] = captureInfo;
                    this.OnCaptureUpdated(captureInfo);
                    this.SetDirty(true);
                    return;
                }
            }
        }

        /// <summary>
        /// キャプチャー操作リストを返す
        /// </summary>
        /// <returns>キャプチャー操作リスト</returns>
        public List<ICaptureCommand> GetCaptureCommandList()
        {
            // Yields copies of page switches and tags in stored order, or nothing at all while
            // there are no capture infos, even when commands are stored.
            List<ICaptureCommand> captureCommandList = new List<ICaptureCommand>();
            if (this.CaptureInfoCount == 0)
            {
                return captureCommandList;
            }

            foreach (ICaptureCommand command in this._captureCommandList)
            {
                if (command.Type == CaptureCommandType.Capture)
                {
                    // Page switch copies carry ids and positions only; tag copies also carry
                    // colour type, font size, text and position.
                    CaptureCommand _command = new CaptureCommand(command.CommandId, command.ReferenceCaptureId);
                    _command.StartPosition = command.StartPosition;
                    _command.EndPosition = command.EndPosition;
                    captureCommandList.Add(_command);
                }
                else if (command.Type == CaptureCommandType.Tag)
                {
                    TagCommand tagCommand = (TagCommand)command;
                    TagCommand _tagCommand = new TagCommand(tagCommand.CommandId, tagCommand.ReferenceCaptureId, tagCommand.ReferenceCommandId);
                    _tagCommand.StartPosition = tagCommand.StartPosition;
                    _tagCommand.EndPosition = tagCommand.EndPosition;
                    _tagCommand.ColorType = tagCommand.ColorType;
                    _tagCommand.FontSize = tagCommand.FontSize;
                    _tagCommand.Text = tagCommand.Text;
                    _tagCommand.X = tagCommand.X;
                    _tagCommand.Y = tagCommand.Y;
                    captureCommandList.Add(_tagCommand);
                }
            }

            return captureCommandList;
        }

        /// <summary>
        /// キャプチャー操作リスト内の指定要素をコピーで返す
        /// </summary>
        /// <param name="type">タイプ</param>
        /// <returns>キャプチャー操作</returns>
        public List<ICaptureCommand> GetCaptureCommandList(CaptureCommandType type)
        {
            // Filters by type and returns copies; callers that edit the result must pass it back
            // through UpdateCaptureCommands for the stored data to change.
            List<ICaptureCommand> captureCommandList = new List<ICaptureCommand>();
            if (this.CaptureInfoCount == 0)
            {
                return captureCommandList;
            }

            foreach (ICaptureCommand command in this._captureCommandList)
            {
                if (command.Type == type)
                {
                    if (command.Type == CaptureCommandType.Capture)
                    {
                        CaptureCommand _command = new CaptureCommand(command.CommandId, command.ReferenceCaptureId);
                        _command.StartPosition = command.StartPosition;
                        _command.EndPosition = command.EndPosition;
                        captureCommandList.Add(_command);
                    }
                    else if (type == CaptureCommandType.Tag)
                    {
                        TagCommand tagCommand = (TagCommand)command;
                        TagCommand _tagCommand = new TagCommand(tagCommand.CommandId, tagCommand.ReferenceCaptureId, tagCommand.ReferenceCommandId);
                        _tagCommand.StartPosition = tagCommand.StartPosition;
                        _tagCommand.EndPosition = tagCommand.EndPosition;
                        _tagCommand.ColorType = tagCommand.ColorType;
                        _tagCommand.FontSize = tagCommand.FontSize;
                        _tagCommand.Text = tagCommand.Text;
                        _tagCommand.X = tagCommand.X;
                        _tagCommand.Y = tagCommand.Y;
                        captureCommandList.Add(_tagCommand);
                    }
                }
            }

            return captureCommandList;
        }

        /// <summary>
        /// キャプチャー操作リスト内の指定要素をコピーで返す
        /// </summary>
        /// <param name="commandId">キャプチャコマンドID</param>
        /// <returns>キャプチャ操作</returns>
        public ICaptureCommand GetCaptureCommand(int commandId)
        {
            // Finds by id and returns a copy of the matching type, or null when no command has
            // that id; a command that is not a page switch is treated as a tag.
            ICaptureCommand captureCommand = this._captureCommandList.Find(
                delegate(ICaptureCommand _captureCommand)
                {
                    return (_captureCommand.CommandId == commandId);
                });

            ICaptureCommand command = null;
            if (captureCommand == null)
            {
                return command;
            }
                                    
            if (captureCommand.Type == CaptureCommandType.Capture)
            {
                command = new CaptureCommand(captureCommand.CommandId, captureCommand.ReferenceCaptureId);
                command.StartPosition = captureCommand.StartPosition;
                command.EndPosition = captureCommand.EndPosition;
            }
            else
            {
                TagCommand tagCommand = (TagCommand)captureCommand;
                command = new TagCommand(tagCommand.CommandId, tagCommand.ReferenceCaptureId, tagCommand.ReferenceCommandId);
                command.StartPosition = tagCommand.StartPosition;
                command.EndPosition = tagCommand.EndPosition;

                TagCommand tag = (TagCommand)command;
                tag.ColorType = tagCommand.ColorType;
                tag.FontSize = tagCommand.FontSize;
                tag.Text = tagCommand.Text;
                tag.X = tagCommand.X;
                tag.Y = tagCommand.Y;
            }

            return command;
        }

        /// <summary>
        /// 対象キャプチャー操作リスト内のタグコマンドリストをコピーで返す
        /// </summary>
        /// <param name="relationCommandId">対象キャプチャーリスト</param>
        /// <returns>タグコマンド</returns>
        public List<ICaptureCommand> GetRelationTagCommand(int relationCommandId)
        {
            // Built on the copies from GetCaptureCommandList(Tag), so it is empty while there are
            // no capture infos; tags are matched by the page switch command they belong to.
            List<ICaptureCommand> commandList = this.GetCaptureCommandList(CaptureCommandType.Tag);
            List<ICaptureCommand> returnList = new List<ICaptureCommand>();
            foreach (TagCommand tagCommand in commandList)
            {
                if (tagCommand.ReferenceCommandId == relationCommandId)
                {
                    returnList.Add(tagCommand);
                }
            }

            return returnList;
        }

        /// <summary>
        /// キャプチャー操作をリストへカウントアップ付きで追加する
        /// </summary>
        /// <param name="captureCommand">キャプチャ操作</param>
        public void AddCaptureCommand(ICaptureCommand captureCommand)
        {
            // The neighbour check compares only with page switches other than this command's own
            // id; a start within 500 of another switch is refused, for example 10400 against a
            // switch at 10000.
            if (this.IsTooNearNeighbor(captureCommand.StartPosition, captureCommand.CommandId))
            {
                throw new MdOperationForbiddenException(
                    string.Format(
                        AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_TOO_NEAR_NEIGHBOR,
                        GetTimeString(captureCommand.StartPosition)));
            }

            // The limit counts every stored command, tags included, so once 500 commands of any
            // type are stored no more can be added.
            if (this.IsMaxCaptureCommandCount())
            {
                throw new MdOverLimitException(
                    string.Format(
                        AuthorMiddleRsc.MSG_EX_ADD_CAPTURE_COMMAND_MAXCOUNT,
                        MAX_CAPTURE_COMMAND_COUNT));
            }

            // The caller's object is stored as given, not copied; _nextCommandId advances by one
            // whatever id the command carries, and re-sorting keeps the list ordered by
            // StartPosition, which ToXml and ResetCaptureCommandDuration depend on.
            this._captureCommandList.Add(captureCommand);
            this._nextCommandId++;
            this._captureCommandList.Sort(CaptureCommandCompare);

            this.OnCaptureCommandUpdated(captureCommand);
            this.SetDirty(true);
        }

        /// <summary>
        /// キャプチャー操作リスト内の指定要素を更新する
        /// </summary>
        /// <param name="captureCommand">キャプチャ操作</param>
        public void UpdateCaptureCommand(ICaptureCommand captureCommand)
        {
            // Same neighbour rule as AddCaptureCommand; passing the command's own id lets it stay
            // near its old place.
            if (this.IsTooNearNeighbor(captureCommand.StartPosition, captureCommand.CommandId))
            {
                throw new MdOperationForbiddenException(
                    string.Format(
                        AuthorMiddleRsc.MSG_EX_ADD_CAPTURE_COMMAND_TOO_NEAR_NEIGHBOR,
                        GetTimeString(captureCommand.StartPosition)));
            }

            // The stored command with this id must exist, since its old start is read next. A
            // command stored at 0 may not be moved later: moving the first page from 0 to 300 is
            // refused.
            ICaptureCommand command = this.GetCaptureCommand(captureCommand.CommandId);
            if (command.StartPosition == 0 && 0 < captureCommand.StartPosition)
            {
                throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_FIRST_COMMAND_LIMITS_CHANGE);
            }

            for (int i = 0; i < this._captureCommandList.Count; i++)
            {
                if (this._captureCommandList[i].CommandId == captureCommand.CommandId)
                {
                    if (captureCommand.Type == CaptureCommandType.Capture)
                    {
                        // Tags of the moved page shift by the same amount and are cut at the
                        // page's new end: moving a page from 4000 to 5000 turns its tag at
                        // 4500–6000 into 5500–7000, then 6800 if the page now ends at 6800.
                        long diff = captureCommand.StartPosition - this._captureCommandList[i].StartPosition;
                        // get relation tag command
                        for (int j = 0; j < this._captureCommandList.Count; j++)
                        {
                            if (this._captureCommandList[j].Type == CaptureCommandType.Tag
                                && ((TagCommand)this._captureCommandList[j]).ReferenceCommandId == captureCommand.CommandId)
                            {
                                this._captureCommandList[j].StartPosition += diff;
                                this._captureCommandList[j].EndPosition += diff;
                                if (this._captureCommandList[j].EndPosition > captureCommand.EndPosition)
                                {
                                    this._captureCommandList[j].EndPosition = captureCommand.EndPosition;
                                }
                            }
                        }
                    }

                    // The caller's object replaces the stored one, so its type and every field
                    // come from the argument.
                    this._captureCommandList[i] = captureCommand;
                    break;
                }
            }
            
            // The page's playlist item moves with it, since its pointer times are relative to this
            // start.
            for (int i = 0; i < this._playList.Count; i++)
            {
                if (this._playList[i].ReferenceCommandId == captureCommand.CommandId)
                {
                    this._playList[i].StartPosition = captureCommand.StartPosition;
                    break;
                }
            }

            this._captureCommandList.Sort(CaptureCommandCompare);
            this.OnCaptureCommandUpdated(captureCommand);
            this.SetDirty(true);
        }

        /// <summary>
        /// キャプチャー操作リスト内の指定要素を更新（複数）する
        /// </summary>
        /// <param name="captureCommandList">キャプチャ操作</param>
        public void UpdateCaptureCommands(List<ICaptureCommand> captureCommandList)
        {
            // Replaces the whole stored list with copies of the given one, so commands left out of
            // the argument are dropped; playlist starts follow each page switch, but playlist
            // items are neither added nor removed here.
            this._captureCommandList = new List<ICaptureCommand>();
            foreach (ICaptureCommand command in captureCommandList)
            {
                if (command.Type == CaptureCommandType.Capture)
                {
                    CaptureCommand _command = new CaptureCommand(command.CommandId, command.ReferenceCaptureId);
                    _command.StartPosition = command.StartPosition;
                    _command.EndPosition = command.EndPosition;
                    this._captureCommandList.Add(_command);
                    for (int i = 0; i < this._playList.Count; i++)
                    {
                        if (this._playList[i].ReferenceCommandId == _command.CommandId)
                        {
                            this._playList[i].StartPosition = _command.StartPosition;
                            break;
                        }
                    }
                }
                else if (command.Type == CaptureCommandType.Tag)
                {
                    TagCommand tagCommand = (TagCommand)command;
                    TagCommand _tagCommand = new TagCommand(tagCommand.CommandId, tagCommand.ReferenceCaptureId, tagCommand.ReferenceCommandId);
                    _tagCommand.StartPosition = tagCommand.StartPosition;
                    _tagCommand.EndPosition = tagCommand.EndPosition;
                    _tagCommand.ColorType = tagCommand.ColorType;
                    _tagCommand.FontSize = tagCommand.FontSize;
                    _tagCommand.Text = tagCommand.Text;
                    _tagCommand.X = tagCommand.X;
                    _tagCommand.Y = tagCommand.Y;
                    this._captureCommandList.Add(_tagCommand);
                }
            }

            this._captureCommandList.Sort(CaptureCommandCompare);
            this.OnCaptureCommandUpdated(this._captureCommandList);

            this.SetDirty(true);
        }

        /// <summary>
        /// キャプチャー操作リスト内の指定要素を消去する
        /// </summary>
        /// <param name="commandId">キャプチャー操作ID</param>
        /// <param name="firstCommandRemoveFlag">プロジェクトの先頭コマンドの削除を許可する場合は true。</param>
        public void RemoveCaptureCommand(int commandId, bool firstCommandRemoveFlag)
        {
            // The copy serves only to test existence, type and start; removal works on the stored
            // list by id, and an unknown id returns quietly.
            ICaptureCommand captureCommand = this.GetCaptureCommand(commandId);

            if (captureCommand == null)
            {
                return;
            }

            // A command at position 0 stays unless the flag allows its removal; AddSpacePadding
            // and CutSpacePadding pass false.
            if (firstCommandRemoveFlag == false && captureCommand.StartPosition == 0)
            {
                throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_FIRST_COMMAND_LIMITS_CHANGE);
            }

            this._captureCommandList.RemoveAll(
                delegate(ICaptureCommand x)
                {
                    return (x.CommandId == commandId);
                });

            if (captureCommand.Type == CaptureCommandType.Capture)
            {
                // removeTagCommandList collects the commands that stay: everything except the tags
                // belonging to the removed page. The page's playlist item remains but loses its
                // pointers.
                List<ICaptureCommand> removeTagCommandList = new List<ICaptureCommand>();

                // The tags of the removed page switch go with it.
                for (int i = 0; i < this._captureCommandList.Count; i++)
                {
                    if (this._captureCommandList[i].Type != CaptureCommandType.Tag
                        || ((TagCommand)this._captureCommandList[i]).ReferenceCommandId != commandId)
                    {
                        removeTagCommandList.Add(this._captureCommandList[i]);
                    }
                }

                this._captureCommandList = removeTagCommandList;
                this.ClearVoiceImageItem(commandId);
            }

            this.OnCaptureCommandRemoved();
            this.SetDirty(true);
        }

        /// <summary>
        /// キャプチャー画像情報を消去する
        /// </summary>
        /// <param name="captureId">キャプチャー情報ID</param>
        public void RemoveCaptureImage(int captureId)
        {
            // The copy is taken before removal so the event can report what was removed; it is
            // null if no capture had the id.
            CaptureInfo info = GetCaptureInfo(captureId);

            this._captureList.RemoveAll(
                delegate(CaptureInfo x)
                {
                    return (x.CaptureId == captureId);
                });

            // Every command referencing this capture, page switches and tags alike, goes with it
            // through DeleteCaptureCommand.
            this.captureDictionary.Remove(captureId);
            this.DeleteCaptureCommand(captureId);
            this.OnCaptureImageRemove(info);
            this.SetDirty(true);
        }

        /// <summary>
        /// キャプチャ画像情報の消去によるキャプチャー操作の消去を行います。
        /// </summary>
        /// <param name="captureId">キャプチャー情報ID</param>
        public void DeleteCaptureCommand(int captureId)
        {
            // Collects first and removes afterwards, since a List cannot change while foreach
            // walks it. Playlist items of removed page switches keep their place but lose their
            // pointers.
            List<ICaptureCommand> removeCommandList = new List<ICaptureCommand>();
            foreach (ICaptureCommand item in this._captureCommandList)
            {
                if (item.ReferenceCaptureId == captureId)
                {
                    removeCommandList.Add(item);
                }
            }

            foreach (ICaptureCommand item in removeCommandList)
            {
                this._captureCommandList.Remove(item);

                if (item.Type == CaptureCommandType.Capture)
                {
                    this.ClearVoiceImageItem(item.CommandId);
                }
            }

            this.OnCaptureCommandRemoved();
            this.SetDirty(true);
        }

        /// <summary>
        /// 時間幅分スペースを入れる
        /// </summary>
        /// <param name="diff">時間幅（Millisecond差分）</param>
        /// <param name="baseTime">スペースを挿入する基準位置（開始時からのTick時間）</param>
        /// <param name="lastTime">終了位置(これより大きい場合は削除対象)、保存時はAuthorMiddleRsc.LAST_POSITIONを指定</param>
        public void AddSpacePadding(long diff, long baseTime, long lastTime)
        {
            // Works on copies and writes them back at the end through UpdateCaptureCommands. With
            // baseTime 10000, diff 2000 and lastTime 60000, a command at 12000–15000 becomes
            // 14000–17000, one at 8000–11000 stretches to 8000–13000, one ending past 60000 is cut
            // to 60000, and one starting past it is removed.
            List<ICaptureCommand> commandList = this.GetCaptureCommandList();

            List<int> delList = new List<int>();
            foreach (ICaptureCommand captureCommand in commandList)
            {
                if (baseTime <= captureCommand.StartPosition)
                {
                    // shift
                    captureCommand.StartPosition += diff;
                    captureCommand.EndPosition += diff;
                }
                else if (baseTime <= captureCommand.EndPosition)
                {
                    captureCommand.EndPosition += diff;
                }

                if (lastTime < captureCommand.StartPosition)
                {
                    // do not use this.
                    delList.Add(captureCommand.CommandId);
                }
                else if (lastTime < captureCommand.EndPosition)
                {
                    captureCommand.EndPosition = lastTime;
                }
            }

            // Removal goes through RemoveCaptureCommand with false, which also drops a removed
            // page's tags and pointers; the copy list is then written back without it.
            foreach (int delId in delList)
            {
                ICaptureCommand delCommand = commandList.Find(
                    delegate(ICaptureCommand captureCommand)
                    {
                        return (captureCommand.CommandId == delId);
                    });

                commandList.Remove(delCommand);
                this.RemoveCaptureCommand(delCommand.CommandId, false);
            }

            this.UpdateCaptureCommands(commandList);
        }

        /// <summary>
        /// 時間幅分スペースを削除する
        /// </summary>
        /// <param name="targetTimeRangeStart">時間幅の開始時刻(ミリ秒)</param>
        /// <param name="targetTimeRangeEnd">時間幅の終了時刻(ミリ秒)</param>
        public void CutSpacePadding(long targetTimeRangeStart, long targetTimeRangeEnd)
        {
            // Cuts the span from start to end out of the timeline. Commands before the span, or at
            // 0, stay put, with tags reaching into it shortened. Commands starting in the span or
            // up to 1200 after its end are removed, except one page switch and possibly one tag,
            // which are re-placed at the cut point. Commands after that window move left by the
            // span's length.
            List<ICaptureCommand> commandList = this.GetCaptureCommandList();

            // 切り取り範囲
            long cutRange = targetTimeRangeEnd - targetTimeRangeStart;
            // 対象範囲内で前方START時刻のうち最大値
            long betweenStartMax = 0;
            // 対象範囲内で前方コマンドIDのうち最大値
            int betweenMaxId = -1;
            // 対象範囲内で最大コマンドIDのうち最大値
            int betweenTagMaxId = -1;
            // 指定範囲前方で最大ページ切り替え点
            long prevChangeTime = -1;
            // 範囲内で保持するコマンドID
            List<int> saveList = new List<int>();

            // 調整を行う
            foreach (ICaptureCommand captureCommand in commandList)
            {
                // プロジェクトの先頭コマンドは常に保持する
                if (captureCommand.StartPosition == 0 || captureCommand.StartPosition < targetTimeRangeStart)
                {
                    // プロジェクトの先頭コマンド、もしくは変更する範囲よりも小さく、影響を受けない場合
                    if (captureCommand.Type == CaptureCommandType.Tag &&
                        targetTimeRangeStart < captureCommand.EndPosition)
                    {
                        // With a cut of 10000–14000 (cutRange 4000), a tag at 8000–16000 ends at
                        // 12000 and one at 8000–12000 ends at 10000.
                        if (targetTimeRangeEnd < captureCommand.EndPosition)
                        {
                            // タグコマンドの終了位置を調整
                            captureCommand.EndPosition -= cutRange;
                        }
                        else
                        {
                            // タグコマンドの終了位置を切り取り範囲開始位置にあわせる
                            captureCommand.EndPosition = targetTimeRangeStart;
                        }
                    }

                    if (captureCommand.Type == CaptureCommandType.Capture)
                    {
                        // Since commands come in start order, prevChangeTime ends as the latest
                        // page switch before the span, or -1 if there is none.
                        prevChangeTime = captureCommand.StartPosition;
                    }
                }
                else if (captureCommand.StartPosition <= (targetTimeRangeEnd + 1200))
                {
                    // Every command in the window is recorded here; the latest-starting page
                    // switch, or tag that runs past the window, is picked below to survive.
                    saveList.Add(captureCommand.CommandId);
                    if (captureCommand.Type != CaptureCommandType.Tag ||
                        ((captureCommand.EndPosition > (targetTimeRangeEnd + 1200))))
                    {
                        // タグではない場合、もしくは範囲を越えているタグの場合
                        
                        if (captureCommand.StartPosition >= targetTimeRangeStart)
                        {
                            // 切り取り範囲内で残す対象の前方の切り替わり点
                            if (betweenStartMax < captureCommand.StartPosition)
                            {
                                // 切り取り範囲開始位置と最大開始位置比較
                                // 切り取り範囲内で前方ページ切り替え点のうち最も範囲開始点に近い要素を抽出
                                betweenStartMax = captureCommand.StartPosition;
                                // A later page switch resets the tag choice to -1, so a surviving
                                // tag must start after the surviving switch.
                                if (captureCommand.Type == CaptureCommandType.Tag)
                                {
                                    // 先行を表示したい場合に利用
                                    betweenTagMaxId = captureCommand.CommandId;
                                }
                                else
                                {
                                    // 先行を表示したい場合に利用
                                    betweenMaxId = captureCommand.CommandId;
                                    betweenTagMaxId = -1;
                                }
                            }
                        }
                    }
                }
            }

            // When no command falls in the window, nothing is re-placed or removed and only the
            // later commands move.
            if (0 != saveList.Count)
            {
                long newCommandPosition = targetTimeRangeStart;
                if (betweenMaxId != -1)
                {
                    // 切り取り範囲内で残す切り替わり点が存在した場合
                    ICaptureCommand capCommandBetween = commandList.Find(
                        delegate(ICaptureCommand captureCommand)
                        {
                            return (captureCommand.CommandId == betweenMaxId); 
                        });

                    // A switch starting at or after the span end moves left by cutRange; one
                    // inside the span goes to the span start. With a span of 10000–14000, a switch
                    // at 14600 goes to 10600 and one at 12000 goes to 10000.
                    if (capCommandBetween.StartPosition >= targetTimeRangeEnd)
                    {
                        // 対象範囲終了位置よりも対象範囲内の開始位置が大きい場合に位置を開始位置で置き換える
                        newCommandPosition = capCommandBetween.StartPosition - cutRange;
                    }

                    // Keeps more than 500 from the previous switch: with prevChangeTime 9800 and a
                    // new position of 10000, the switch goes to 10301 and the surviving tag is
                    // dropped.
                    if (newCommandPosition < prevChangeTime + 500)
                    {
                        // 前方コマンドとの間が0.5秒以下の場合は、コマンドIDを除外し、
                        // 0.5秒空けたあと0.5秒+1msでの位置に設定し、タグコマンドの位置設定を除外する
                        // ２個前のページ切り替え点と0.5秒間隔を空けないと自動処理できない為
                        newCommandPosition = prevChangeTime + 500 + 1;
                        betweenTagMaxId = -1;
                    }

                    // 前方コマンドの取得と再配置 (the end moves with the start, so it is set while the
                    // duration is still the old one)
                    capCommandBetween.EndPosition = newCommandPosition + capCommandBetween.Duration;
                    capCommandBetween.StartPosition = newCommandPosition;
                    // The next slot, for the tag, lies 501 after the switch, so 10301 becomes
                    // 10802.
                    newCommandPosition += 500 + 1; // 位置を移動
                }

                if (betweenTagMaxId != -1)
                {
                    // 切り取り範囲内に収まるタグが存在は切り取り範囲内ページ切り替え点の前方に要素が含まれるページ切り替え点のタグ
                    // 直前のページ切り替え点に一致するタグ情報等が作成可能な範囲の場合
                    // 0.5秒間隔及び0.01秒の間隔を設定できる場合に必要
                    ICaptureCommand capCommandTag = commandList.Find(
                        delegate(ICaptureCommand captureCommand)
                        {
                            return (captureCommand.CommandId == betweenTagMaxId); 
                        });

                    // A tag starting at or after the span end moves left by cutRange when that
                    // lands later than the next slot; otherwise it takes the slot.
                    if (capCommandTag.StartPosition >= targetTimeRangeEnd && newCommandPosition < (capCommandTag.StartPosition - cutRange))
                    {
                        // 切り取り範囲内に収まるタグ開始の位置
                        newCommandPosition = capCommandTag.StartPosition - cutRange;
                    }

                    if (newCommandPosition < prevChangeTime + 500)
                    {
                        // 0.5秒要素が前方となる位置にある場合は、条件を変え再生位置位置変する
                        newCommandPosition = prevChangeTime + 500 + 1;
                    }

                    long duration = capCommandTag.Duration;

                    // The start moves to the slot while the end only shifts by cutRange, so a tag
                    // whose new start is at or past its new end loses its survivor status and is
                    // removed with the rest of the window.
                    capCommandTag.StartPosition = newCommandPosition; // 位置を移動
                    capCommandTag.EndPosition -= cutRange;

                    if (capCommandTag.StartPosition >= capCommandTag.EndPosition)
                    {
                        // 再生位置が終了位置と同じ位置（意味ナシ）になる（切り取り範囲内タグの終了と同時に飛ぶ場合は表示されずに移る場合が有るから）場合削除
                        betweenTagMaxId = -1;
                    }
                }

                // 指定範囲内に存在する切り替わり点を考慮し切り替わり点を残す
                foreach (var delId in saveList)
                {
                    // Only the survivors are kept; no command in the window sits at 0, because
                    // those take the first branch above, so RemoveCaptureCommand's first-command
                    // guard does not trip.
                    if ((delId != betweenMaxId) &&
                        (delId != betweenTagMaxId))
                    {
                        ICaptureCommand delCommand = commandList.Find(
                            delegate(ICaptureCommand captureCommand)
                            {
                                return (captureCommand.CommandId == delId);
                            });

                        commandList.Remove(delCommand);
                        this.RemoveCaptureCommand(delCommand.CommandId, false);
                    }
                }
            }

            // 指定範囲終了位置よりも後方に存在する切り替わり点を移動する
            foreach (ICaptureCommand captureCommand in commandList)
            {
                // Commands after the window keep their duration and move left by cutRange: with
                // cutRange 4000, 20000–25000 becomes 16000–21000.
                if (captureCommand.StartPosition > (targetTimeRangeEnd + 1200))
                {
                    long duration = captureCommand.Duration;
                    long betweenMark = captureCommand.StartPosition - cutRange;

                    captureCommand.StartPosition = betweenMark;
                    captureCommand.EndPosition = betweenMark + duration;
                }
            }

            // The edited copies replace the stored list, which re-sorts it and moves the playlist
            // starts along.
            this.UpdateCaptureCommands(commandList);

            this.SetDirty(true);
        }
        
        /// <summary>
        /// ﾎﾞｲｽ付き画像のキャプチャー情報一覧を返す
        /// </summary>
        /// <returns>ﾎﾞｲｽ付き画像のキャプチャー情報一覧</returns>
        public List<VoiceImageItem> GetVoiceImageItemList()
        {
            // Only pages with a visible pointer are returned, as deep copies whose pointer times
            // stay relative to the page start.
            List<VoiceImageItem> voiceImageItemList = new List<VoiceImageItem>();
            foreach (VoiceImageItem item in this._playList)
            {
                if (item.PointerVisible)
                {
                    VoiceImageItem _item = new VoiceImageItem();
                    _item.StartPosition = item.StartPosition;
                    _item.PointerColor = item.PointerColor;
                    _item.PointerVisible = item.PointerVisible;
                    _item.ReferenceCommandId = item.ReferenceCommandId;

                    List<VoiceImagePointer> voiceImagePointerList = new List<VoiceImagePointer>();

                    foreach (VoiceImagePointer voiceImagePointer in item.VoiceImagePointerList)
                    {
                        VoiceImagePointer _voiceImagePointer = new VoiceImagePointer();
                        _voiceImagePointer.PointerId = voiceImagePointer.PointerId;
                        _voiceImagePointer.Color = voiceImagePointer.Color;
                        _voiceImagePointer.Status = voiceImagePointer.Status;
                        _voiceImagePointer.Time = voiceImagePointer.Time;
                        _voiceImagePointer.X = voiceImagePointer.X;
                        _voiceImagePointer.Y = voiceImagePointer.Y;
                        voiceImagePointerList.Add(_voiceImagePointer);
                    }

                    _item.VoiceImagePointerList = voiceImagePointerList;


                    voiceImageItemList.Add(_item);
                }
            }
            return voiceImageItemList;
        }

        /// <summary>
        /// ﾎﾞｲｽ付き画像のキャプチャー情報を返す
        /// </summary>
        /// <param name="captureCommandId">キャプチャ情報ID</param>
        /// <returns>ﾎﾞｲｽ付き画像のキャプチャー情報</returns>
        public VoiceImageItem GetVoiceImageItem(int captureCommandId)
        {
            // Returns a deep copy of the playlist item of the given page switch, visible or not,
            // or null when that page has none.
            VoiceImageItem findItem = this._playList.Find(
                delegate(VoiceImageItem voiceImageItem)
                {
                    return (voiceImageItem.ReferenceCommandId == captureCommandId);
                });

            VoiceImageItem item = new VoiceImageItem();
            if (findItem == null)
            {
                return null;
            }

            item.StartPosition = findItem.StartPosition;
            item.PointerColor = findItem.PointerColor;
            item.PointerVisible = findItem.PointerVisible;
            item.ReferenceCommandId = findItem.ReferenceCommandId;

            List<VoiceImagePointer> voiceImagePointerList = new List<VoiceImagePointer>();

            foreach (VoiceImagePointer voiceImagePointer in findItem.VoiceImagePointerList)
            {
                VoiceImagePointer _voiceImagePointer = new VoiceImagePointer();
                _voiceImagePointer.PointerId = voiceImagePointer.PointerId;
                _voiceImagePointer.Color = voiceImagePointer.Color;
                _voiceImagePointer.Status = voiceImagePointer.Status;
                _voiceImagePointer.Time = voiceImagePointer.Time;
                _voiceImagePointer.X = voiceImagePointer.X;
                _voiceImagePointer.Y = voiceImagePointer.Y;
                voiceImagePointerList.Add(_voiceImagePointer);
            }

            item.VoiceImagePointerList = voiceImagePointerList;
            return item;
        }

        /// <summary>
        /// ﾎﾞｲｽ付き画像の絶対時間のポインタ情報一覧を返す
        /// </summary>
        /// <returns>ボイス付き画像の絶対時間のポインタ情報</returns>
        public List<VoiceImagePointer> GetVoiceImagePointerList()
        {
            List<VoiceImagePointer> pointerList = new List<VoiceImagePointer>();

            // Pointer times become absolute by adding the start of the item's page switch: a
            // pointer at 1500 on a page starting at 12000 reads 13500. Each visible item's
            // ReferenceCommandId must name a stored command for this lookup.
            List<VoiceImageItem> voiceImageItemList = this.GetVoiceImageItemList();
            foreach (VoiceImageItem voiceImageItem in voiceImageItemList)
            {
                ICaptureCommand capCommand = this.GetCaptureCommand(voiceImageItem.ReferenceCommandId);
                foreach (VoiceImagePointer pointer in voiceImageItem.VoiceImagePointerList)
                {
                    VoiceImagePointer absoluteTimePointer = new VoiceImagePointer();
                    absoluteTimePointer.PointerId = pointer.PointerId;
                    absoluteTimePointer.Color = pointer.Color;
                    absoluteTimePointer.Status = pointer.Status;
                    absoluteTimePointer.Time = pointer.Time + capCommand.StartPosition;
                    absoluteTimePointer.X = pointer.X;
                    absoluteTimePointer.Y = pointer.Y;
                    pointerList.Add(absoluteTimePointer);
                }
            }

            // Sorted by absolute time so pointers from all pages form one timeline.
            pointerList.Sort(VoiceImagePointerCompare);

            return pointerList;
        }

        /// <summary>
        /// キャプチャ情報にタイトルなどの情報を加え、
        /// キャプチャ情報を追加する
        /// </summary>
        /// <param name="captInfo">キャプチャ情報</param>
        /// <param name="pageTitle">ページタイトル</param>
        private void AddCaptureImage(CaptureInfo captInfo, string pageTitle)
        {
            // A given page title replaces the capture's title; the id is assigned and the entry is
            // registered in the dictionary.
            if (pageTitle != null)
            {
                captInfo.Title = pageTitle;
            }
            // The capture goes into captureDictionary only; CaptureImageImport rebuilds
            // _captureList from the dictionary once every image is done. Add throws on a repeated
            // id, which the caller reports as a failed image.
            captInfo.CaptureId = _nextCaptureId;
            this.captureDictionary.Add(captInfo.CaptureId, captInfo);
            this._nextCaptureId++;
            return;
        }

        /// <summary>
        /// 非同期画像インポートメソッドのデリゲート
        /// </summary>
        /// <param name="infos">キャプチャ情報リスト</param>
        /// <param name="pageTitle">ページタイトル</param>
        private delegate void CaptureImageImportCaller(CaptureInfo[] infos, string pageTitle);

        /// <summary>
        /// 画像インポートの非同期メソッドコールバックメソッド
        /// </summary>
        /// <param name="ar">IAsyncResult</param>
        private void CaptureImageImportCallback(IAsyncResult ar)
        {
            // Runs when the BeginInvoke worker finishes; EndInvoke rethrows an exception from the
            // import, which is passed on in the completion arguments instead of escaping the
            // callback.
            CaptureImageImportCaller caller = (CaptureImageImportCaller)ar.AsyncState;
            Exception exception = null;
            try
            {
                caller.EndInvoke(ar);
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                // Clearing _usingAsync in finally allows the next CaptureImageImportAsync call
                // even after a failure, and already before the completion handlers run.
                Interlocked.Exchange(ref this._usingAsync, 0);
            }

            if (this.CaptureImageImportCompleted != null)
            {
                // Both completion events are raised on the worker thread, so UI handlers have to
                // marshal back themselves; the cancelled flag is always false.
                this.CaptureImageImportCompleted(this, new AsyncCompletedEventArgs(exception, false, null));
            }
            this.OnCaptureImageImported();
        }

        /// <summary>
        /// [1-9170]ﾎﾞｲｽ付き画像タグコマンドエラー[01.xx_DVB]
        /// </summary>
        private void CheckTagCommand()
        {
            // Checks every tag against its page switch: a tag whose switch no longer exists is
            // removed, one starting after the switch's end is removed, and one running past that
            // end is cut to it. If the switch ends at 20000, a tag at 18000–23000 ends at 20000
            // and one at 21000–22000 is removed.
            foreach (ICaptureCommand tmpCommand in GetCaptureCommandList(CaptureCommandType.Tag))
            {
                TagCommand tagCommand = (TagCommand)tmpCommand;

                // [1-9162修正] 2つ目以降が次のページ切り替え点と一緒に消えてしまう[01.xx_MR]
                ICaptureCommand captureCommand = GetCaptureCommand(tagCommand.ReferenceCommandId);
                if (captureCommand == null)
                {
                    this._captureCommandList.RemoveAll(
                        delegate(ICaptureCommand x)
                        {
                            return (x.CommandId == tmpCommand.CommandId);
                        });
                }
                else
                {
                    this._captureCommandList.RemoveAll(
                        delegate(ICaptureCommand x)
                        {
                            return (x.CommandId == tagCommand.CommandId)
                                && (x.StartPosition > captureCommand.EndPosition);
                        });

                    // CaptureCommandCount is read on each round, so the loop follows the list as
                    // it stands after the removals above.
                    for (int i = 0; i < CaptureCommandCount; i++)
                    {
                       if (this._captureCommandList[i].CommandId == tmpCommand.CommandId
                           && this._captureCommandList[i].EndPosition > captureCommand.EndPosition) 
                       {
                           this._captureCommandList[i].EndPosition = captureCommand.EndPosition;
                       }
                    }
                }
            }
        }

        /// <summary>
        /// ボイス付き画像情報から指定の再生時間を含む情報を消去する
        /// </summary>
        /// <param name="commandId">キャプチャ情報ID</param>
        /// <param name="position">再生時間(ticks)</param>
        private void DeleteVoiceImageItem(int commandId, long position)
        {
            // Pointer times are relative to the page start, so position is converted first: a page
            // starting at 10000 with position 15000 keeps pointers at relative times up to 5000.
            // The track is replaced by copies of the kept pointers, and only the first matching
            // playlist item is handled.
            for (int i = 0; i < this._playList.Count; i++)
            {
                if (this._playList[i].ReferenceCommandId == commandId)
                {
                    if (_playList[i].VoiceImagePointerList.Count == 0)
                    {
                        return;
                    }

                    List<VoiceImagePointer> _voiceImagePointerList = new List<VoiceImagePointer>();

                    long _position = position - _playList[i].StartPosition;

                    for (int j = 0; j < _playList[i].VoiceImagePointerList.Count; j++)
                    {
                        if (_playList[i].VoiceImagePointerList[j].Time <= _position)
                        {
                            VoiceImagePointer _voiceImagePointer = new VoiceImagePointer();
                            _voiceImagePointer.PointerId = _playList[i].VoiceImagePointerList[j].PointerId;
                            _voiceImagePointer.Color = _playList[i].VoiceImagePointerList[j].Color;
                            _voiceImagePointer.Status = _playList[i].VoiceImagePointerList[j].Status;
                            _voiceImagePointer.Time = _playList[i].VoiceImagePointerList[j].Time;
                            _voiceImagePointer.X = _playList[i].VoiceImagePointerList[j].X;
                            _voiceImagePointer.Y = _playList[i].VoiceImagePointerList[j].Y;
                            _voiceImagePointerList.Add(_voiceImagePointer);
                        }
                    }

                    _playList[i].VoiceImagePointerList = _voiceImagePointerList;

                    return;
                }
            }
        }

        /// <summary>
        /// ボイス付き画像情報から指定の再生時間を含む情報を消去する
        /// </summary>
        /// <param name="commandId">キャプチャ情報ID</param>
        private void ClearVoiceImageItem(int commandId)
        {
            // Empties the pointer track of the first playlist item of this page but keeps the item
            // itself.
            for (int i = 0; i < this._playList.Count; i++)
            {
                if (this._playList[i].ReferenceCommandId == commandId)
                {
                    _playList[i].VoiceImagePointerList.Clear();
                    return;
                }
            }
        }

        /// <summary>
        /// キャプチャーコマンド比較デリゲート関数
        /// </summary>
        /// <param name="x">比較要素１</param>
        /// <param name="y">比較要素２</param>
        /// <returns>比較結果</returns>
        private int CaptureCommandCompare(ICaptureCommand x, ICaptureCommand y)
        {
            // Orders by StartPosition only; List.Sort is not stable, so commands with equal
            // starts, such as a tag at its page's start, may end up in either order.
            if (x.StartPosition < y.StartPosition)
            {
                return -1;
            }
            else if (x.StartPosition > y.StartPosition)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// ボイス付き画像ポインター情報比較デリゲート関数
        /// </summary>
        /// <param name="x">比較要素１</param>
        /// <param name="y">比較要素２</param>
        /// <returns>比較結果</returns>
        private int VoiceImagePointerCompare(VoiceImagePointer x, VoiceImagePointer y)
        {
            if (x.Time < y.Time)
            {
                return -1;
            }
            else if (x.Time > y.Time)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 時刻文字列取得メソッド
        /// </summary>
        /// <param name="millisecond">時刻（ミリ秒単位）</param>
        /// <returns>時刻文字列(HH:mm:ss.f形式)</returns>
        private string GetTimeString(long millisecond)
        {
            // One millisecond is 10000 DateTime ticks, so 83500 ms gives 0:01:23.5; H is the hour
            // of day, so times of 24 hours or more wrap around.
            DateTime limit = new DateTime(millisecond * 10000);
            return limit.ToString("H:mm:ss.f");
        }

        #endregion

        /// <summary>
        /// スライド画像を非同期で読み込み、キャプチャー情報を生成する
        /// </summary>
        /// <param name="captureInfo">キャプチャ情報</param>
        public void CaptureImageImportAsync(CaptureInfo[] captureInfo)
        {
            // Passes no title, so each capture keeps its own Title.
            CaptureImageImportAsync(captureInfo, null);
        }

        /// <summary>
        /// キャプチャ画像を非同期で読み込み、キャプチャー情報を生成する
        /// </summary>
        /// <param name="cptInfo">キャプチャ情報</param>
        /// <param name="captureTitle">ページタイトル</param>
        public void CaptureImageImportAsync(CaptureInfo[] cptInfo, string captureTitle)
        {
            // The page title is checked before anything starts: up to 127 characters, and null
            // means each capture keeps its own title.
            if (captureTitle != null &&
                PAGE_TITLE_MAX_LENGTH < captureTitle.Length)
            {
                throw new MdParameterException(
                    string.Format(
                        AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX,
                        AuthorMiddleRsc.SYNC_PAGE_TITLE,
                        PAGE_TITLE_MAX_LENGTH));
            }

            // Interlocked.Exchange sets the flag to 1 and returns the old value, so only a call
            // that saw 0 starts an import; a second call before the callback has cleared the flag
            // throws.
            if (Interlocked.Exchange(ref this._usingAsync, 1) == 0)
            {
                CaptureImageImportCaller caller = new CaptureImageImportCaller(CaptureImageImport);
                // BeginInvoke runs CaptureImageImport on a thread pool thread and passes the
                // delegate itself as state, so the callback can call EndInvoke on it.
                caller.BeginInvoke(cptInfo, captureTitle, new AsyncCallback(CaptureImageImportCallback), caller);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        /// キャプチャ画像を読み込み、キャプチャー情報を生成する
        /// </summary>
        /// <param name="captInfo">キャプチャ情報</param>
        /// <param name="pageTitle">ページタイトル</param>
        private void CaptureImageImport(CaptureInfo[] captInfo, string pageTitle)
        {
            float valueProgress = 0;

            // The dictionary is rebuilt from the current list so new ids can be added beside the
            // existing ones and the final list comes out sorted by CaptureId.
            captureDictionary = new SortedDictionary<int, CaptureInfo>();

            foreach (var item in this._captureList)
            {
                captureDictionary.Add(item.CaptureId, item);
            }
            
            foreach (var item in captInfo)
            {
                // Progress grows by an equal share per image before it is handled: for 3 images
                // the events report 33, 67 and 100.
                valueProgress += 100f / captInfo.Length;
                CaptureInfo _captInfo = item;
                try
                {
                    // A failed image is reported through the progress event with its exception and
                    // the loop goes on; the info reported then is the caller's original.
                    _captInfo = this.CaptureImageImport(item);
                    this.AddCaptureImage(_captInfo, pageTitle);
                    this.SetDirty(true);

                    if (this.CaptureImageImportProgressChanged != null)
                    {
                        this.CaptureImageImportProgressChanged(this, 
                            new CaptureImageImportProgressChangedEventArgs(_captInfo, null, Convert.ToInt32(valueProgress), null));
                    }
                }
                catch (Exception ex)
                {
                    if (this.CaptureImageImportProgressChanged != null)
                    {
                        this.CaptureImageImportProgressChanged(this,
                        new CaptureImageImportProgressChangedEventArgs(_captInfo, ex, Convert.ToInt32(valueProgress), null));
                    }
                }
            }
            
            // The list is replaced by the dictionary's values in ascending CaptureId order, so
            // after an import captures follow id order, not the earlier list order.
            CaptureInfo[] arrayCaptureInfo = new CaptureInfo[this.captureDictionary.Count];
            this.captureDictionary.Values.CopyTo(arrayCaptureInfo, 0);
            this._captureList = new List<CaptureInfo>();
            this._captureList.AddRange(arrayCaptureInfo);
        }

        /// <summary>
        /// キャプチャ画像を読み込み、キャプチャー情報を生成する
        /// </summary>
        /// <param name="captInfo">キャプチャ情報</param>
        private CaptureInfo CaptureImageImport(CaptureInfo captInfo)
        {
            // The capture's own Title must be set and at most 255 characters, even when a page
            // title will replace it.
            if (captInfo == null)
            {
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, ""));
            }

            if (captInfo.Title == null ||
               255 < captInfo.Title.Length)
            {
                throw new MdParameterException(
                    string.Format(
                        AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX,
                        AuthorMiddleRsc.SYNC_SLIDE_TITLE,
                        255));
            }

            CaptureInfo captureInfo = null;
            ImageImporter importer = null;

            // One GUID names all three size files, as prefix + GUID + suffix per size, and becomes
            // the FileId that ToXml writes and Parse uses to find the files again.
            System.Guid guid = System.Guid.NewGuid();

            // Images are written under the project's image folder, so projectPath must have been
            // set by Load.
            importer = new ImageImporter(Path.Combine(projectPath, this.folderLowerPath));

            string fullSizeFileName = this.FullSizePrefix + guid + this.FullSizeSuffix;
            string mediumSizeFileName = this.MediumSizePrefix + guid + this.MediumSizeSuffix;
            string smallSizeFileName = this.SmallSizePrefix + guid + this.SmallSizeSuffix;

            try
            {
                captureInfo = importer.Import(captInfo, fullSizeFileName, mediumSizeFileName, smallSizeFileName);
                captureInfo.FileId = guid.ToString();
            }
            catch
            {
                // Rethrows unchanged so CaptureImageImport reports the failure for this image and
                // goes on.
                throw;
            }

            return captureInfo;
        }

        /// <summary>
        /// キャプチャー操作をクリアする
        /// </summary>
        public void ClearCaptureCommand()
        {
            // Drops every command and playlist item but keeps the captures; _nextCommandId is left
            // as it is.
            this._captureCommandList.Clear();
            this._playList.Clear();

            OnCaptureCommandCleared();
            SetDirty(true);
        }

        /// <summary>
        /// キャプチャー操作をアンドゥする
        /// </summary>
        /// <param name="captureCommandList">キャプチャー操作リスト</param>
        /// <param name="voiceImageItemList">ＶｏｉＣｅＩｍａｇｅＩｔｅｍリスト</param>
        /// <param name="nextCommandId">次回のコマンドID</param>
        public void UndoCaptureCommand(List<ICaptureCommand> captureCommandList, List<VoiceImageItem> voiceImageItemList, int nextCommandId)
        {
            // Restores a saved state from copies of the given lists, so the caller's snapshot
            // stays untouched and can be applied again.
            this._captureCommandList = new List<ICaptureCommand>();
            foreach (ICaptureCommand command in captureCommandList)
            {
                if (command.Type == CaptureCommandType.Capture)
                {
                    CaptureCommand _command = new CaptureCommand(command.CommandId, command.ReferenceCaptureId);
                    _command.StartPosition = command.StartPosition;
                    _command.EndPosition = command.EndPosition;
                    this._captureCommandList.Add(_command);
                }
                else if (command.Type == CaptureCommandType.Tag)
                {
                    TagCommand tagCommand = (TagCommand)command;
                    TagCommand _tagCommand = new TagCommand(tagCommand.CommandId, tagCommand.ReferenceCaptureId, tagCommand.ReferenceCommandId);
                    _tagCommand.StartPosition = tagCommand.StartPosition;
                    _tagCommand.EndPosition = tagCommand.EndPosition;
                    _tagCommand.ColorType = tagCommand.ColorType;
                    _tagCommand.FontSize = tagCommand.FontSize;
                    _tagCommand.Text = tagCommand.Text;
                    _tagCommand.X = tagCommand.X;
                    _tagCommand.Y = tagCommand.Y;
                    this._captureCommandList.Add(_tagCommand);
                }
            }

            // The id counter is restored too, so ids handed out after the snapshot are handed out
            // again.
            this._nextCommandId = nextCommandId;

            this._playList = new List<VoiceImageItem>();
            // playList
            foreach (VoiceImageItem voiceImageItem in voiceImageItemList)
            {
                VoiceImageItem _voiceImageItem = new VoiceImageItem();
                _voiceImageItem.StartPosition = voiceImageItem.StartPosition;
                _voiceImageItem.PointerColor = voiceImageItem.PointerColor;
                _voiceImageItem.PointerVisible = voiceImageItem.PointerVisible;
                _voiceImageItem.ReferenceCommandId = voiceImageItem.ReferenceCommandId;

                List<VoiceImagePointer> voiceImagePointerList = new List<VoiceImagePointer>();

                // Restored pointers keep status, time, position, PointerId and Color.
                foreach (VoiceImagePointer voiceImagePointer in voiceImageItem.VoiceImagePointerList)
                {
                    VoiceImagePointer _voiceImagePointer = new VoiceImagePointer();
                    _voiceImagePointer.PointerId = voiceImagePointer.PointerId;
                    _voiceImagePointer.Color = voiceImagePointer.Color;
                    _voiceImagePointer.Status = voiceImagePointer.Status;
                    _voiceImagePointer.Time = voiceImagePointer.Time;
                    _voiceImagePointer.X = voiceImagePointer.X;
                    _voiceImagePointer.Y = voiceImagePointer.Y;
                    voiceImagePointerList.Add(_voiceImagePointer);
                }

                _voiceImageItem.VoiceImagePointerList = voiceImagePointerList;
                this._playList.Add(_voiceImageItem);
            }

            // The command list is sorted in case the snapshot was not in start order; playlist
            // order is kept as given.
            this._captureCommandList.Sort(CaptureCommandCompare);

            this.OnCaptureCommandUpdated(this._captureCommandList);
            this.SetDirty(true);
        }

        #region ユーザインタフェース支援

        /// <summary>
        /// 近傍にコマンドが存在するかどうかを確認する
        /// </summary>
        /// <param name="position">時刻</param>
        /// <param name="commandId">キャプチャコマンドID</param>
        /// <returns>true:存在する,false:存在しない</returns>
        public bool IsTooNearNeighbor(long position, int commandId)
        {
            // The window is inclusive on both sides: with a switch at 10000, positions 9500 to
            // 10500 count as too near and 10501 does not. Tags are ignored, and so is the command
            // with the given id.
            if (0 != this.CaptureCommandCount)
            {
                foreach (ICaptureCommand captureCommand in this._captureCommandList)
                {
                    if (captureCommand.Type == CaptureCommandType.Capture &&
                        commandId != captureCommand.CommandId &&
                        captureCommand.StartPosition - position <= 500 &&
                        captureCommand.StartPosition - position >= -500)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// キャプチャコマンドが最大個数以上かどうかを確認する
        /// </summary>
        /// <returns>true:最大個数以上,false:最大個数以上でない</returns>
        public bool IsMaxCaptureCommandCount()
        {
            if (MAX_CAPTURE_COMMAND_COUNT <= this.CaptureCommandCount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// キャプチャ操作の持続時間をリセットします。
        /// </summary>
        /// <param name="playTime">再生リストの終了点</param>
        public void ResetCaptureCommandDuration(long playTime)
        {
            // Sets each page switch's end to the next page's start and the last one's to playTime,
            // trims pointer tracks to their page, writes the new positions back into the stored
            // commands and lets CheckTagCommand clip the tags.
            if (0 == this.CaptureCommandCount)
            {
                return;
            }

            // Works on copies in stored order; with no capture infos the copies are empty, so the
            // branch below clears every command and the playlist.
            List<ICaptureCommand> commandList = this.GetCaptureCommandList(CaptureCommandType.Capture);
            if (0 == commandList.Count)
            {
                this._captureCommandList.Clear();
                this._playList.Clear();
                return;
            }
            else if (1 == commandList.Count)
            {
                // A single page always starts at 0.
                commandList[0].StartPosition = 0;
            }
            else
            {
                // With starts 0, 5000 and 12000 and playTime 20000, the ends become 5000, 12000
                // and 20000; the first page is pulled to 0 if it started later, and each page's
                // pointers past its new end are dropped.
                for (int i = 0; i < commandList.Count - 1; i++)
                {
                    commandList[i].EndPosition = commandList[i + 1].StartPosition;
                    if (i == 0 && commandList[i].StartPosition != 0)
                    {
                        commandList[i].StartPosition = 0;
                    }

                    this.DeleteVoiceImageItem(commandList[i].CommandId, commandList[i].EndPosition);
                }
            }

            commandList[commandList.Count - 1].EndPosition = playTime;

            // NOTE 再生リストの終了点より後のキャプチャーコマンドを削除
            commandList.RemoveAll(
                delegate(ICaptureCommand x)
                {
                    return (x.StartPosition > playTime); 
                });

            if (0 == commandList.Count)
            {
                this._captureCommandList.Clear();
                this._playList.Clear();
                return;
            }
            else
            {
                // The last remaining page's pointers are trimmed to its end, which is playTime.
                this.DeleteVoiceImageItem(commandList[commandList.Count - 1].CommandId, commandList[commandList.Count - 1].EndPosition);
            }

            // merge
            int j = 0;
            // Writes positions back in one forward scan: j never moves back, which relies on the
            // copies being in the same order as the stored page switches.
            foreach (ICaptureCommand capCommand in commandList)
            {
                for (; j < this.CaptureCommandCount; j++)
                {
                    if (this._captureCommandList[j].Type == CaptureCommandType.Capture
                        && this._captureCommandList[j].CommandId == capCommand.CommandId)
                    {
                        this._captureCommandList[j].StartPosition = capCommand.StartPosition;
                        this._captureCommandList[j].EndPosition = capCommand.EndPosition;

                        j++;
                        break;
                    }
                }
            }

            // [1-9170]ﾎﾞｲｽ付き画像タグコマンドエラー[01.xx_DVB]
            // 上記を修正
            // [calling explanation]
            // なんらかの理由でタグコマンドのEndPositionがおかしくなるため,
            // 位置を矯正する。
            this.CheckTagCommand();
        }

        /// <summary>
        /// タグコマンドの終了時間を取得するメソッド
        /// 開始から10000ms先かキャプチャーコマンドの終了時間又は
        /// キャプチャーコマンド内のタグコマンドが存在する始端時間小さい方を返す
        /// </summary>
        /// <param name="playerTime">再生位置</param>
        /// <returns>タグコマンドの時間</returns>
        public long GetAddTagCommandEndTime(long playerTime)
        {
            // With playerTime 30000 on a page at 28000–36000 that has a tag starting at 33000, the
            // limit goes 40000, then 36000, then 33000. Returns -1 when no page covers playerTime.
            long maximumPossibleEndTime = playerTime + 10000;
            // playerTime is a long, so this calls the private lookup by time below, not the public
            // lookup by int id.
            ICaptureCommand capCommand = GetCaptureCommand(playerTime);
            if (capCommand == null)
            {
                return -1;
            }

            if (maximumPossibleEndTime > capCommand.EndPosition)
            {
                maximumPossibleEndTime = capCommand.EndPosition;
            }

            // Only tags starting after playerTime can shorten the limit; a tag starting exactly at
            // playerTime does not.
            foreach (TagCommand tagCommand in GetRelationTagCommand(capCommand.CommandId))
            {
                if (playerTime < tagCommand.StartPosition &&
                    tagCommand.StartPosition < maximumPossibleEndTime)
                {
                    maximumPossibleEndTime = tagCommand.StartPosition;
                }
            }

            return maximumPossibleEndTime;
        }

        /// <summary>
        /// キャプチャコマンド内にタグが存在するかを取得するメソッド
        /// </summary>
        /// <param name="playerTime">再生位置</param>
        /// <returns>キャプチャコマンド内にタグが存在したらtrue、しなかったらfalse</returns>
        public bool IsExistTagCommand(long playerTime)
        {
            foreach (var cap in this.GetCaptureCommandList(CaptureCommandType.Tag))
            {
                // Spans are half-open: a tag at 5000–8000 covers 5000 but not 8000.
                if (cap.StartPosition <= playerTime && playerTime < cap.EndPosition)
                {
                    return true;
                }
            }

            return false;
        }

        private ICaptureCommand GetCaptureCommand(long playerTime)
        {
            // Returns the copy of the page switch whose half-open span holds playerTime, or null,
            // which includes the case of no capture infos.
            foreach (ICaptureCommand capCommand in GetCaptureCommandList(CaptureCommandType.Capture))
            {
                if (capCommand.StartPosition <= playerTime && playerTime < capCommand.EndPosition)
                {
                    return capCommand;
                }
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// キャプチャー情報の変更が完了したときに通知するデリゲート
    /// </summary>
    /// <param name="sender">イベントの発生元</param>
    /// <param name="e">イベントの状態</param>
    public delegate void CaptureImageImportCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
