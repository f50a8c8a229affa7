/*
 * Keeps one project open at a time for an authoring tool. It opens a packed project file by
 * extracting it into a work folder, saves that folder back into an archive, creates new empty
 * projects, and builds a DAF from the open project. The open, save and DAF entry points run on
 * worker threads and share the single usingAsync flag: a second call while one is running throws,
 * and each callback clears the flag before raising its completed event with any exception. The
 * current project, its extracted folder, its file path, projectLoadComplete and isDirty are shared
 * by all paths. A project must be opened or created before save or DAF creation, and opening or
 * creating first calls Dispose, which deletes the previously extracted folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;    //AsyncCompletedEventHandlerのため
using System.Threading; //Interlockedのため

using System.IO;    //ファイルパス用
using System.Configuration; //AppSettings用

using TalviTec.MediaDEPO.Author.DafConvert;
using TalviTec.MediaDEPO.Author.ProjectConvert;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Author.SettingsManager;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.ProjectManager
{
    /// <summary>
    /// キオスクシステムデポツール機能マネージャクラス。
    /// <para>
    /// インスタンスメソッド、イベント、プロパティはマルチスレッドで実行する
    /// アプリケーションプロセスでは一度に１スレッドリクエストのみ受け付ける
    /// （非同期実行をしている間は、非同期を行っている以外のメソッドは呼び出して
    /// はならない＝同時に２つ以上のインスタンスメソッドを呼び出しても同期化は
    /// できない）。同期／非同期は各メソッドの説明に記述する。
    /// </para>
    /// </summary>
    public abstract class ToolMgr : DepoMgr, IToolMgr
    {
        #region Field and Constructor

        /// <summary>
        /// Archive/Extractが必要
        /// </summary>
        protected IProjectArchive projectArchive = null;

        /// <summary>
        /// projectArchiveへのロックオブジェクト
        /// </summary>
        protected object lockProjectArchive;

        /// <summary>
        /// 現在開いているプロジェクト
        /// </summary>
        protected IProject project = null;

        /// <summary>
        /// projectへのロックオブジェクト
        /// </summary>
        protected object lockProject;

        /// <summary>
        /// 現在開いているプロジェクトのドキュメントルート(なければnull)
        /// </summary>
        protected string currentProjectPath = null;

        /// <summary>
        /// プロジェクトファイルがロード完了したなら１
        /// </summary>
        /// <remarks>プロジェクトのロードは非同期で行われるため</remarks>
        protected int projectLoadComplete;

        /// <summary>
        /// 現在開いているプロジェクトのパス(なければnull)
        /// </summary>
        /// <remarks>lockCurrentProjectFilePathでロックをしてから使用すること</remarks>
        protected string currentProjectFilePath = null;

        /// <summary>
        /// currentProjectFilePathへのロックオブジェクト
        /// </summary>
        protected object lockCurrentProjectFilePath;

        /// <summary>
        /// CreateDafの中断要求が来ていたら１
        /// </summary>
        protected int isAbortingFlag = 0;

        /// <summary>
        /// 現在開いているプロジェクトのIsDirtyプロパティ
        /// </summary>
        /// <remarks>
        /// 基本的にはIsDirtyの値を返すが、AbortExceptionなどでプロジェクトの
        /// 更新を行う直前にエラーが起こった場合、changeFlagはfalseのままIsDirty
        /// をfalseに変更できないため、これを考慮した設計にしている。
        /// </remarks>
        protected int isDirty = 0;

        /// <summary>
        /// Only OpenProject copies this onto the new project object, before Load; CreateNewProject
        /// does not use it.
        /// </summary>
        protected bool isDapx = false;

        /// <summary>
        /// DAF変換を別プロセスで行う場合true
        /// </summary>
        private bool isOtherProcessConvert = true;

        #endregion

        #region Construct and Initialize

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ToolMgr()
        {
            // Initialize must run first because it creates the lock objects; a lock statement on a
            // still-null lock field would throw ArgumentNullException.
            Initialize(null);

            // Only the value "false" in any letter case switches conversion in-process; a missing,
            // empty or other value keeps the separate-process default, e.g. "False" selects
            // RealConvert and "no" does not.
            string s = ConfigurationSettings.AppSettings[APP_KEY_IS_OTHER_PROCESS];
            if (!string.IsNullOrEmpty(s) && s.ToLower() == "false")
            {
                isOtherProcessConvert = false;
            }
        }

        /// <summary>
        /// 初期化を行う。
        /// </summary>
        private void Initialize(IProjectArchive projectArchive)
        {
            // Puts every field into the no-project state with fresh lock objects; the archiver
            // passed here is null from the constructor.
            this.projectArchive = projectArchive;
            this.lockProjectArchive = new object();

            this.project = null;
            this.lockProject = new object();

            this.currentProjectPath = null;

            this.currentProjectFilePath = null;
            this.lockCurrentProjectFilePath = new object();

            this.isDirty = 0;
            this.isAbortingFlag = 0;
        }

        /// <summary>
        /// プロジェクトオブジェクトの生成を行う。<br/>
        /// プロジェクトファイルの種別を判断する方法は管理機のプロセスによって異なるため
        /// 抽象メソッドにしておく。
        /// </summary>
        /// <param name="projectType"></param>
        /// <returns></returns>
        protected abstract IProject GetProject(int projectType);

        /// <summary>
        /// 設定オブジェクトを取得する。
        /// </summary>
        /// <returns></returns>
        protected abstract IDepoSettings GetDepoSettings();

        #endregion

        #region Event

        /// <summary>DAF(デジタルアーカイブファイル)作成非同期実行完了時に発生</summary>
        public event AsyncCompletedEventHandler CreateDafCompleted;

        /// <summary>プロジェクトのオープン要求終了時（成功／失敗）に発生</summary>
        public event AsyncCompletedEventHandler OpenProjectCompleted;

        /// <summary>プロジェクトの保存要求終了時（成功／失敗）に発生</summary>
        public event AsyncCompletedEventHandler SaveProjectCompleted;

        /// <summary>IsDirtyのフラグの値が変わった時に発生するイベントのハンドラ</summary>
        public event IsDirtyPropertyChangedEventHandler IsDirtyPropertyChanged;

        /// <summary>DAF変換の進捗通知時に発生</summary>
        public event System.EventHandler<System.EventArgs> ProgressEvent;

        #endregion

        #region プロパティ

        /// <summary>プロジェクトを保存していないときtrue</summary>
        public bool IsDirty
        {
            // SetDirty only ever stores 0 or 1, so any nonzero value is treated as dirty.
            get 
            {
                if (0 == this.isDirty)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// IsDirtyのフラグを下ろす
        /// </summary>
        public void ClearDirty()
        {
            // SetDirty(false) also calls the project's ClearDirty, so a project must be open when
            // this is called.
            SetDirty(false);
        }

        /// <summary>
        /// 保存要求を実行しただけで保存が完了していないとき1。この値をInterlocked.Exchangeで
        ///  0/1 すると 0->1へのExchangeのときイベントOnIsDirtyPropertyChangedが呼ばれる。
        /// </summary>
        protected void SetDirty(bool isDirty)
        {
            if (isDirty)
            {
                // Exchange returns the previous value, so the event fires only on a 0 to 1
                // transition; repeated true calls raise nothing.
                if (0 == Interlocked.Exchange(ref this.isDirty, 1))
                {
                    OnIsDirtyPropertyChanged(isDirty);
                }
            }
            else
            {
                // The project's own flag is cleared first so it agrees with the manager, then the
                // event fires only when the manager flag actually goes from 1 to 0.
                this.project.ClearDirty();
                if (1 == Interlocked.Exchange(ref this.isDirty, 0))
                {
                    OnIsDirtyPropertyChanged(isDirty);
                }
            }
        }

        //Note:現在この関数はスレッドセーフではない
        /// <summary>
        /// プロジェクトのIsDirtyが変更された時に発生するイベントのInvockerメソッド。
        /// </summary>
        protected void OnIsDirtyPropertyChanged(bool isDirty)
        {
            // Runs on whichever thread called SetDirty, which can be a worker thread from
            // OpenProject, SaveProject or the project's own notification.
            if (IsDirtyPropertyChanged != null)
            {
                IsDirtyPropertyChanged(this, new IsDirtyPropertyChangedEventArgs(isDirty));
            }
        }

        /// <summary>
        /// プロジェクトのIsDirtyが変更された時に発生するイベントのハンドラ。
        /// マルチスレッドで呼ばれる
        /// </summary>
        protected void Project_IsDirtyPropertyChanged(object sender, IsDirtyPropertyChangedEventArgs e)
        {
            // Only a change to dirty is forwarded; a project reporting clean never clears the
            // manager flag, which is cleared only through SetDirty(false) on save, ClearDirty or
            // creation, or reset by Dispose.
            if (e.IsDirty)
            {
                SetDirty(true);
            }
        }

        /// <summary>
        /// Read by OpenProject when it builds the next project, so setting it affects only projects
        /// opened afterwards.
        /// </summary>
        public bool IsDapx 
        {
            get { return isDapx; }
            set { isDapx = value; }
        }

        /// <summary>現在開いているプロジェクト</summary>
        public IProject Project
        {
            get { return project; }
        }

        /// <summary>現在開いているプロジェクトファイルのパス</summary>
        public string CurrentProjectFile
        {
            // Null before any open and after Dispose; set by OpenProject, and by SaveProject only
            // when it is asked to change the current file.
            get { return currentProjectFilePath; }
        }

        #endregion

        #region アプリキー

        /// <summary>
        /// Configuration key read once in the constructor to choose between ProxyConvert and
        /// RealConvert.
        /// </summary>
        private const string APP_KEY_IS_OTHER_PROCESS = "IsOtherProcessConvert";
        
        #endregion

        #region DAF(デジタルアーカイブファイル)作成処理

        /// <summary>
        /// 非同期で現在のプロジェクトの情報を参照し、それの示すデータ一式をパッケージ化した
        /// DAF(デジタルアーカイブファイル)を作成する。<br/>
        /// アーカイブが終了した(成功／失敗)ときCreateDafCompleteを発生して通知する<br/>
        /// 現在は現在のプロジェクトに基づいたDAFの新規作成のみに対応。
        /// </summary>
        /// <param name="dafFilePath">作成する DAF の絶対パス</param>
        /// <param name="outputType">DAFの導出条件</param>
        /// <exception cref="System.InvalidOperationException">
        /// 非同期実行時に処理が終わっていないのに再度非同期実行しようとしたとき。<br/>
        /// プロジェクトのロードが終わっていないのにDAF作成しようとしたとき。
        /// </exception>
        /// <exception cref="AbortException">プロジェクト更新中にAbortが呼ばれたとき</exception>
        /// <exception cref="MdApplicationException">プロジェクトにメディアファイルが一つもない</exception>
        public void CreateDafAsync(string dafFilePath, int outputType)
        {
            // The exchange sets the shared flag and returns the old value; 0 means no open, save
            // or DAF operation is running. The flag stays 1 until CreateDafCallback clears it.
            if (Interlocked.Exchange(ref this.usingAsync, 1) == 0)
            {
                CreateDafCaller dele = new CreateDafCaller(CreateDaf);
                // BeginInvoke runs CreateDaf on a pool thread; the delegate itself is passed as
                // the state object so the callback can call EndInvoke on it.
                dele.BeginInvoke(dafFilePath, outputType, new AsyncCallback(CreateDafCallback), dele);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        /// DAF作成（または導出の確認）非同期操作の作成元スレッドとは異なるスレ
        /// ッドで実行されるイベントハンドラ<br/>
        /// CreateDafCompletedを発生して通知する
        /// </summary>
        private void CreateDafCallback(IAsyncResult ar)
        {
            // EndInvoke rethrows anything CreateDaf threw, including AbortException, and the
            // exception is handed to subscribers as the event's Error.
            CreateDafCaller caller = (CreateDafCaller)ar.AsyncState;
            Exception vException = null;
            try
            {
                caller.EndInvoke(ar);
            }
            catch (System.Exception ex)
            {
                vException = ex; //例外をイベントパラメータから受け取れるようにしておく
            }
            finally
            {
                // The flag is cleared before the event fires, so a CreateDafCompleted handler may
                // start the next async operation.
                Interlocked.Exchange(ref this.usingAsync, 0);
            }

            if (this.CreateDafCompleted != null)
            {
                // Cancelled is passed as false even after an abort; callers see an abort only as
                // an AbortException in Error.
                this.CreateDafCompleted(this, new AsyncCompletedEventArgs(vException, false, null));
                                          //例外, 中断した場合？必ずfalse,
            }
        }

        /// <summary>DAFファイルの作成(非同期)を中断する。</summary>        
        public void CreateDafAbort()
        {
            // The flag is set first so CreateDaf stops at its pre-archive check even if neither
            // worker object exists yet; each existing worker is then aborted under the same lock
            // used to create and clear it.
            Interlocked.Exchange(ref this.isAbortingFlag, 1);
            lock (this.lockProjectArchive)
            {
                if (null != this.projectArchive)
                {
                    this.projectArchive.Abort();
                }
            }
            // lockProxyConvert guards dafConvert, which exists only while CreateDaf is converting.
            lock (this.lockProxyConvert)
            {
                if (null != this.dafConvert)
                {
                    this.dafConvert.Abort();
                }
            }
        }

        /// <summary>
        /// 現在のプロジェクトをもとにDAF(デジタルアーカイブファイル)を作成する。
        /// </summary>
        /// <param name="dafFilePath">作成する DAF の絶対パス</param>
        /// <exception cref="System.InvalidOperationException">
        /// プロジェクトのロードが終わっていないのにDAF作成しようとしたとき
        /// </exception>
        private void CreateDaf(string dafFilePath, int outputType)
        {
            // 導出条件をプロジェクトに保存
            project.OutputType = outputType;

            // MP4コンバートフラグをプロジェクトに保存
            IDepoSettings depoSettings = new DepoSettings();
            // Settings are read from a new DepoSettings here, not from GetDepoSettings; both this
            // and OutputType are written to the project before the load check, so a project object
            // must already exist.
            project.MP4Conversion = depoSettings.MP4Conversion;

            //マネージャの取消し要求フラグを降ろしておく
            Interlocked.Exchange(ref this.isAbortingFlag, 0);

            // projectLoadComplete is 1 only after OpenProject or CreateNewProject has published
            // every field.
            if (this.projectLoadComplete == 0)
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
            }

            //作業ファイルを作成するフォルダを取得
            string workFolder = GetWorkFolder();

            // ProfileNo in this parameter object may be forced to 0 by the single-source check
            // below.
            DafParameter dafParam = GetDafParameter();  //コンバートパラメータ取得
            // Only a free name is chosen here; the archive is written to it later and the outer
            // finally deletes it.
            string tempFilePath = GetTempFilePath(workFolder);  //tempファイルのパス

            // Writes the project object's data into its files before those files are read below
            // and archived.
            this.project.Update(); //プロジェクトの更新。プロジェクトオブジェクトのデータを各種設定ファイルへ書｡

            ConvertParameter cp;

            //メタデータチェック

            string strTmpFilePath = string.Empty;
            // strTmpFilePath and strTmpSourcePath track the latest copy made, and its original
            // relative path, so an audio entry can reuse a copy of the same file.
            string strTmpSourcePath = string.Empty;

            // The metadata step runs when either source list file exists; both lists are then
            // deserialized.
            if (File.Exists(Path.Combine(currentProjectPath, @"project\videoSrc.xml"))
                || File.Exists(Path.Combine(currentProjectPath, @"project\audioSrc.xml")))
            {
                long duration = 0;
                List<VideoSrc> srcList = MediaSrcSerializer.VideoSourceDeeserialize(Path.Combine(currentProjectPath, @"project\videoSrc.xml"));
                List<AudioSrc> audioSrcList = MediaSrcSerializer.AudioSourceDeeserialize(Path.Combine(currentProjectPath, @"project\audioSrc.xml"));

                // For each relative video path, the file in the project's wmv folder is copied to
                // a random name in the work folder and the entry is repointed to that copy; rooted
                // paths are left as they are.
                if (srcList.Count > 0)
                {
                    foreach (VideoSrc videoSrc in srcList)
                    {
                        if (!string.IsNullOrEmpty(videoSrc.FilePath) && !Path.IsPathRooted(videoSrc.FilePath))
                        {
                            string strNewFilename = Path.GetRandomFileName() + Path.GetExtension(videoSrc.FilePath);
                            strTmpFilePath = Path.Combine(workFolder, strNewFilename);

                            // CombineInsideFolder throws MdApplicationException when the relative
                            // path resolves outside the wmv folder, for example "..\x.mp4".
                            File.Copy(CombineInsideFolder(Path.Combine(currentProjectPath, "wmv"), videoSrc.FilePath), strTmpFilePath, true);
                            strTmpSourcePath = videoSrc.FilePath;
                            videoSrc.FilePath = strTmpFilePath;
                        }
                        // Every video entry adds its duration, copied or not.
                        duration += videoSrc.Duration;
                    }
                }

                // 無音の長さがキオスクが強制してるおかしい値になってるので音声ファイルは計算しない
                bool isCalcuAudioDuration = false;
                // Audio durations count only when the videos total zero, so with any video present
                // the total stays the video sum.
                if (duration == 0)
                {
                    isCalcuAudioDuration = true;
                }

                foreach (AudioSrc audioSrc in audioSrcList)
                {
                    // A narration entry whose path does not exist is redirected to web\narration
                    // under the project root with the same file name, and no copy is made.
                    if (audioSrc.IsNarration && !File.Exists(audioSrc.FilePath))
                    {
                        audioSrc.FilePath = Path.Combine(currentProjectPath, "web\\narration", Path.GetFileName(audioSrc.FilePath));
                    }
                    else
                    {
                        // Relative non-narration audio either reuses the last copy or is copied to
                        // a new random name in the work folder.
                        if (!string.IsNullOrEmpty(audioSrc.FilePath) && !Path.IsPathRooted(audioSrc.FilePath))
                        {
                            // strTmpFilePath holds the last copy, if any. When the audio entry
                            // names that same file, it is pointed at that copy and no new file is
                            // copied. This is what makes the single-source check below able to see
                            // equal paths; any other audio file gets a copy of its own.
                            if (string.IsNullOrEmpty(strTmpFilePath) || audioSrc.FilePath != strTmpSourcePath)
                            {
                                string strNewFilename = Path.GetRandomFileName() + Path.GetExtension(audioSrc.FilePath);
                                strTmpFilePath = Path.Combine(workFolder, strNewFilename);

                                // This comparison is case-sensitive: ".wma" is read from the doc
                                // folder, while any other extension, including ".WMA", is read
                                // from the wmv folder.
                                if (Path.GetExtension(audioSrc.FilePath) == ".wma")
                                {
                                    File.Copy(CombineInsideFolder(Path.Combine(currentProjectPath, "doc"), audioSrc.FilePath), strTmpFilePath, true);
                                }
                                else
                                {
                                    File.Copy(CombineInsideFolder(Path.Combine(currentProjectPath, "wmv"), audioSrc.FilePath), strTmpFilePath, true);
                                }
                                strTmpSourcePath = audioSrc.FilePath;
                            }

                            // Whether a new copy was made or the last one was reused, the entry
                            // now points at strTmpFilePath.
                            audioSrc.FilePath = strTmpFilePath;
                        }
                    }

                    // With the videos totalling zero, each audio entry, narration included, adds
                    // its duration.
                    if (isCalcuAudioDuration)
                    {
                        duration += audioSrc.Duration;
                    }
                }

                //MP4コンバートありの場合とプロジェクトのソースが１つで変換要素がない（無音、異なる時間）の場合は、ProfileNo.を0（MP4直）にする
                if (!project.MP4Conversion
                    && srcList.Count == 1 && audioSrcList.Count == 1 
                    && srcList[0].FilePath == audioSrcList[0].FilePath 
                    && Path.GetExtension(srcList[0].FilePath).ToLower() == ".mp4"
                    && duration == srcList[0].Duration && duration == srcList[0].OriginalDuration)
                {
                    // Chosen only when MP4 conversion is off, there is exactly one video and one
                    // audio entry sharing one path (the reused copy), the extension is .mp4 in any
                    // case, and the total equals both Duration and OriginalDuration. Example:
                    // video 60000 and original 60000, audio of the same file; the total stays
                    // 60000, so profile 0. With original 90000 the settings profile is kept.
                    dafParam.ProfileNo = 0;
                }

            }


            // The only point where the flag is checked; an abort arriving later reaches the
            // archiver or converter through their Abort calls.
            if (1 == this.isAbortingFlag)
            {//アーカイブ前に中断要求を受け取っていたら何もしない
                throw new AbortException("CreateDaf Aborted.");
            }

            // The outer finally removes the temporary archive whatever happens in archiving or
            // conversion.
            try
            {
                #region プロジェクトのアーカイブ
                try
                {
                    lock (this.lockProjectArchive)
                    {
                        if (null == this.projectArchive)
                        {
                            // Created lazily and published under the lock so CreateDafAbort can
                            // reach it, while Archive itself runs outside the lock so an abort is
                            // not blocked waiting for it.
                            this.projectArchive = new ProjectArchive(workFolder);
                        }
                    }
                    this.projectArchive.Archive(this.currentProjectPath, tempFilePath);
                }
                finally //例外時でも確実に取り除く
                {
                    lock (this.lockProjectArchive)
                    {
                        // Cleared even on failure so a later abort targets nothing and the next
                        // operation builds a fresh archiver.
                        this.projectArchive = null;
                    }
                }

                // Runs only after the archive succeeded; its result feeds the converter below.
                cp = this.Convert(dafParam);
                #endregion

                #region 最適化導出
                try
                {
                    lock (this.lockProxyConvert)
                    {
                        if (null == this.dafConvert)
                        {
                            // Separate-process mode uses ProxyConvert; only the in-process
                            // RealConvert gets its progress forwarded through ProgressEvent.
                            if (this.isOtherProcessConvert)
                            {
                                this.dafConvert = new ProxyConvert();
                            }
                            else
                            {
                                this.dafConvert = new RealConvert();
                                this.dafConvert.ProgressEvent += new EventHandler<EventArgs>(dafConvert_ProgressEvent);
                            }

                        }
                    }

                    // The converter is disposed when CreateDafFromProject returns or throws; the
                    // field still refers to it until the finally sets it to null.
                    using (this.dafConvert)
                    {
                        this.dafConvert.CreateDafFromProject(dafFilePath, workFolder, cp, tempFilePath);
                    }
                }
                finally
                {
                    lock (this.lockProxyConvert)
                    {
                        if (!this.isOtherProcessConvert)
                        {
                            // Unsubscribes only in the mode that subscribed; a new delegate
                            // instance removes the earlier one because delegate equality compares
                            // target and method.
                            this.dafConvert.ProgressEvent -= new EventHandler<EventArgs>(dafConvert_ProgressEvent);
                        }

                        this.dafConvert = null;
                    }
                }

                #endregion
            }
            finally
            {///一時ファイルを除き取る
                try
                {
                    // File.Delete does not throw for a missing file, and any other failure is
                    // swallowed so it does not replace the outcome of the conversion.
                    File.Delete(tempFilePath);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>フォルダ内の相対パスをフルパスにする（フォルダ外を指す場合は例外）</summary>
        private static string CombineInsideFolder(string baseFolder, string relativePath)
        {
            // The base gets a trailing separator so a sibling such as "C:\p\wmvX" cannot pass the
            // prefix test for "C:\p\wmv". GetFullPath collapses ".." before the test:
            // "..\doc\a.wma" under C:\p\wmv\ becomes C:\p\doc\a.wma and throws. A rooted
            // relativePath replaces the base in Path.Combine, so it must itself lie inside the
            // folder.
            string basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_INVALID_PROJECT_FILE);
            }
            return fullPath;
        }

        /// <summary>
        /// Forwards the converter's progress with the converter as sender, on the converter's
        /// thread.
        /// </summary>
        void dafConvert_ProgressEvent(object sender, EventArgs e)
        {
            if (this.ProgressEvent != null)
            {
                this.ProgressEvent(sender, e);
            }
        }

        /// <summary>CreateDafで使用するデリゲート型</summary>
        private delegate void CreateDafCaller(string dafFilePath, int outputType); 

        #endregion

        #region プロジェクトの新規作成、ロード、保存処理

        /// <summary>
        /// 非同期で、プロジェクトファイルを開き、プロジェクトを表すオブジェクトに
        /// プロジェクトを読み込む。<br/>
        /// 
        /// 現在開いているプロジェクトは閉じられる<br/>
        /// 読み込みが終了した(成功／失敗)ときOpenProjectCompleteを発生して通知する
        /// </summary>
        /// <param name="projectFilePath">プロジェクトファイルのフルパス</param>
        /// <exception cref="System.InvalidOperationException">
        /// 非同期実行時に処理が終わっていないのに再度非同期実行しようとしたとき
        /// </exception>
        public void OpenProjectAsync(string projectFilePath)
        {
            // Same single-operation gate as CreateDafAsync; OpenProject runs on a pool thread and
            // OpenProjectCallback clears the flag.
            if (Interlocked.Exchange(ref this.usingAsync, 1) == 0)
            {
                OpenProjectCaller dele = new OpenProjectCaller(OpenProject);
                dele.BeginInvoke(projectFilePath, new AsyncCallback(OpenProjectCallback), dele);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        ///  OpenProject()の非同期操作の作成元スレッドとは異なるスレ
        ///  ッドで実行されるイベントハンドラ<br/>
        ///  OpenProjectCompletedを発生して通知する
        /// </summary>
        private void OpenProjectCallback(IAsyncResult ar)
        {
            // EndInvoke rethrows any failure from OpenProject, which is passed as the event's
            // Error after the flag is cleared.
            OpenProjectCaller caller = (OpenProjectCaller)ar.AsyncState;
            Exception vException = null;
            try
            {
                caller.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                vException = ex; //例外をイベントパラメータから受け取れるようにしておく
            }
            finally
            {
                Interlocked.Exchange(ref this.usingAsync, 0);
            }

            //プロジェクトのオープン完了イベント発生
            if (this.OpenProjectCompleted != null)
            {
                this.OpenProjectCompleted(this, new AsyncCompletedEventArgs(vException, false, null));
                                          //例外, 中断した場合？必ずfalse,
            }
        }


        /// <summary>
        /// 非同期で、プロジェクトをパッケージ化し、指定したプロジェクトファイルに
        /// 保存する。<br/>
        /// 保存が終了した(成功／失敗)ときSaveProjectCompleteを発生して通知する
        /// </summary>
        /// <param name="projectFilePath">プロジェクトファイルのフルパス</param>
        /// <exception cref="System.InvalidOperationException">
        /// projectFilePathがnull、非同期実行時に処理が終わっていないのに再度非同期実行
        /// しようとしたとき。
        /// </exception>
        public void SaveProjectAsync(string projectFilePath)
        {
            // A null path is not checked here; SaveProject throws on the worker and the
            // InvalidOperationException arrives through SaveProjectCompleted.
            if (Interlocked.Exchange(ref this.usingAsync, 1) == 0)
            {
                SaveProjectCaller dele = new SaveProjectCaller(SaveProject);
                dele.BeginInvoke(projectFilePath, new AsyncCallback(SaveProjectCallback), dele);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        /// 非同期で、プロジェクトをパッケージ化し、プロジェクトのオープン時指定した
        /// プロジェクトファイルに保存する。<br/>
        /// 保存が終了した(成功／失敗)ときSaveProjectCompleteを発生して通知する
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// projectFilePathがnull、非同期実行時に処理が終わっていないのに再度非同期実行
        /// しようとしたとき。
        /// </exception>
        public void SaveProjectAsync()
        {
            // Saves to the file the project was opened from or last saved to; for a new project
            // never saved this is null, so the save fails through the event.
            SaveProjectAsync(this.currentProjectFilePath);
        }

        /// <summary>
        ///  SaveProject()の非同期操作の作成元スレッドとは異なるスレ
        ///  ッドで実行されるイベントハンドラ<br/>
        ///  SaveProjectCompletedを発生して通知する
        /// </summary>
        private void SaveProjectCallback(IAsyncResult ar)
        {
            // Same pattern as the other callbacks: rethrown exceptions become the event's Error
            // and the shared flag is cleared first.
            SaveProjectCaller caller = (SaveProjectCaller)ar.AsyncState;
            Exception vException = null;
            try
            {
                caller.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                vException = ex; //例外をイベントパラメータから受け取れるようにしておく
            }
            finally
            {
                Interlocked.Exchange(ref this.usingAsync, 0);
            }

            //プロジェクトの保存完了イベント発生
            if (this.SaveProjectCompleted != null)
            {
                this.SaveProjectCompleted(this, new AsyncCompletedEventArgs(vException, false, null));
                                          //例外, 中断した場合？必ずfalse,
            }
        }

        /// <summary>
        /// 現在開いているプロジェクトを閉じ、展開先のディレクトリを削除する。<br/>
        /// 保存されていない変更は破棄される。
        /// </summary>
        public void Dispose()
        {
            // The handler is detached before disposing so later notifications from the old project
            // no longer set the manager's dirty flag.
            if (this.project != null)
            {
                this.project.IsDirtyPropertyChanged -= new IsDirtyPropertyChangedEventHandler(this.Project_IsDirtyPropertyChanged);
                this.project.Dispose();
            }

            try
            {
                if (this.currentProjectPath != null)
                {
                    // Deleting the extracted folder throws away any unsaved edits. Errors are
                    // swallowed so the state below is always reset.
                    Directory.Delete(this.currentProjectPath, true);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reset directly, without raising IsDirtyPropertyChanged; projectLoadComplete 0
                // makes SaveProject and CreateDaf refuse until the next open or create.
                Interlocked.Exchange(ref this.isDirty, 0);
                Interlocked.Exchange(ref this.projectLoadComplete, 0);

                lock (this.lockProject)
                {
                    // Cleared under lockProject, the same lock OpenProject and CreateNewProject
                    // use to publish a new project.
                    this.project = null;
                    this.currentProjectPath = null;
                }

                lock (this.lockCurrentProjectFilePath)
                {
                    this.currentProjectFilePath = null;
                }
            }
        }

        /// <summary>ルート相対パスで指定されたプロジェクトファイルを開く</summary>
        /// <param name="projectFilePath">プロジェクトファイルのフルパス</param>
        /// <exception cref="MdApplicationException">プロジェクトファイルパスに問題</exception>
        /// <exception cref="MdSystemException">処理失敗</exception>
        private void OpenProject(string projectFilePath)
        {
            //現在開いているプロジェクトがあれば閉じる
            //開いたプロジェクトが保存されていなくても破棄される点に注意
            this.Dispose();

            // By now Dispose has already cleared the previous project, so if extraction or loading
            // below fails, no project is left open.
            string projectPath;
            int projectType;
            IProject tmpProject;
            string workFolder = GetWorkFolder();

            //プロジェクトのアーカイブファイルの展開
            try
            {
                lock (this.lockProjectArchive)
                {
                    if (null == this.projectArchive)
                    {
                        this.projectArchive = new ProjectArchive(workFolder);
                    }
                }
                // Extract unpacks the file into the work folder and returns the extracted root;
                // the archiver is published under the lock meanwhile, so CreateDafAbort can reach
                // it.
                projectPath = this.projectArchive.Extract(projectFilePath);
            }
            finally //例外時でも確実に
            {
                lock (this.lockProjectArchive)
                {
                    this.projectArchive = null;
                }
            }

            //プロジェクトタイプを調査
            projectType = GetProjectType(projectPath);
            
            //プロジェクトオブジェクトの初期化
            if ((projectType == 0) || (projectType == 1))
            {
                // Only types 0 and 1 are accepted; any other value read from the project file
                // raises MdApplicationException before a project object is built.
                tmpProject = GetProject(projectType);
            }
            else
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_GET_PROJECT_TYPE_FAIL + AuthorMiddleRsc.MSG_EX_INVALID_PROJECT_FILE);
            }

            // Copied before Load so the project object has the flag while loading.
            tmpProject.IsDapx = this.IsDapx;
            tmpProject.Load(projectPath);

            /***************************** ここからlock *********************************/
            lock (this.lockProject)
            {
                // Because Dispose reset isDirty to 0, a project that loads dirty raises the
                // changed event here, while a clean one also has its own flag cleared by
                // SetDirty(false).
                this.project = tmpProject;
                SetDirty(this.project.IsDirty); //プロジェクト'初期化時　に状態がどうなっているかにより
                                        //isDirtyをtrue/falseに設定。
                this.project.IsDirtyPropertyChanged += new IsDirtyPropertyChangedEventHandler(this.Project_IsDirtyPropertyChanged);
                // Setting this marks a project as open; Dispose deletes this folder when the
                // project is closed.
                this.currentProjectPath = projectPath;  //プロジェクトファイルを開いている状態にする[プロジェクト]
            }

            /***************************** ここからlock *********************************/
            lock (this.lockCurrentProjectFilePath)
            {
                this.currentProjectFilePath = projectFilePath;  //プロジェクトファイルを開いている状態にする[プロジェクトファイル]
            }

            // Set last, so save and DAF creation are accepted only after every field above has
            // been published.
            Interlocked.Exchange(ref this.projectLoadComplete, 1);
        }

        /// <summary>プロジェクトの新規作成用ディレクトリを生成して、そのパスを返す。</summary>
        /// <param name="workFolder">作業フォルダのフルパス</param>
        /// <returns>プロジェクトディレクトリのフルパス</returns>
        protected string CreateProjectPath(string workFolder)
        {
            // Loops over random names until one is neither a directory nor a file and its
            // directory is created, then returns the full path under workFolder.
            string projectPath = null;
            string projectFullPath = null;
            bool success = false;

            if (!Directory.Exists(workFolder))
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_CREATE_PROJECT_FAIL
                    + AuthorMiddleRsc.MSG_EX_WORK_FOLDER_NOT_FOUND + "\r\n" + workFolder);
            }

            // The loop has no retry limit; it ends only on success or on a thrown
            // MdSystemException.
            do
            {
                projectPath = Path.GetRandomFileName();
                projectFullPath = Path.Combine(workFolder, projectPath);
                //被っていなければディレクトリ作成へ
                if (Directory.Exists(projectFullPath))
                    continue;
                if (File.Exists(projectFullPath))
                    continue;
                
                //被らないファイル名になったときディレクトリを作成
                try
                {
                    Directory.CreateDirectory(projectFullPath);
                    success = true;
                }
                catch (IOException ex)
                {
                    //同時に実行した場合だけ回りうる
                    if (!Directory.Exists(projectFullPath) && !File.Exists(projectFullPath))
                    {
                        // An IOException while the name still does not exist means the folder
                        // cannot be written; if the name now exists, someone else created it and
                        // the loop tries another name.
                        throw new MdSystemException(AuthorMiddleRsc.MSG_EX_CREATE_PROJECT_FAIL
                            + AuthorMiddleRsc.MSG_EX_WORK_FOLDER_NO_WRITABLE + ex.Message, ex);
                    }
                }
                catch (Exception ex)
                {
                    // Any non-IO failure, such as access denied, is wrapped and stops the loop.
                    throw new MdSystemException(AuthorMiddleRsc.MSG_EX_CREATE_PROJECT_FAIL
                        + AuthorMiddleRsc.MSG_EX_WORK_FOLDER_NO_WRITABLE + ex.Message, ex);
                }

                if (success)
                    break;

            } while (true);

            return projectFullPath;
        }

        /// <summary>作業フォルダ内にテンポラリファイルパスを作成する</summary>
        protected string GetTempFilePath(string workFolder)
        {
            // Returns a name that was free when checked; no file is created here, and the caller
            // writes to it.
            string strTempPath = null;
            string tempFilePath = null;
            if (!Directory.Exists(workFolder))
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_WORK_FOLDER_NOT_FOUND);
            }

            do
            {
                strTempPath = Path.GetRandomFileName();
                tempFilePath = Path.Combine(workFolder, strTempPath);
            } while (Directory.Exists(tempFilePath) || File.Exists(tempFilePath));

            return tempFilePath;
        }

        /// <summary>
        /// プロジェクトのルートディレクトリから
        /// プロジェクトのタイプを取得する
        /// </summary>
        /// <param name="projectPath">プロジェクトが格納されているディレクトリ</param>
        /// <returns>プロジェクトのタイプ</returns>
        protected int GetProjectType(string projectPath)
        {
            // Reads the project info file at a fixed relative path under the root. A missing file
            // or a parse failure gives MdApplicationException, a read failure gives
            // MdSystemException; the type is returned unchecked and callers accept only 0 or 1.
            string strXmlData;
            int result;

            string project_xml = Path.Combine(projectPath, AuthorMiddleRsc.PROJECT_XML_LOWER_PATH);
            if (!File.Exists(project_xml))
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_GET_PROJECT_TYPE_FAIL + AuthorMiddleRsc.MSG_EX_INVALID_PROJECT_FILE);
            }

            //プロジェクト情報ファイルからのデータの読み込み
            try
            {
                using (StreamReader sr = new StreamReader(project_xml, Encoding.UTF8))
                {
                    strXmlData = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_GET_PROJECT_TYPE_FAIL + ex.Message, ex);
            }

            //プロジェクトのタイプを切り出す
            try
            {
                ProjectSettings xmlParse = new ProjectSettings();
                xmlParse.Parse(strXmlData);
                // The value written by SetProjectType when the project was created.
                result = xmlParse.Type;
            }
            catch (Exception ex)
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_GET_PROJECT_TYPE_FAIL + AuthorMiddleRsc.MSG_EX_INVALID_PROJECT_FILE, ex);
            }

            return result;
        }

        //Note:現在この関数はスレッドセーフではない
        /// <summary>
        /// 現在開いているプロジェクトをパッケージ化し、指定したプロジェクトファイルに
        /// 保存する。
        /// </summary>
        /// <param name="projectFilePath">プロジェクトファイルのフルパス</param>
        /// <exception cref="System.InvalidOperationException">
        /// projectFilePathがnull、プロジェクトのロードが終わっていないのに
        /// プロジェクトを保存しようとしたとき。
        /// </exception>
        protected void SaveProject(string projectFilePath)
        {
            // true makes the target the current project file and clears the dirty flag after a
            // successful archive.
            SaveProject(projectFilePath, true);
        }

        //Note:現在この関数はスレッドセーフではない
        /// <summary>
        /// 現在開いているプロジェクトをパッケージ化し、指定したプロジェクトファイルに
        /// 保存する。<br/>
        /// 現在のプロジェクトの状態は保存されない。
        /// </summary>
        /// <param name="projectFilePath">プロジェクトファイルのフルパス</param>
        /// <exception cref="System.InvalidOperationException">
        /// projectFilePathがnull、プロジェクトのロードが終わっていないのに
        /// プロジェクトを保存しようとしたとき。
        /// </exception>
        protected void ExportProject(string projectFilePath)
        {
            // false archives a copy to the given path while the current file path and dirty flag
            // stay as they were.
            SaveProject(projectFilePath, false);
        }

        //Note:現在この関数はスレッドセーフではない
        /// <summary>
        /// 現在開いているプロジェクトをパッケージ化し、指定したプロジェクトファイルに
        /// 保存する。
        /// </summary>
        /// <param name="projectFilePath">プロジェクトファイルのフルパス</param>
        /// <param name="changesCurrentProjectFilePath">
        /// プロジェクトの現在の状態を変更する場合true、変更しない場合false
        /// </param>
        /// <exception cref="System.InvalidOperationException">
        /// projectFilePathがnull、プロジェクトのロードが終わっていないのに
        /// プロジェクトを保存しようとしたとき。
        /// </exception>
        protected void SaveProject(string projectFilePath, bool changesCurrentProjectFilePath)
        {
            // Both checks run before anything is written, so a refused save leaves the project
            // files and state untouched.
            if (projectFilePath == null)
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_PROJECT_FILE_PATH_NULL);
            }
            if (this.projectLoadComplete == 0)
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
            }

            // The work folder is used only to construct the archiver; project.Save writes the
            // object's data into the folder before it is archived.
            string workFolder = GetWorkFolder();

            //プロジェクトの更新。プロジェクトオブジェクトのデータを各種設定ファイルへ書｡
            this.project.Save();

            //プロジェクトのアーカイブ
            try
            {
                lock (this.lockProjectArchive)
                {
                    if (null == this.projectArchive)
                    {
                        this.projectArchive = new ProjectArchive(workFolder);
                    }
                }
                // The whole extracted folder is packed into the target file; the archiver is
                // published under the lock for the duration, like in CreateDaf.
                this.projectArchive.Archive(this.currentProjectPath, projectFilePath);
            }
            finally //例外時でも確実に
            {
                lock (this.lockProjectArchive)
                {
                    this.projectArchive = null;
                }
            }

            // Reached only when Archive did not throw, so a failed save leaves the current file
            // path and dirty flag unchanged.
            if (changesCurrentProjectFilePath)
            {
                /***************************** ここからlock *********************************/
                lock (this.lockCurrentProjectFilePath)
                {
                    this.currentProjectFilePath = projectFilePath;  //保存成功ならプロジェクトファイルを開いている状態にする[プロジェクトファイル]
                }

                #region プロジェクトをクリーンの状態にする

                // Also clears the project's own flag and raises the changed event if the manager
                // flag was 1.
                this.SetDirty(false); //保存完了でIsDirtyのフラグを下ろす

                #endregion
            }

        }

        /// <summary>导出条件参数获取</summary>
        protected DafParameter GetDafParameter()
        {
            // Maps the subclass's settings into conversion parameters; ProfileNo is cast to int
            // here, and CreateDaf may later override it with 0.
            IDepoSettings depoSettings = GetDepoSettings();

            return new DafParameter()
            {
                ProfileNo = (int)depoSettings.ProfileNo,
                SliderImageWidth = depoSettings.SliderImageWidth,
                VoiceIndexType = depoSettings.VoiceIndexType,
            };
        }


        /// <summary>設定を元に作業フォルダを決定する</summary>
        protected string GetWorkFolder()
        {
            // A configured folder that no longer exists is replaced by the default and the
            // settings are saved; the default is returned without checking it exists, so
            // CreateProjectPath or GetTempFilePath will throw if it is missing.
            IDepoSettings depoSettings = GetDepoSettings();
            //デフォルトフォルダの存在を確認する
            if (!Directory.Exists(depoSettings.WorkFolder))
            {
                depoSettings.WorkFolder = depoSettings.DefaultWorkFolder;
                depoSettings.Save();
            }
            return depoSettings.WorkFolder;
        }

        /// <summary>
        /// プロジェクトのルートディレクトリに
        /// プロジェクトのタイプを保存する
        /// </summary>
        /// <param name="projectPath">プロジェクトが保存されているディレクトリのパス</param>
        /// <param name="projectType">プロジェクトのタイプ</param>
        protected void SetProjectType(string projectPath, int projectType, VideoProjectMode mode, bool isDafCreatable)
        {
            // Creates the parent folder if needed and overwrites the project info file in UTF-8;
            // GetProjectType later reads Type back from it. Any failure is wrapped as
            // MdSystemException.
            string project_xml = Path.Combine(projectPath, AuthorMiddleRsc.PROJECT_XML_LOWER_PATH);
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(project_xml)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(project_xml));
                }

                using (StreamWriter sr = new StreamWriter(project_xml, false, Encoding.UTF8))
                {
                    ProjectSettings xmlObj = new ProjectSettings();
                    xmlObj.Type = projectType;
                    xmlObj.Mode = mode;
                    xmlObj.IsDafCreatable = isDafCreatable;
                    sr.Write(xmlObj.ToXml());
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_CREATE_PROJECT_FAIL
                    + AuthorMiddleRsc.MSG_EX_WORK_FOLDER_NO_WRITABLE + ex.Message, ex);
            }
        }

        /// <summary>現在のプロジェクトを閉じ新規に空のプロジェクトを作成する。</summary>
        /// <param name="mode">プロジェクト編集モード</param>
        /// <param name="projectType"></param>
        /// <exception cref="System.InvalidOperationException">
        /// プロジェクト作成時に非同期操作が動作していたとき
        /// </exception>
        /// <exception cref="MdSystemException">
        /// プロジェクト作成処理失敗
        /// </exception>
        protected void CreateNewProject(int projectType, VideoProjectMode mode)
        {
            // isDafCreatable is always false for a project created here.
            string projectPath;
            IProject tmpProject;
            bool isDafCreatable = false;

            //非同期操作が動作していないことを確認する
            if (1 == this.usingAsync)
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_CREATE_PROJECT_DISABLE_ON_ASYNC_OPERATION);
            }
            //現在開いているプロジェクトがあれば閉じる
            //開いたプロジェクトが保存されていなくても破棄される点に注意
            this.Dispose();

            string workFolder = GetWorkFolder();

            projectPath = CreateProjectPath(workFolder);
            // The info file is written into the new folder before GetProject and Load, so the
            // folder already holds a project type like an extracted one.
            SetProjectType(projectPath, projectType, mode, isDafCreatable);

            tmpProject = GetProject(projectType);
            tmpProject.Load(projectPath);

            /***************************** ここからlock *********************************/
            lock (this.lockProject)
            {
                // Published under lockProject in the same way as OpenProject.
                this.project = tmpProject;
                this.SetDirty(this.project.IsDirty); //プロジェクト初期化時　に状態がどうなっている
                                                     //かによりisDirtyをtrue/falseに設定。
                this.project.IsDirtyPropertyChanged += new IsDirtyPropertyChangedEventHandler(this.Project_IsDirtyPropertyChanged);
                this.currentProjectPath = projectPath;  //プロジェクトファイルを開いている状態にする[プロジェクト]
            }

            // Forces a new project to start clean even if Load reported it dirty; this also clears
            // the project's own flag and raises the event on a 1 to 0 change.
            this.SetDirty(false);

            // Set last so save and DAF creation see a fully published project.
            Interlocked.Exchange(ref this.projectLoadComplete, 1);
        }

        /// <summary>OpenProjectで使用するデリゲート型</summary>
        private delegate void OpenProjectCaller(string projectFilePath);

        /// <summary>SaveProjectで使用するデリゲート型</summary>
        private delegate void SaveProjectCaller(string projectFilePath);

        #endregion
    }
}
