/*
 * Manages a project's streaming media entries. Each entry is held in a SortedDictionary under an
 * integer ID, and its media file is copied into a project folder when it is added. State is
 * persisted through an MdMaterial option: PostLoad turns its Sources into entries numbered 1..n,
 * and PreSave writes them back in ID order. Most mutators first require FileExists and end in
 * UpdateLastModified, which stamps the modification time and marks the data dirty. Read methods
 * hand out clones, and adds, updates, removals and clears raise events.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;
using System.IO;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// ストリーミング情報を格納、管理するクラスです。
    /// </summary>
    public class VideoData : DataManagerBase, IVideoData
    {
        #region const 定義

        // ストリーミング情報項目
        private const int MIN_TITLE = 1;
        /// <summary>
        /// Both validators enforce a title of 1 to 20 characters and a description of at most 50.
        /// The URL only has to be non-empty.
        /// </summary>
        private const int MAX_TITLE = 20;
        private const int MAX_DISCRIPTION = 50;
        private const int MIN_URL = 1;
        private const int MAX_URL = 255;

        #endregion

        #region enum 定義
        //対応するビデオの形式
        [Flags()]
        private enum VideoFormat
        {
            /// <summary>
            /// Each format is a separate bit, so several can be combined with OR. Unknown uses a
            /// bit apart from the others.
            /// </summary>
            MPEG1 = 0x00000001,
            MPEG2 = 0x00000002,
            AVI = 0x00000004,
            DV = 0x00000008,
            WAVE = 0x00000010,
            WMF = 0x00000020,
            Unknown = 0x00008000
        }


        #endregion


        #region private 変数

        /// <summary>
        /// ストリーミングリスト。
        /// KeyにStreamingId、Streaming情報をValueとして格納。
        /// </summary>
        private readonly SortedDictionary<int, IStreaming> _streamingDictionary;
        #endregion

        #region constructor

        /// <summary>
        /// VideoDataクラスの新しいインスタンスを初期化します。メディア素材XMLのパスを初期化します。
        /// </summary>
        public VideoData()
        {
            xmlLowerPath = AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH;
            // The material type is fixed to WebMedia for every instance. The dictionary must be
            // created before InitStreamingDic, which clears it.
            option = new MdMaterial();
            //メディア種類にメディア素材をセット
            ((MdMaterial)option).MaterialType = (int)FolderType.WebMedia;
            //メディア素材IDを初期化
            _maxStreamingId = 0;
            //ストリーミングリストのDictionary初期化
            _streamingDictionary = new SortedDictionary<int, IStreaming>(); 
            //IDの最大を初期化
            InitStreamingDic();
        }
        #endregion

        #region override

        /// <summary>
        /// システムデータを保存します。
        /// </summary>
        public override void Save()
        {
            // Nothing is written while fileExists is false, for example after ClearStreamingVideo,
            // and the dirty flag is left as it was.
            if (fileExists == false)
            {
                return;
            }
            base.Save();
        }
        #endregion

        #region Public 関数
        
        /// <summary>
        /// ストリーミング情報を削除する。
        /// </summary>
        public void RemoveStreamingVideo(int streamingId)
        {
            //ファイル有無チェック
            if (FileExists == false)
            {
                throw new InvalidOperationException();
            }

            // An unknown ID returns without any change. The last remaining entry cannot be
            // removed, so at least one always stays.
            IStreaming prmSterming = GetStreamingVideo(streamingId);

            if (prmSterming == null)
            {
                return;
            }
            if (_streamingDictionary.Count == 1)
            {
                throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_STREAMING_COUNT_MIN);
            }
            //ストリーミング情報のMapから削除
            _streamingDictionary.Remove(streamingId);
            //ファイル削除
            
            File.Delete(prmSterming.Url);
            //ディレクトリが0ならディレクトリも削除
            if (Directory.GetFiles(Path.GetDirectoryName(prmSterming.Url)).Length == 0)
            {
                // After the media file at Url is deleted, its folder is deleted too once it holds
                // no files. The removed entry is not passed to the event.
                Directory.Delete(Path.GetDirectoryName(prmSterming.Url));
            }

            OnStreamingVideoRemoved();
            UpdateLastModified();
        }

        /// <summary>
        /// ストリーミング情報を追加する。
        /// </summary>
        /// <param name="streaming">追加するストリーミング情報</param>
        /// <returns>追加したストリーミング情報のID</returns>      
        public int AddStreamingVideo(IStreaming streaming)
        {
            // The argument is validated before any file is copied, so a rejected entry leaves no
            // file behind.
            if (FileExists == false)
            {
                throw new InvalidOperationException();
            }
            // 追加なしの場合は異常終了
            if (streaming == null)
            {
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, ""));
            }

            //追加時はファイルも同時に追加する
            ValidateStreaming(streaming);
            string tmpStreamingPath = "";
            string tmpFileName = "";
            //URLのパスを追加
            FolderType tmpFoldType = streaming.FolderType;
            // Only FolderType.WmvFile selects a destination, the WMV folder under the project.
            // That folder is created on demand.
            switch (tmpFoldType)
            {                
                case FolderType.WmvFile:
                    tmpStreamingPath = Path.Combine(projectPath, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH);
                    break;                
                default:
                    break;
            }
            
            if (Directory.Exists(tmpStreamingPath) == false)
            {
                Directory.CreateDirectory(tmpStreamingPath);
            }

            try
            {
                // Copy returns a random name without extension. A copy failure is rethrown as a
                // new MdApplicationException that carries only the message.
                tmpFileName = Copy(streaming.Url, tmpStreamingPath);
            }
            catch(MdApplicationException mdEx)
            {
                throw new MdApplicationException(mdEx.Message);
            }

            Streaming tmpStreaming = new Streaming();

            tmpStreaming.Description = streaming.Description;
            tmpStreaming.BandWidthType = streaming.BandWidthType;
            tmpStreaming.FolderType = streaming.FolderType;
            tmpStreaming.PlayerType = streaming.PlayerType;
            tmpStreaming.Title = streaming.Title;
            //ストリーム情報には拡張子つきのURLを登録
            tmpFileName = tmpFileName + new FileInfo(streaming.Url).Extension;
            tmpStreaming.Url = Path.Combine(tmpStreamingPath, tmpFileName);

            // IDs grow from the highest one handed out and are not reused after a removal within
            // one load.
            _maxStreamingId++;
            tmpStreaming.Id = _maxStreamingId;  

            _streamingDictionary.Add(tmpStreaming.Id, tmpStreaming);
            // Listeners receive a clone, not the stored object.
            IStreaming checkStreaming = this.GetStreamingVideo(tmpStreaming.Id);
            OnStreamingVideoAdded(checkStreaming);
            UpdateLastModified();
            return tmpStreaming.Id;

        }

        /// <summary>
        /// ストリーミング情報を更新する。
        /// </summary>
        /// <param name="streaming">更新するストリーミング情報</param>
        public void UpdateStreamingVideo(IStreaming streaming)
        {
            //ファイル有無チェック
            if (FileExists == false)
            {
                throw new InvalidOperationException();
            }
            // 追加なしの場合は異常終了
            if (streaming == null)
            {
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, ""));
            }

            // Only Title, Description, PlayerType and BandWidthType come from the argument. Id
            // selects the entry, and the stored Url and FolderType stay unchanged. Url must still
            // be non-empty to pass validation.
            ValidateStreamingUPDATE(streaming);
            int updateID = streaming.Id;
            IStreaming updateStreaming;

            try
            {
                // An unknown Id makes the indexer throw, which is reported as
                // MdDataNotFoundException. The stored entry is then replaced by the edited clone.
                updateStreaming = (IStreaming)_streamingDictionary[updateID].Clone();
            }
            catch (Exception )
            {
                throw new MdDataNotFoundException(AuthorMiddleRsc.MSG_EX_STREAMING_NOT_FIND);
            }

            updateStreaming.Title = streaming.Title;
            updateStreaming.Description = streaming.Description;
            updateStreaming.PlayerType = streaming.PlayerType;
            updateStreaming.BandWidthType = streaming.BandWidthType;


            _streamingDictionary[updateID] = updateStreaming;
            IStreaming checkStreaming = this.GetStreamingVideo(updateID);
            OnStreamingVideoUpdated(checkStreaming);
            UpdateLastModified();
        }

        /// <summary>
        /// すべてのストリーミング情報を削除する。
        /// </summary>
        public void ClearStreamingVideo()
        {
            // Does not check FileExists. Every project subfolder is handed to DeleteVideo, which
            // removes known media folders whole, removes only the thumbnails of the web folder,
            // and leaves other folders alone.
            _streamingDictionary.Clear();
            string[] deleteFolder = Directory.GetDirectories(projectPath);
            foreach (string deletePath in deleteFolder)
            {
                DeleteVideo(deletePath);
            }          
            // With fileExists false, later Save calls write nothing and the guarded methods throw.
            // The dirty flag is therefore set directly, because UpdateLastModified would throw
            // here.
            fileExists = false;
            OnStreamingVideoCleared();
            SetDirty(true);
        }

        #endregion

        #region public 関数(プロパティ)

        /// <summary>
        /// 登録しているストリーミング情報をすべて取得する
        /// </summary>
        public IStreaming[] GetAllStreamingVideo()
        {
            // Clones come out in ascending ID order, because the dictionary is sorted. Each entry
            // is cast to Streaming before it is cloned.
            IStreaming [] tmpArry = new IStreaming[_streamingDictionary.Count];
            int i = 0;
            foreach( IStreaming vd in _streamingDictionary.Values)
            {
                tmpArry[i] = (IStreaming)((Streaming)vd).Clone();
                i++;
            }
            return tmpArry;
        }

        /// <summary>
        /// 特定のストリーミング情報を取得する
        /// </summary>
        public IStreaming GetStreamingVideo(int streamingId)
        {
            if (_streamingDictionary.ContainsKey(streamingId) == false)
            {
                return null;
            }
            // Returns a clone, or null for an unknown ID, so callers cannot change stored entries
            // through it.
            return (IStreaming)_streamingDictionary[streamingId].Clone();
        }
       #endregion

        #region event

        /// <summary>
        /// ストリーミング情報が追加された際に発生する。
        /// </summary>
        public event StreamingUpdatedEventHandler StreamingVideoAdded;

        /// <summary>
        /// ストリーミング情報が更新された際に発生する。
        /// </summary>
        public event StreamingUpdatedEventHandler StreamingVideoUpdated;

        /// <summary>
        /// ストリーミング情報が削除された際に発生する。
        /// </summary>
        public event EventHandler StreamingVideoRemoved;

        /// <summary>
        /// すべてのストリーミング情報が削除された際に発生する。
        /// </summary>
        public event EventHandler StreamingVideoCleared;

        #endregion

        #region インスタンスメソッド(その他)
        /// <summary>
        /// コンテンツがサムネイル、もしくは目次情報を含んでいるかどうかを設定します。
        /// </summary>
        /// <param name="option">目次情報もしくはサムネール情報</param>
        /// <param name="isOn">目次情報もしくはサムネール情報を含んでいるかどうか</param>
        /// <exception cref="InvalidOperationException">ファイルが存在しない場合、又は対象外のオプションの場合。</exception>
        public void SetOptionFlag(OptionFlag option, bool isOn)
        {
            //ファイル有無チェック   
            if (FileExists == false)
            {
                throw new InvalidOperationException();
            }

            // Only TimeIndex and SyncSlide are accepted. Setting ORs the flag's bits into
            // OptionFlag, and clearing ANDs with their complement, leaving other bits untouched.
            // Any other value throws InvalidOperationException.
            switch (option)
            {
                case OptionFlag.TimeIndex:
                case OptionFlag.SyncSlide:
                    if (isOn)
                    {
                        ((MdMaterial)this.option).OptionFlag = ((int)option | ((MdMaterial)this.option).OptionFlag);
                    }
                    else
                    {
                        ((MdMaterial)this.option).OptionFlag = (~(int)option & ((MdMaterial)this.option).OptionFlag);
                    }
                    UpdateLastModified();
                    break;
                default:
                    // 将来機能を拡張する際に対象項目を追加するときのために、
                    // defaultは残しておく。
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 指定したオプションフラグがONかどうかを調べます。
        /// </summary>
        /// <param name="optionFlag">オプションフラグ</param>
        /// <returns>ONならtrue、OFFならfalse</returns>
        public bool GetOptionFlag(OptionFlag optionFlag)
        {
            int flag = ((MdMaterial)option).OptionFlag;
            // True when any bit of the given flag is set. Unlike SetOptionFlag, this works without
            // FileExists.
            return ((flag & (int)optionFlag) != 0);
        }
        #endregion インスタンスメソッド(その他)

        #region プロパティ(情報)
        /// <summary>
        /// 動画の長さを取得します。
        /// 没プロパティ
        /// </summary>
        public long Duration
        {
            get
            {
                // Reads DataSize from the material option.
                return ((MdMaterial)option).DataSize;
            }
        }
        #endregion プロパティ(情報)

        #region プロパティ(更新時刻)
        /// <summary>
        /// 動画素材の最終更新時刻を取得します。
        /// </summary>
        public DateTime LastModified
        {
            get { return ((MdMaterial)option).ModifiedDateTime; }
        }

        /// <summary>
        /// 動画素材の最終更新時刻を更新します。
        /// </summary>
        public void UpdateLastModified()
        {
            // Every method that ends here therefore also requires FileExists. The local clock time
            // is stored and the data is marked dirty.
            if (FileExists == false)
            {
                throw new InvalidOperationException();
            }
            DateTime nowTime = DateTime.Now;
            ((MdMaterial)option).ModifiedDateTime = nowTime;
            SetDirty(true);
        }
        #endregion プロパティ(更新時刻)

        #region プロパティ(動画素材)
        /// <summary>
        /// 最大ID
        /// </summary>
        private int _maxStreamingId;
        #endregion プロパティ(動画素材)

        /// <summary>
        /// 指定したコピー元ファイル名に対し、指定フォルダ内で重複しない名前を決め、
        /// コピー元ファイルを元にして新規ファイルを作成します。
        /// 作成したファイルの属性は、読み取り専用以外はコピー元の内容と同じになります。
        /// </summary>
        /// <param name="sourceFilePath">コピー元ファイルのフルパス名。</param>
        /// <param name="destFolderPath">コピー先のフォルダのパス名。</param>
        /// <returns>ファイル名のみ</returns>
        protected string Copy(string sourceFilePath, string destFolderPath)
        {
            // 重複しない一意なファイル名を設定
            string uniqueFileName = Path.GetFileNameWithoutExtension( Path.GetRandomFileName());
            // The random name's own extension is dropped in favour of the source's extension. New
            // names are drawn while a file of that name already exists in the folder.
            string uniqueFullPath = Path.Combine(destFolderPath, uniqueFileName + Path.GetExtension(sourceFilePath));
            while (File.Exists(uniqueFullPath))
            {
                uniqueFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                uniqueFullPath = Path.Combine(destFolderPath, uniqueFileName + Path.GetExtension(sourceFilePath));
            }

            // コピーを実行
            try
            {
                // File.Copy does not overwrite. Failures become MdApplicationException, with the
                // message appended to a fixed prefix.
                File.Copy(sourceFilePath, uniqueFullPath);
            }
            catch (Exception e)
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_COPY_FAILED + e.Message);
            }

            // 作成したファイルの属性を変更し、読み取り専用属性を解除しておく
            File.SetAttributes(uniqueFullPath, File.GetAttributes(uniqueFullPath) & ~FileAttributes.ReadOnly);

            // Returns only the bare name, without folder or extension. The copy was made writable
            // above, because File.Delete, used in RemoveStreamingVideo, fails on read-only files.
            return uniqueFileName;

        }
        /// <summary>
        /// ストリーミング情報の各値の検証をします。
        /// </summary>
        /// <param name="streaming">検証するストリーミング情報</param>
        protected void ValidateStreaming(IStreaming streaming)
        {
            //バリデーター 
            if (streaming.Title == "" || streaming.Title == null ||
                streaming.Title.Length > MAX_TITLE)
            {
                // A title that is empty, null or longer than 20 characters is rejected. Comparing
                // null with == does not throw, and Length is read only after both tests have
                // passed.
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MIN_MAX,
                    AuthorMiddleRsc.MSG_EX_STREAMING_PARAM_TITLE_FAIL, MIN_TITLE, MAX_TITLE));
            }

            if (streaming.Description == null ||
                 streaming.Description.Length > MAX_DISCRIPTION)
            {
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX,
                    AuthorMiddleRsc.MSG_EX_STREAMING_PARAM_DESCRIPT_FAIL,
                     MAX_DISCRIPTION));
            }

            if (streaming.Url == null || streaming.Url == "")
            {
                //ファイル登録は必須
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MIN_MAX,
                    AuthorMiddleRsc.MSG_EX_STREAMING_PARAM_URL_OVER, MIN_URL, MAX_URL));
            }

            //Wmv形式は検証文を追加する
            if (streaming.PlayerType == PlayerType.WindowsMedia)
            {
                // For Windows Media entries, the source file must exist before copying; otherwise
                // MdApplicationException is thrown.
                if (File.Exists(streaming.Url) == false)
                {
                    throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_NOT_FOUND);
                }

                if (wmvChecker(streaming.Url) == false)
                {
                    throw new MdOperationForbiddenException(string.Format(AuthorMiddleRsc.MSG_EX_STREAMING_PARAM_PLAYER_FAIL, 
                        new FileInfo(streaming.Url).Name));
                }
            }
        }

        private bool wmvChecker(string checkPath)
        {
            //検証できていないため、trueを返す
            return true;
        }

        /// <summary>
        /// ストリーミング情報の各値の検証をします。
        /// </summary>
        /// <param name="streaming">検証するストリーミング情報</param>
        protected void ValidateStreamingUPDATE(IStreaming streaming)
        {
            //バリデーター 
            if (streaming.Title == "" || streaming.Title == null ||
                streaming.Title.Length > MAX_TITLE)
            {
                // Same title, description and URL rules as ValidateStreaming, but without the file
                // checks. UpdateStreamingVideo never reads Url from the argument.
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MIN_MAX,
                    AuthorMiddleRsc.MSG_EX_STREAMING_PARAM_TITLE_FAIL, MIN_TITLE, MAX_TITLE));
            }

            if (streaming.Description == null ||
                 streaming.Description.Length > MAX_DISCRIPTION)
            {
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX,
                    AuthorMiddleRsc.MSG_EX_STREAMING_PARAM_DESCRIPT_FAIL,
                     MAX_DISCRIPTION));
            }

            if (streaming.Url == null || streaming.Url == "")
            {
                //ファイル登録は必須
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MIN_MAX,
                    AuthorMiddleRsc.MSG_EX_STREAMING_PARAM_URL_OVER, MIN_URL, MAX_URL));
            }
        }

        private void DeleteVideo(string deletePath)
        {
            //ディレクトリ情報から削除対象の有無を検証
            DirectoryInfo dir = new DirectoryInfo(deletePath);
            // Only the folder's own name is compared with the known folder names, using exact,
            // case-sensitive matching.
            string tmpFolder = dir.Name;

            //Webの場合サムネイルの中身だけ消す
            if (tmpFolder == AuthorMiddleRsc.WEB_FOLDER_LOWER_PATH &&
                Directory.Exists(Path.Combine(deletePath, AuthorMiddleRsc.THUMB_FOLDER_LOWER_PATH)))
            {
                // For the web folder, only its thumbnail subfolder is deleted, recursively; the
                // rest stays.
                deletePath = Path.Combine(deletePath, AuthorMiddleRsc.THUMB_FOLDER_LOWER_PATH);
                Directory.Delete(deletePath, true);
                return;
            }

            if (tmpFolder == AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH || 
                tmpFolder == AuthorMiddleRsc.QT_FOLDER_LOWER_PATH || 
                tmpFolder == AuthorMiddleRsc.HELIX_FOLDER_LOWER_PATH ||
                tmpFolder == AuthorMiddleRsc.MATERIAL_FOLDER_LOWER_PATH ||
                tmpFolder == AuthorMiddleRsc.MBASE_FOLDER_LOWER_PATH ||
                tmpFolder == AuthorMiddleRsc.VOICEINDEX_FOLDER_LOWER_PATH)
            {
                // Known media folders are deleted with everything inside them. Any other folder is
                // left alone.
                Directory.Delete(deletePath, true);
                return;
               
            }

            return;
        }

        /// <summary>
        /// ストリーミング情報が新たに追加されたときのイベントを通知します。
        /// </summary>
        /// <param name="streaming">追加された</param>
        protected void OnStreamingVideoAdded(IStreaming streaming)
        {
            // Handlers run synchronously. Nothing is raised when nobody has subscribed.
            if (StreamingVideoAdded != null)
            {
                StreamingVideoAdded(this, new StreamingUpdatedEventArgs(streaming));
            }
        }

        /// <summary>
        /// ストリーミング情報が更新されたときのイベントを通知します。
        /// </summary>
        /// <param name="streaming">更新された</param>
        protected void OnStreamingVideoUpdated(IStreaming streaming)
        {
            if (StreamingVideoUpdated != null)
            {
                StreamingVideoUpdated(this, new StreamingUpdatedEventArgs(streaming));
            }
        }

        /// <summary>
        /// ストリーミング情報が削除されたときのイベントを通知します。
        /// </summary>
        protected void OnStreamingVideoRemoved()
        {
            if (StreamingVideoRemoved != null)
            {
                StreamingVideoRemoved(this, new EventArgs());
            }
        }
        /// <summary>
        /// ストリーミング情報が全削除されたときのイベントを通知します。
        /// </summary>
        protected void OnStreamingVideoCleared()
        {
            if (StreamingVideoCleared != null)
            {
                StreamingVideoCleared(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Streamingディクショナリをオブジェクト化する時のID初期化
        /// </summary>
        private void InitStreamingDic()
        {
            // Called from the constructor and from PostLoad, so each load numbers entries from 1
            // again.
            _streamingDictionary.Clear();
            _maxStreamingId = 0;
        }

        /// <summary>
        /// システムデータからの読み込み後に呼び出されます。
        /// </summary>
        protected override void PostLoad()
        {
            base.PostLoad();
            // base.PostLoad has already filled option. Each source's SourceId is overwritten with
            // its position in the array, 1..n, and a Streaming is built from it together with the
            // project path.
            MdSource[] sources = ((MdMaterial)option).Sources;

            InitStreamingDic();

            foreach (MdSource item in sources)
            {
                int newID = Interlocked.Increment(ref _maxStreamingId);
                item.SourceId = newID;
                
                _streamingDictionary.Add(item.SourceId, new Streaming(projectPath,item));
            }
        }

        /// <summary>
        /// システムデータへの書き込みの直前に呼び出されます。
        /// </summary>
        protected override void PreSave()
        {
            base.PreSave();
            // Sources is rebuilt from clones in ID order. IDs freed by earlier removals leave no
            // gaps, and the next PostLoad numbers the entries 1..n.
            MdSource[] sources = new MdSource[_streamingDictionary.Count];
            IStreaming[] vdArry = GetAllStreamingVideo();
            for (int i = 0 ; i < sources.Length; i++)
            {
                sources[i] = ((Streaming)vdArry[i]).GetSourceClone();
            }
            ((MdMaterial)option).Sources = sources;
        }


    }
}
