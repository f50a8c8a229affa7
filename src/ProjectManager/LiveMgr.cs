/*
 * Adds live-recording projects to the tool manager: new projects are created as LiveProject with
 * LiveSettings. A recorded video can be saved into the project file, or exported to an author
 * project file, in the background. Both background operations claim the inherited usingAsync flag,
 * run a synchronous method through BeginInvoke, and in the callback collect the result with
 * EndInvoke, release the flag and raise a Completed event. Each synchronous method sets the source
 * video on the current project before saving or exporting.
 */
using System;
using System.ComponentModel;
using System.Threading;
using TalviTec.MediaDEPO.Author.ProjectDataManager;

using TalviTec.MediaDEPO.Author.SettingsManager;


namespace TalviTec.MediaDEPO.Author.ProjectManager
{
    /// <summary>
    /// MediaDEPOリアルバージョンソフトウェアマネジャークラス
    /// </summary>
    public class LiveMgr : ToolMgr, TalviTec.MediaDEPO.Author.ProjectManager.ILiveMgr
    {
        #region コンストラクタ
        /// <summary>
        /// 既定のコンストラクタ
        /// </summary>
        public LiveMgr() : base()
        {
        }
        #endregion

        #region #### IToolMgr, ILiveMgr Implemented ####

        /// <summary>
        /// 新規プロジェクト作成
        /// </summary>
        public void CreateNewProject()
        {
            // The cast on the next line needs Project to be an ILiveProject; GetProject below
            // always returns a LiveProject.
            CreateNewProject(1, VideoProjectMode.VideoOnly);
            ILiveProject liveProject = (ILiveProject)Project;

            // メタデータの初期化
            TalviTec.MediaDEPO.Server.MetaDataItem metaDataItem = liveProject.MetaData.MetaDataItem;
            // The metadata item is changed and then written back through UpdateMetaDataItem; the
            // title is "Title_" followed by the current local time in the resource format.
            metaDataItem.Title = "Title_" + DateTime.Now.ToString(AuthorMiddleRsc.DATE_TIME_FORMAT2);
            liveProject.MetaData.UpdateMetaDataItem(metaDataItem);

            // Marks the new project as unmodified, so the default title just set does not count as
            // a user edit.
            SetDirty(false);
        }
        #endregion

        #region #### オーバーライド ####
        /// <summary>
        /// リアルバージョンプロジェクトインスタンスの生成と取得
        /// </summary>
        /// <param name="projectType">プロジェクト種別定数</param>
        /// <returns>生成したIProjectインスタンス</returns>
        protected override IProject GetProject(int projectType)
        {
            // projectType is ignored; every project this manager creates is a LiveProject.
            return new LiveProject();
        }

        /// <summary>
        /// MediaDEPOリアルバージョン設定管理クラスの生成
        /// </summary>
        /// <returns>生成したリアルバージョン設定管理クラス</returns>
        protected override IDepoSettings GetDepoSettings()
        {
            return new LiveSettings();
        }

