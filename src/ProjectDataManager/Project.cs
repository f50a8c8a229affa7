/*
 * Loads and saves a project's settings as an XML file under the project folder, and passes the
 * load, save, dirty and dispose calls on to a set of sub data managers. Load reads the file, has
 * ProjectSettings parse it, loads each sub manager, and then PostLoad copies the parsed settings
 * into the Project fields. Save runs the reverse path: PreSave copies the fields into the shared
 * ProjectSettings, ToXml turns it into a string, the file is overwritten, and each sub manager
 * saves. Dirty state flows up from the sub managers through their IsDirtyPropertyChanged events,
 * and clearing the project's dirty state clears theirs too.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Threading;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;


namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// プロジェクトデータを管理するクラス
    /// </summary>
    public abstract class Project : DataManagerBase , IProject
    {
        #region メンバ
        /// <summary>
        /// Kept as an int rather than a bool because Interlocked.Exchange in SetDafCreatable has no
        /// bool overload; 0 means false and 1 means true.
        /// </summary>
        protected int isDafCreatable;

        /// <summary>
        /// DAPX出力指定の有無
        /// </summary>
        protected bool isDapx;

        /// <summary>
        /// 画像納期設定
        /// </summary>
        protected int limitsImageDeliveryType;

        /// <summary>
        /// モード
        /// </summary>
        protected int mode;

        /// <summary>
        /// ソースビデオファイルのビデオ情報
        /// </summary>
        protected VideoInfo sourceVideo;

        /// <summary>
        /// サブデータマネージャの配列
        /// </summary>
        protected IDataManagerBase[] subDataManagers;
        
        /// <summary>
        /// プロジェクトの種別
        /// </summary>
        protected int type;

        /// <summary>
        /// 動画ファイルに対応する対訳文ファイルへのパス
        /// </summary>
        /// <remarks>"この場合の動画ファイル"は5分割動画ファイルおよびその後の動画ファイル</remarks>
        protected string sourceLayersFilePath;

        /// <summary>
        /// DAPX出力指定値
        /// </summary>
        /// <remarks>
        /// 0: DAPX出力しない
        /// 1: DAPX出力する
        /// </remarks>
        protected int outputType;

        /// <summary>
        /// ビデオファイルをMP4形式で出力するかのフラグ
        /// </summary>
        protected bool mp4Conversion;
        #endregion

        #region メソッド
        /// <summary>
        /// 全てのサブデータマネージャを取得する
        /// </summary>
        /// <returns>サブデータマネージャの配列</returns>
        protected abstract IDataManagerBase[] GetSubDataManagers();
        /// <summary>
        /// 編集ファイルのコピーが可能か判定する
        /// </summary>
        protected abstract void CheckDafCreatable();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// プロジェクトのデータを管理するクラスを初期化する
        /// </summary>
        public Project()
        {
            // These defaults match the ProjectSettings constructor, so a project that has never
            // been loaded saves the same values that a fresh settings object holds.
            type = 1;
            isDafCreatable = 0;
            mode = 0;
            sourceVideo = null;
            limitsImageDeliveryType = 0;
            sourceLayersFilePath = string.Empty;
            outputType = 0;
            mp4Conversion = false;

            xmlLowerPath = AuthorMiddleRsc.PROJECT_XML_LOWER_PATH;
            option = new ProjectSettings();

            // The abstract override runs here, inside the base constructor and before any derived
            // constructor body. It can therefore rely only on derived field initializers and on
            // the values assigned above, and the array must exist before the events are hooked
            // below.
            subDataManagers = GetSubDataManagers();
            HookSubDataManagersEvent();
        }
        #endregion

        #region イベント
        /// <summary>
        /// 編集ファイルのコピー可否が変更された際に発生するイベント
        /// </summary>
        public event IsDafCreatablePropertyChangedEventHandler IsDafCreatablePropertyChanged;
        #endregion

        #region プロパティ
        /// <summary>
        /// 編集ファイルのコピー可否を取得する
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is daf creatable; otherwise, <c>false</c>.
        /// </value>
        public bool IsDafCreatable
        {
            get
            {
                // The field only ever holds 0 or 1, and any nonzero value reads as true.
                return 0 != this.isDafCreatable ;
            }
        }
        #endregion

        #region DAPX連携
        /// <summary>
        /// DAPX出力指定
        /// </summary>
        public bool IsDapx
        {
            // Held only in memory: PostLoad and PreSave never copy isDapx, so it is not written to
            // or read from the project XML.
            set { isDapx = value; }
            get { return isDapx; }
        }

        /// <summary>
        /// DAPX出力指定値
        /// </summary>
        /// <remarks>
        /// 0: DAPX出力しない
        /// 1: DAPX出力する
        /// </remarks>
        public int OutputType
        {
            get { return this.outputType; }
            set { this.outputType = value; }
        }
        #endregion

        #region MP4変換
        /// <summary>
        /// ビデオファイルをMP4形式で変換して出力するかのフラグ
        /// </summary>
        public bool MP4Conversion
        {
            get { return this.mp4Conversion; }
            set { this.mp4Conversion = value; }
        }
        #endregion


        #region オペレーション
        /// <summary>
        /// The order matters: the settings file is parsed, the sub managers load, the path is
        /// recorded, dirty state is cleared, and then PostLoad fills the fields from the parsed
        /// settings. If any step throws, projectPath stays unchanged.
        /// </summary>
        public override void Load(string projectPath)
        {
            // プロジェクトのXMLファイルを文字列として読み込む
            string projectXmlPath = Path.Combine(projectPath, xmlLowerPath);

            string xml;
            try
            {
                // A failure to open or read the file is wrapped as MdSystemException, while a
                // parse failure below becomes MdApplicationException, so callers can tell an I/O
                // problem from bad content.
                using (StreamReader r = new StreamReader(projectXmlPath, Encoding.UTF8))
                {
                    xml = r.ReadToEnd();
                    r.Close();
                }
            }
            catch (Exception ex)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
            }

            // プロジェクトのXMLを解析する
            try
            {
                // XMLの構文解析
                XmlDocument xmlDom = new XmlDocument();
                // With no resolver, external DTDs or entities are never fetched while the document
                // is parsed.
                xmlDom.XmlResolver = null;
                // This document serves only to check that the text is well-formed XML;
                // ProjectSettings.Parse then reads the values from the same string.
                xmlDom.LoadXml(xml);
                option.Parse(xml);
            }
            catch (Exception ex)
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
            }

            // サブプロジェクトのオプションをロードする
            foreach (IDataManagerBase dataManager in this.subDataManagers)
            {
                // VideoData に対するロード処理は不要になったため、スキップ
                if ("TalviTec.MediaDEPO.Author.ProjectDataManager.VideoData" == dataManager.GetType().ToString())
                {
                    continue;
                }
                dataManager.Load(projectPath); 
            }

            this.projectPath = projectPath;
            this.fileExists = true;
            // Clearing dirty state here also clears every sub manager's dirty state, because of
            // the SetDirty override below.
            this.SetDirty(false);

            PostLoad();
        }

        public override void Save()
        {
            // Update does not clear dirty state itself, so Save depends on the SetDirty call after
            // it.
            Update();
            this.SetDirty(false);
        }

        public void Update()
        {
            // projectPath is set only by a successful Load, so writing before loading is refused.
            if (this.projectPath == null)
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
            }
            string projectXmlPath = Path.Combine(this.projectPath, this.xmlLowerPath);

            // 項目を反映したオプションを作成し，XMLに書きこむ
            this.PreSave();

            string xml = this.option.ToXml();

            try
            {
                // The append argument is false, so the file is replaced rather than extended. If
                // the write throws, the method exits before any sub manager is saved.
                using (StreamWriter w = new StreamWriter(projectXmlPath, false, Encoding.UTF8))
                {
                    w.Write(xml);
                    w.Close();
                }
                fileExists = true;
            }
            catch (Exception ex)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
            }

            // サブプロジェクトのオプションをセーブする
            foreach (IDataManagerBase dataManager in this.subDataManagers)
            {
                dataManager.Save();
            }
        }

        public override void Dispose()
        {
            // The base is disposed before the sub managers.
            base.Dispose();
            foreach (IDataManagerBase dataManager in this.subDataManagers)
                dataManager.Dispose();
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// Every sub manager's dirty event goes to one handler, so a change in any of them marks
        /// the whole project dirty.
        /// </summary>
        protected virtual void HookSubDataManagersEvent()
        {
            foreach (IDataManagerBase dataManager in this.subDataManagers)
            {
                dataManager.IsDirtyPropertyChanged += new IsDirtyPropertyChangedEventHandler(this.IsDirtyProperty_Changed);
            }
        }
        #endregion

        #region プロパティセット
        /// <summary>
        /// 編集ファイルのコピー可否を設定する
        /// </summary>
        /// <param name="isDafCreatable">if set to <c>true</c> [is daf creatable].</param>
        protected void SetDafCreatable(bool isDafCreatable)
        {
            // The exchange sets the new value and returns the old one in a single atomic step, so
            // the event fires only on a real transition. For example, with the field at 0,
            // SetDafCreatable(true) gets 0 back and raises the event, and a second call gets 1
            // back and stays silent.
            if (isDafCreatable)
            {
                if (0 == Interlocked.Exchange(ref this.isDafCreatable, 0x1))
                {
                    OnIsDafCreatablePropertyChanged(isDafCreatable);
                }
            }
            else
            {
                if (0x1 == Interlocked.Exchange(ref this.isDafCreatable, 0))
                {
                    OnIsDafCreatablePropertyChanged(isDafCreatable);
                }
            }
        }
        
        /// <summary>
        /// 編集ファイルのコピー可否が変更された際に発生するイベント処理
        /// </summary>
        /// <param name="isDafCreatable">if set to <c>true</c> [is daf creatable].</param>
        protected void OnIsDafCreatablePropertyChanged(bool isDafCreatable)
        {
            // The null check skips raising the event when no handler is attached.
            if( null != IsDafCreatablePropertyChanged )
            {
                IsDafCreatablePropertyChanged(this, new IsDafCreatablePropertyChangedEventArgs(isDafCreatable));
            }
        }

        /// <summary>
        /// Sub managers are cleared only when the project becomes clean. Setting the project dirty
        /// leaves their flags alone.
        /// </summary>
        protected override void SetDirty(bool isDirty)
        {
            if (!isDirty)
            {
                foreach (IDataManagerBase dataManager in this.subDataManagers)
                    dataManager.ClearDirty();
            }
            base.SetDirty(isDirty);
        }

        protected void IsDirtyProperty_Changed(object sender, IsDirtyPropertyChangedEventArgs e)
        {
            // Only a change to dirty is passed upward. A sub manager that becomes clean does not
            // make the project clean.
            if (e.IsDirty)
            {
                SetDirty(true);
            }
        }
        #endregion

        #region 実装支援メソッド
        /// <summary>
        /// The option object is created as ProjectSettings in the constructor, which is why these
        /// casts are expected to succeed. isDafCreatable is assigned directly here, so loading does
        /// not raise IsDafCreatablePropertyChanged.
        /// </summary>
        protected override void PostLoad()
        {
            type = ((ProjectSettings)this.option).Type;
            mode = (int)((ProjectSettings)this.option).Mode;
            isDafCreatable = Convert.ToInt32(((ProjectSettings)this.option).IsDafCreatable);
            if (((ProjectSettings)this.option).SourceVideo != null)
            {
                // A new VideoInfo is built from the path and duration, so the field and the
                // settings object do not share one instance.
                sourceVideo = new VideoInfo(((ProjectSettings)this.option).SourceVideo.Path, ((ProjectSettings)this.option).SourceVideo.Duration);
            }
            // The bool becomes 1 or 0. PreSave turns it back with Convert.ToBoolean, so any
            // nonzero value such as 2 is saved as true and reloads as 1.
            limitsImageDeliveryType = Convert.ToInt32(((ProjectSettings)this.option).LimitsImageDeliveryType);
            sourceLayersFilePath = ((ProjectSettings)this.option).SourceLayersFilePath;
            outputType = ((ProjectSettings)this.option).OutputType;
            mp4Conversion = ((ProjectSettings)this.option).MP4Conversion;
        }

        /// <summary>
        /// Each Project field is copied into the shared ProjectSettings in the reverse direction of
        /// PostLoad. Integer fields are cast back to their settings types.
        /// </summary>
        protected override void PreSave()
        {
            ((ProjectSettings)this.option).Type = type;
            ((ProjectSettings)this.option).Mode = (VideoProjectMode)mode;
            ((ProjectSettings)this.option).IsDafCreatable = IsDafCreatable;
            // A null sourceVideo clears the setting, and ToXml then writes an empty path and a
            // duration of -1.
            if (sourceVideo != null)
            {
                ((ProjectSettings)this.option).SourceVideo = new VideoInfo(sourceVideo.Path, sourceVideo.Duration);
            }
            else
            {
                ((ProjectSettings)this.option).SourceVideo = null;
            }
            ((ProjectSettings)this.option).LimitsImageDeliveryType = Convert.ToBoolean(limitsImageDeliveryType);
            ((ProjectSettings)this.option).SourceLayersFilePath = sourceLayersFilePath;
            ((ProjectSettings)this.option).OutputType = this.outputType;
            ((ProjectSettings)this.option).MP4Conversion = this.mp4Conversion;
        }
        #endregion
    }

    /// <summary>
    /// プロジェクトの設定を表すクラス
    /// </summary>
    public class ProjectSettings : IXmlString
    {
        /// <summary>
        /// Holds the settings that are read from and written to the project XML. Most flags are
        /// stored as bools here, while Project keeps some of them as ints.
        /// </summary>
        private bool _isDafCreatable;
        private bool _limitsImageDeliveryType;
        /// <summary>
        /// モード
        /// </summary>
        private VideoProjectMode _mode;
        private RecordingDateTime _recordingDateTime;
        /// <summary>
        /// プロジェクトの種別
        /// </summary>
        private int _type;
        /// <summary>
        /// ソースビデオファイルのビデオ情報
        /// </summary>
        private VideoInfo _videoInfo;
        /// <summary>
        /// 動画ファイルに対応する対訳文ファイルへのパス
        /// </summary>
        private string _sourceLayersFilePath;

        /// <summary>
        /// DAPX出力指定値
        /// </summary>
        /// <remarks>
        /// 0: DAPX出力しない
        /// 1: DAPX出力する
        /// </remarks>
        private int _outputType;

        /// <summary>
        /// ビデオファイルをMP4形式で変換して出力するかのフラグ
        /// </summary>
        private bool _mp4Conversion;

        /// <summary>
        /// These defaults apply when nothing has been parsed yet. They are also what a field keeps
        /// when Parse does not assign it, for example _videoInfo when the file has no valid source
        /// video.
        /// </summary>
        public ProjectSettings()
        {
            _mode = VideoProjectMode.VideoOnly;
            _type = 1;
            _isDafCreatable = false;
            _videoInfo = null;
            _limitsImageDeliveryType = false;
            _recordingDateTime = null;
            _sourceLayersFilePath = string.Empty;
            _outputType = 0;
            _mp4Conversion = false;
        }

        /// <summary>
        /// モード
        /// </summary>
        public VideoProjectMode Mode
        {
            get
            {
                return this._mode;
            }
            set
            {
                this._mode = value;
            }
        }

        /// <summary>
        /// プロジェクトの種別
        /// </summary>
        public int Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        /// <summary>
        /// 編集ファイルのコピー可否
        /// </summary>
        public bool IsDafCreatable
        {
            get
            {
                return this._isDafCreatable;
            }
            set
            {
                this._isDafCreatable = value;
            }
        }

        /// <summary>
        /// 画像納期設定の値を取得または指定する
        /// </summary>
        public bool LimitsImageDeliveryType
        {
            get { return this._limitsImageDeliveryType; }
            set { this._limitsImageDeliveryType = value; }
        }

        /// <summary>
        /// ソースビデオファイルのビデオ情報
        /// </summary>
        public VideoInfo SourceVideo
        {
            get
            {
                return this._videoInfo;
            }
            set
            {
                this._videoInfo = value;
            }
        }

        /// <summary>
        /// 収録日時
        /// </summary>
        public RecordingDateTime RecordingDateTime
        {
            get
            {
                return this._recordingDateTime;
            }
            set
            {
                this._recordingDateTime = value;
            }
        }

        /// <summary>
        /// 動画ファイルに対応する対訳文ファイルへのパス
        /// </summary>
        /// <remarks>"この場合の動画ファイル"は5分割動画ファイルおよびその後の動画ファイル</remarks>
        public string SourceLayersFilePath
        {
            get
            {
                return this._sourceLayersFilePath;
            }
            set
            {
                this._sourceLayersFilePath = value;
            }
        }

        /// <summary>
        /// DAPX出力指定値
        /// </summary>
        /// <remarks>
        /// 0: DAPX出力しない
        /// 1: DAPX出力する
        /// </remarks>
        public int OutputType
        {
            get
            {
                return this._outputType;
            }
            set
            {
                this._outputType = value;
            }
        }

        /// <summary>
        /// ビデオファイルをMP4形式で変換して出力するかのフラグ
        /// </summary>
        public bool MP4Conversion
        {
            get
            {
                return this._mp4Conversion;
            }
            set
            {
                this._mp4Conversion = value;
            }
        }

        /// <summary>
        /// プロジェクトの設定を表すオブジェクトをXML形式の文字列に変換する
        /// </summary>
        /// <returns>XML形式の文字列</returns>
        public string ToXml()
        {
            try
            {
                XmlWriter xw;
                XmlWriterSettings ws = new XmlWriterSettings();
                ws.Encoding = Encoding.UTF8;
                ws.IndentChars = " ";
                ws.Indent = true;
                ws.NewLineChars = "\r\n";
                // The writer's own declaration is turned off because one is written by hand below.
                // Since the writer targets a StringBuilder, it would otherwise report UTF-16
                // rather than the UTF-8 used for the file.
                ws.OmitXmlDeclaration = true;

                // XML宣言を出力
                StringBuilder sb;
                sb = new StringBuilder();
                // Encoding.UTF8.WebName is "utf-8", which matches the StreamWriter encoding used
                // in Update.
                sb.AppendFormat("<?xml version=\"1.0\" encoding=\"{0}\" ?>\r\n", Encoding.UTF8.WebName);

                xw = XmlWriter.Create(sb, ws);
                xw.WriteStartDocument();

                xw.WriteStartElement("projectSettings");
                xw.WriteElementString("type", _type.ToString());
                xw.WriteElementString("mode", ((int)_mode).ToString());
                // Booleans are written as 0 or 1 here and for limitsImageDeliveryType, which is
                // the form Parse reads back with int.Parse.
                xw.WriteElementString("dafCreatable", Convert.ToInt32(_isDafCreatable).ToString());
                if (_videoInfo != null)
                {
                    xw.WriteElementString("sourceVideoPath", _videoInfo.Path);
                    xw.WriteElementString("sourceVideoDuration", _videoInfo.Duration.ToString());
                }
                else
                {
                    // An empty path with a duration of -1 is the marker that Parse reads back as
                    // "no source video".
                    xw.WriteElementString("sourceVideoPath", string.Empty);
                    xw.WriteElementString("sourceVideoDuration", "-1");
                }
                xw.WriteElementString("sourceLayersFilePath", _sourceLayersFilePath);
                xw.WriteElementString("outputType", this._outputType.ToString());
                // This flag is written as "True" or "False" rather than as a number, which is why
                // Parse reads it with bool.Parse.
                xw.WriteElementString("mp4Conversion", this._mp4Conversion.ToString());
                xw.WriteElementString("limitsImageDeliveryType", Convert.ToInt32(_limitsImageDeliveryType).ToString());

                // The recording dates are written only when they are set, and always as a pair,
                // which matches the check in Parse that requires both.
                if (_recordingDateTime != null)
                {
                    xw.WriteElementString("recordingStartDateTime", _recordingDateTime.Start.ToString(AuthorMiddleRsc.DATE_TIME_FORMAT));

                    xw.WriteElementString("recordingEndDateTime", _recordingDateTime.End.ToString(AuthorMiddleRsc.DATE_TIME_FORMAT));
                }

                xw.WriteEndElement();

                xw.Close();

                return sb.ToString();
            }
            finally
            {
            }
        }

        /// <summary>
        /// プロジェクトの設定を表すXMLを解析する
        /// </summary>
        /// <param name="xml">プロジェクトの設定を表すXML</param>
        public void Parse(string xml)
        {
            XmlUtility xmlUtil = new XmlUtility(xml);

            // type, mode and dafCreatable must be present as integers, or int.Parse throws and the
            // load fails. The mode integer is cast to the enum without a range check.
            int type = int.Parse(xmlUtil.GetInnerText("/projectSettings/type"));
            VideoProjectMode mode = (VideoProjectMode)int.Parse(xmlUtil.GetInnerText("/projectSettings/mode"));
            bool isDafCreatable = Convert.ToBoolean(int.Parse(xmlUtil.GetInnerText("/projectSettings/dafCreatable")));

            string sourceVideoPath = xmlUtil.GetInnerText("/projectSettings/sourceVideoPath");
            string sourceVideoDuration = xmlUtil.GetInnerText("/projectSettings/sourceVideoDuration");

            string videoPath;
            long duration;
            // Both conditions must hold for "no video". For example, "" with "-1" gives a null
            // path, while a path of "a.mp4" with "0" goes to the else branch. In that second case
            // the assignment below then skips it, because the duration is not positive.
            if (sourceVideoPath == "" && long.Parse(sourceVideoDuration) <= 0)
            {
                videoPath = null;
                duration = -1;
            }
            else
            {
                videoPath = sourceVideoPath;
                duration = long.Parse(sourceVideoDuration);
            }

            string sourceLayersFilePath;
            int outputType;
            bool mp4Conversion;
            
            string tmpImageDelivery = xmlUtil.GetInnerText("/projectSettings/limitsImageDeliveryType");
            bool limitsImageDeliveryType = false;
            // A null result counts as an absent element and leaves the flag false. Any nonzero
            // integer reads as true.
            if (tmpImageDelivery != null)
            {
                limitsImageDeliveryType = Convert.ToBoolean(int.Parse(tmpImageDelivery));
            }

            string dateStart = xmlUtil.GetInnerText("/projectSettings/recordingStartDateTime");
            string dateEnd = xmlUtil.GetInnerText("/projectSettings/recordingEndDateTime");
            RecordingDateTime recordingDateTime = null;
            // The recording period is built only when both elements are present. DateTime.Parse
            // uses the current culture to read the text that ToXml wrote with
            // AuthorMiddleRsc.DATE_TIME_FORMAT.
            if (dateStart != null && dateEnd != null)
            {
                DateTime start = DateTime.Parse(dateStart);
                DateTime end = DateTime.Parse(dateEnd);
                recordingDateTime = new ProjectDataManager.RecordingDateTime(start, end);
            }

            sourceLayersFilePath = xmlUtil.GetInnerText("/projectSettings/sourceLayersFilePath");
            outputType = int.Parse(xmlUtil.GetInnerText("/projectSettings/outputType"));
            // bool.Parse ignores case, so it accepts the "True" and "False" text that ToXml
            // writes.
            mp4Conversion = bool.Parse(xmlUtil.GetInnerText("/projectSettings/mp4Conversion"));
            

            // Every value is parsed into a local before any field is assigned, so a parse
            // exception earlier in the method leaves this object's fields unchanged.
            this._type = type;
            this._mode = mode;
            this._isDafCreatable = isDafCreatable;
            // A VideoInfo is created only when there is a path and a positive duration. Otherwise
            // _videoInfo keeps whatever value it held before this call.
            if (videoPath != null && 0 < duration)
            {
                this._videoInfo = new VideoInfo(videoPath, duration);
            }
            this._limitsImageDeliveryType = limitsImageDeliveryType;
            this._recordingDateTime = recordingDateTime;
            this._sourceLayersFilePath = sourceLayersFilePath;
            this._outputType = outputType;
            this._mp4Conversion = mp4Conversion;
        }
    }
}