        /// <summary>
        /// リアルバージョンプロジェクトファイルの保存（非同期）
        /// </summary>
        /// <param name="sourceVideoInfo">録画済みビデオファイル情報</param>
        /// <param name="projectFilePath">プロジェクトファイルパス</param>
        /// <exception cref = "System.InvalidOperationException" >
        /// 非同期実行で例外
        /// </exception>        
        public void SaveLiveProjectAsync(VideoInfo sourceVideoInfo, string projectFilePath)
        {
            // If usingAsync is already 1 because a save or an export is still running, the call
            // throws and nothing starts.
            if (Interlocked.Exchange(ref usingAsync, 1) == 0)
            {
                SaveLiveProjectCaller caller = new SaveLiveProjectCaller(SaveLiveProject);
                // The delegate is passed as state so that SaveLiveProjectCallback can call
                // EndInvoke on the same instance.
                caller.BeginInvoke(sourceVideoInfo, projectFilePath, SaveLiveProjectCallback, caller);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        /// リアルバージョンプロジェクトファイルの保存（現在のプロジェクトファイルへ上書き）
        /// </summary>
        /// <param name="sourceVideoInfo">録画済みビデオファイル情報</param>
        public void SaveLiveProjectAsync(VideoInfo sourceVideoInfo)
        {
            // Overwrites the file at currentProjectFilePath, read at the moment of this call.
            SaveLiveProjectAsync(sourceVideoInfo, currentProjectFilePath);
        }

    /// <summary>
    /// オーサーのプロジェクトを出力ファイルの作成（非同期）
    /// </summary>
    /// <param name="sourceVideoInfo">録画済みビデオファイル情報</param>
    /// <param name="projectFilePath">プロジェクトファイルパス</param>
    /// <exception cref = "System.InvalidOperationException" >
    /// 非同期実行で例外
    /// </exception>        
        public void ExportAuthorProjectAsync(VideoInfo sourceVideoInfo, string projectFilePath)
        {
            // Uses the same flag as SaveLiveProjectAsync, so an export cannot start while a save
            // is running, and the reverse.
            if (Interlocked.Exchange(ref usingAsync, 1) == 0)
            {
                ExportAuthorProjectCaller caller = new ExportAuthorProjectCaller(ExportAuthorProject);
                caller.BeginInvoke(sourceVideoInfo, projectFilePath, ExportAuthorProjectCallback, caller);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        /// リアルバージョンプロジェクトファイルの保存の完了イベント
        /// </summary>
        public event AsyncCompletedEventHandler SaveLiveProjectCompleted;

        /// <summary>
        /// オーサーのプロジェクトを出力ファイルの作成の完了イベント
        /// </summary>
        public event AsyncCompletedEventHandler ExportAuthorProjectCompleted;

        #endregion

        #region デリゲート #### デリゲート ####
        /// <summary>
        /// リアルバージョンプロジェクトファイルの保存の内部処理行うデリゲート
        /// </summary>
        /// <param name="sourceVideoInfo">録画済みビデオファイル情報</param>
        /// <param name="projectFilePath">プロジェクトファイルパス</param>
        private delegate void SaveLiveProjectCaller(VideoInfo sourceVideoInfo, string projectFilePath);

        /// <summary>
        /// オーサーのプロジェクトを出力ファイルの作成の内部処理行うデリゲート
        /// </summary>
        /// <param name="sourceVideoInfo">録画済みビデオファイル情報</param>
        /// <param name="projectFilePath">プロジェクトファイルパス</param>
        private delegate void ExportAuthorProjectCaller(VideoInfo sourceVideoInfo, string projectFilePath);

        #endregion

        #region #### プライベートメソッド ####

        /// <summary>
        /// リアルバージョンプロジェクトファイルの保存のコールバックメソッド（非同期）
        /// </summary>
        /// <param name="ar">非同期操作結果</param>
        /// <remarks>非同期操作の結果により、AsyncCompletedを発火させる。</remarks>
        private void SaveLiveProjectCallback(IAsyncResult ar)
        {
            SaveLiveProjectCaller caller = (SaveLiveProjectCaller)ar.AsyncState;
            Exception ex = null;
            try
            {
                // An exception from SaveLiveProject is rethrown here and kept for the event
                // instead of escaping the thread-pool thread.
                caller.EndInvoke(ar);
            }
            catch (Exception eex)
            {
                ex = eex;
            }
            finally
            {
                // Released before the event is raised, so a handler can immediately start another
                // save or export.
                Interlocked.Exchange(ref usingAsync, 0);
            }

            OnSaveLiveProjectCompleted(ex);
        }

        /// <summary>
        /// リアルバージョンプロジェクトファイルの保存の完了の通知
        /// </summary>
        /// <param name="ex">非同関数で発生した例外情報</param>
        ///<remarks>完了イベントを通知します。</remarks>
        private void OnSaveLiveProjectCompleted(Exception ex)
        {
           // Raised on the callback's thread; Cancelled is always false, and Error is null on
           // success.
           if (SaveLiveProjectCompleted != null)
            {
                SaveLiveProjectCompleted(this, new AsyncCompletedEventArgs(ex, false, null));
            }
        }

        /// <summary>
        /// リアルバージョンプロジェクトファイルの保存（同期）
        /// </summary>
        /// <param name="sourceVideoInfo">録画済みビデオファイル情報</param>
        /// <param name="projectFilePath">プロジェクトファイルパス</param>
        private void SaveLiveProject(VideoInfo sourceVideoInfo, string projectFilePath)
        {
            ((ILiveProject)project).SetSourceVideo(sourceVideoInfo);
            // The source video is set before saving so the written file includes it; an exception
            // from either step reaches SaveLiveProjectCompleted as Error.
            SaveProject(projectFilePath);
        }

        /// <summary>
        /// オーサーのプロジェクトを出力ファイルの作成のコールバックメソッド（非同期）
        /// </summary>
        /// <param name="ar">非同期操作結果</param>
        /// <remarks>非同期操作の結果により、AsyncCompletedを発火させる。</remarks>
        private void ExportAuthorProjectCallback(IAsyncResult ar)
        {
            ExportAuthorProjectCaller caller = (ExportAuthorProjectCaller)ar.AsyncState;
            Exception ex = null;
            try
            {
                // An exception from ExportAuthorProject, raised after its dirty flag has been
                // restored, is rethrown here and kept for the event.
                caller.EndInvoke(ar);
            }
            catch (Exception eex)
            {
                ex = eex;
            }
            finally
            {
                // Released in finally, so a failed export still frees the flag for the next
                // operation.
                Interlocked.Exchange(ref usingAsync, 0);
            }

            OnExportAuthorProjectCompleted(ex);
        }

        /// <summary>
        /// オーサーのプロジェクトを出力ファイルの作成の完了の通知
        /// </summary>
        /// <param name="ex">非同関数で発生した例外情報</param>
        ///<remarks>完了イベントを通知します。</remarks>
        private void OnExportAuthorProjectCompleted(Exception ex)
        {
            if (ExportAuthorProjectCompleted != null)
            {
                // Error is null on success, and Cancelled is always false.
                ExportAuthorProjectCompleted(this, new AsyncCompletedEventArgs(ex, false, null));
            }
        }

        /// <summary>
        /// オーサーのプロジェクトを出力ファイルの作成（同期）
        /// </summary>
        /// <param name="sourceVideoInfo">録画済みビデオファイル情報</param>
        /// <param name="projectFilePath">プロジェクトファイルパス</param>
        private void ExportAuthorProject(VideoInfo sourceVideoInfo, string projectFilePath)
        {
            //// 出力ファイル作成はプロジェクトの更新とみなさない
            bool isDirty = IsDirty;

            ((ILiveProject)project).SetSourceVideo(sourceVideoInfo);
            // Setting the source video above may mark the project dirty. The saved flag is
            // restored afterwards, also when the export fails, so an export does not count as an edit.
            try
            {
                ExportProject(projectFilePath);
            }
            finally
            {
                SetDirty(isDirty);
            }
        }

        #endregion

    }

}
