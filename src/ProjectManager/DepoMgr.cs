/*
 * Runs DAF creation from a video file or from a project file on a background thread, one operation
 * at a time. A public *Async method claims the usingAsync flag and starts the private synchronous
 * method through a delegate's BeginInvoke. The matching callback collects the result with
 * EndInvoke, releases the flag and raises the Completed event with any exception. The synchronous
 * methods create a converter into the shared dafConvert field under lockProxyConvert, dispose it
 * when done and clear the field; CreateDafFromFileAbort reads that field to stop the current work.
 */
using System;
using System.Threading;
using System.ComponentModel;
using TalviTec.MediaDEPO.Author.DafConvert;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Author.Licence;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectManager
{
    /// <summary>
    /// MediaDEPOソフトウェアマネジャークラス
    /// 　Depoクラスソフトで利用されるマネジャ基底クラス
    /// </summary>
    public class DepoMgr : IDepoMgr
    {
        #region メンバ変数
        /// <summary>
        /// 外部ファイル変換クラス（Depo作成クラス）
        /// </summary>
        protected IDafConvert dafConvert;

        /// <summary>
        /// Depo作成クラスロックオブジェクト
        /// </summary>
        protected object lockProxyConvert;

        /// <summary>
        /// コールバック重複排除用シンクロナイズ変数
        /// </summary>
        protected int usingAsync;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 既定のコンストラクタ
        /// </summary>
        public DepoMgr()
        {
            // If Validate throws, the exception leaves the constructor and no instance is created;
            // Initialize only runs after a successful check.
            ValidateLicence();
            // Starts with no converter; CreateDafFromVideo or CreateDafFromProject creates one for
            // each operation.
            Initialize(null);
        }

        /// <summary>
        /// ライセンスの検証する処理を実行します。
        /// </summary>
        private void ValidateLicence()
        {
            IAuthorLicenceValidator validator = new AuthorLicenceValidator(
                                                            new AuthorLicenceDecryptor());
            validator.Validate();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="dafConvert"></param>
        private void Initialize(IDafConvert dafConvert)
        {
            this.dafConvert = dafConvert;

            // This lock guards every read and write of dafConvert, so an abort on another thread
            // sees either the running converter or null, never a half-set field.
            lockProxyConvert = new object();

            // 0 means idle and 1 means an asynchronous operation is running; video and project
            // operations share this one flag.
            usingAsync = 0;
        }
        #endregion

        #region #### IDepoMgr Implemented ####
        /// <summary>
        /// MIS-DAFの作成（非同期）
        /// </summary>
        /// <param name="dafFilePath">DAFファイルパス</param>
        /// <param name="workFolder">作業フォルダパス</param>
        /// <param name="dafParameter">MIS-DAF作成用パラメータ</param>
        /// <param name="videoFilePath">ビデオファイルパス</param>
        /// <param name="metaData">メタデータ</param>
        /// <exception cref="System.InvalidOperationException">
        /// 作成処理中に不正な操作が行われた場合にスロー
        /// </exception>        
        public void CreateDafFromVideoAsync(string dafFilePath,
                                            string workFolder,
                                            DafParameter dafParameter,
                                            string videoFilePath,
                                            TalviTec.MediaDEPO.Server.MetaDataItem metaData)
        {
            // Exchange sets the flag to 1 and returns the previous value atomically, so of two
            // concurrent callers only the one that saw 0 starts work and the other gets
            // InvalidOperationException. The flag stays 1 until CreateDafFromVideoCallback resets
            // it.
            if (Interlocked.Exchange(ref usingAsync, 1) == 0)
            {
                CreateDafFromVideoCaller caller = new CreateDafFromVideoCaller(CreateDafFromVideo);
                // BeginInvoke runs CreateDafFromVideo on a thread-pool thread and returns at once;
                // the delegate itself is passed as state so the callback can call EndInvoke on the
                // same instance.
                caller.BeginInvoke(dafFilePath,
                                   workFolder,
                                   dafParameter,
                                   videoFilePath,
                                   metaData,
                                   CreateDafFromVideoCallback,
                                   caller);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        /// MIS-DAFの作成（非同期）
        /// </summary>
        /// <param name="dafFilePath">DAFファイルパス</param>
        /// <param name="workFolder">作業フォルダパス</param>
        /// <param name="dafParameter">MIS-DAF作成用パラメータ</param>
        /// <param name="projectFilePath">プロジェクトファイルパス</param>
        /// <exception cref="System.InvalidOperationException">
        /// 作成処理中に不正な操作が行われた場合にスロー
        /// </exception>
        public void CreateDafFromProjectAsync(string dafFilePath,
                                                            string workFolder,
                                                            DafParameter dafParameter,
                                                            string projectFilePath)
        {
            // Same claim as in CreateDafFromVideoAsync; a video operation that is still running
            // also blocks this call, because both use usingAsync.
            if (Interlocked.Exchange(ref usingAsync, 1) == 0)
            {
                CreateDafFromProjectCaller caller = new CreateDafFromProjectCaller(CreateDafFromProject);
                caller.BeginInvoke(dafFilePath,
                                   workFolder,
                                   dafParameter,
                                   projectFilePath,
                                   CreateDafFromProjectCallback,
                                   caller);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        /// MIS-DAF作成を中断 
        /// </summary>
        public void CreateDafFromFileAbort()
        {
            // Under the lock, Abort reaches only a converter the worker has not yet cleared; when
            // no operation is running the field is null and the call does nothing.
            lock (lockProxyConvert)
            {
                if (dafConvert != null)
                {
                    dafConvert.Abort();
                }
            }
        }

        /// <summary>
        /// プロジェクトからDAFファイル作成の完了イベント
        /// </summary>
        public event AsyncCompletedEventHandler CreateDafFromProjectCompleted;

        /// <summary>
        /// ビデオからDAFファイル作成の完了イベント
        /// </summary>
        public event AsyncCompletedEventHandler CreateDafFromVideoCompleted;

        /// <summary>
        /// ビデオからDAFファイル作成の状態変更通知イベント
        /// </summary>
        public event EventHandler<EventArgs> CreateDafFromVideoProgress;

        /// <summary>
        /// ビデオからMIS-DAF作成（同期）
        /// </summary>
        /// <param name="dafFilePath">DAFファイルパス</param>
        /// <param name="workFolder">作業フォルダパス</param>
        /// <param name="dafParameter">MIS-DAF作成用パラメータ</param>
        /// <param name="videoFilePath">ビデオファイルパス</param>
        /// <param name="metaData">メタデータ</param>
        private void CreateDafFromVideo(string dafFilePath,
                                        string workFolder,
                                        DafParameter dafParameter,
                                        string videoFilePath,
                                        MetaDataItem metaData)
        {
            ConvertParameter convertParameter = null;
            // The parameters are converted before the try, so a failure here leaves dafConvert
            // untouched; like any other exception it reaches the callback through EndInvoke.
            convertParameter = Convert(dafParameter);

            try
            {
                lock (lockProxyConvert)
                {
                    if (dafConvert == null)
                    {
                        // Video conversion uses RealConvert, and its progress events are forwarded
                        // to CreateDafFromVideoProgress through dafConvert_ProgressEvent.
                        dafConvert = new RealConvert();
                        dafConvert.ProgressEvent += new EventHandler<EventArgs>(dafConvert_ProgressEvent);
                    }
                }

                // The converter is disposed when conversion ends, whether it completes or throws.
                using (dafConvert)
                {
                    dafConvert.CreateDafFromVideo(
                                        dafFilePath,
                                        workFolder,
                                        convertParameter,
                                        videoFilePath, 
                                        metaData);
                }
            }
            finally
            {
                lock (lockProxyConvert)
                {
                    // Clearing the field after disposal lets the next operation create a new
                    // converter, and makes a later abort a no-op.
                    dafConvert = null;
                }
            }
        }

        /// <summary>
        /// プロジェクトからMIS-DAF作成（同期）
        /// </summary>
        /// <param name="dafFilePath">DAFファイルパス</param>
        /// <param name="workFolder">作業フォルダパス</param>
        /// <param name="dafParameter">MIS-DAF作成用パラメータ</param>
        /// <param name="projectFilePath">プロジェクトファイルパス</param>
        private void CreateDafFromProject(string dafFilePath,
                                          string workFolder,
                                          DafParameter dafParameter,
                                          string projectFilePath)
        {
            ConvertParameter convertParameter = null;
            convertParameter = Convert(dafParameter);

            try
            {
                lock (lockProxyConvert)
                {
                    if (dafConvert == null)
                    {
                        // The project path uses ProxyConvert and subscribes no progress handler,
                        // so CreateDafFromVideoProgress is not raised during a project conversion.
                        dafConvert = new ProxyConvert();
                    }
                }

                using (dafConvert)
                {
                    dafConvert.CreateDafFromProject(
                                        dafFilePath,
                                        workFolder,
                                        convertParameter,
                                        projectFilePath);
                }
            }
            finally
            {
                lock (lockProxyConvert)
                {
                    // Same cleanup as the video path: the disposed converter is dropped so that
                    // CreateDafFromFileAbort no longer reaches it.
                    dafConvert = null;
                }
            }
        }
        #endregion

        #region #### イベント ####

        /// <summary>
        /// ProjectConvert状態変更通知イベントハンドラ
        /// </summary>
        /// <param name="sender">送信クラス</param>
        /// <param name="e">イベント組み込み</param>
        private void dafConvert_ProgressEvent(object sender, EventArgs e)
        {
            // Forwards the converter's sender and arguments unchanged; with no subscriber the
            // notification is dropped.
            if (CreateDafFromVideoProgress != null)
            {
                CreateDafFromVideoProgress(sender, e);
            }
        }
        #endregion

        #region #### プロテクトメソッド ####
        /// <summary>
        /// DafConvertパラメータへ組み込み
        /// </summary>
        /// <param name="dafParameter">Dafパラメータクラス</param>
        /// <returns name="ConvertParameter">ConvertParameterクラス</returns>
        protected ConvertParameter Convert(DafParameter dafParameter)
        {
            // Copies only ProfileNo, SliderImageWidth and VoiceIndexType; a null dafParameter
            // throws NullReferenceException here.
            return new ConvertParameter()
            {
                ProfileNo = dafParameter.ProfileNo,
                SliderImageWidth = dafParameter.SliderImageWidth,
                VoiceIndexType = dafParameter.VoiceIndexType
            };
        }
        #endregion

        #region #### プライベートメソッド ####

        /// <summary>
        /// ビデオからMIS-DAF作成時のコールバックメソッド
        /// </summary>
        /// <param name="ar">非同期操作結果</param>
        /// <remarks>非同期操作の結果により、AsyncCompletedを発火させる。</remarks>
        private void CreateDafFromVideoCallback(IAsyncResult ar)
        {
            CreateDafFromVideoCaller caller = (CreateDafFromVideoCaller)ar.AsyncState;
            Exception ex = null;
            try
            {
                // EndInvoke rethrows any exception raised inside CreateDafFromVideo; it is
                // captured so it can be reported through the event instead of escaping the
                // thread-pool thread.
                caller.EndInvoke(ar);
            }
            catch (Exception eex)
            {
                ex = eex;
            }
            finally
            {
                // The flag is released before the event is raised, so a Completed handler can
                // start the next operation without getting InvalidOperationException.
                Interlocked.Exchange(ref usingAsync, 0);
            }

            if (CreateDafFromVideoCompleted != null)
            {
                // Raised on the thread that runs the callback, not the thread that started the
                // operation. Error holds the captured exception, or null on success, and Cancelled
                // is always false, even after an abort.
                CreateDafFromVideoCompleted(this, new AsyncCompletedEventArgs(ex, false, null));
            }
        }

        /// <summary>
        /// プロジェクトからMIS-DAF作成時のコールバックメソッド
        /// </summary>
        /// <param name="ar">非同期操作結果</param>
        /// <remarks>非同期操作の結果により、AsyncCompletedを発火させる。</remarks>
        private void CreateDafFromProjectCallback(IAsyncResult ar)
        {
            CreateDafFromProjectCaller caller = (CreateDafFromProjectCaller)ar.AsyncState;
            Exception ex = null;
            try
            {
                // Same pattern as the video callback: an exception from CreateDafFromProject is
                // rethrown here and kept for the event.
                caller.EndInvoke(ar);
            }
            catch (Exception eex)
            {
                ex = eex;
            }
            finally
            {
                // Released in finally, so the flag returns to 0 even when EndInvoke throws.
                Interlocked.Exchange(ref usingAsync, 0);
            }

            if (CreateDafFromProjectCompleted != null)
            {
                // Error is null on success, and Cancelled is always false.
                CreateDafFromProjectCompleted(this, new AsyncCompletedEventArgs(ex, false, null));
            }
        }
        #endregion

        #region #### デリゲート ####
        /// <summary>
        /// プロジェクトからDAFファイル作成の内部処理呼び出しデリゲート
        /// </summary>
        /// <param name="dafFilePath">DAFファイルパス</param>
        /// <param name="workFolder">作業フォルダパス</param>
        /// <param name="dafParameter">MIS-DAF作成用パラメータ</param>
        /// <param name="projectFilePath">プロジェクトファイルパス</param>
        /// <remarks>非同期実行を行うために使用</remarks>
        private delegate void CreateDafFromProjectCaller(string dafFilePath,
                                                         string workFolder,
                                                         DafParameter dafParameter,
                                                         string projectFilePath);

        /// <summary>
        /// ビデオからDAFファイル作成の内部処理呼び出しデリゲート
        /// </summary>
        /// <param name="dafFilePath">DAFファイルパス</param>
        /// <param name="workFolder">作業フォルダパス</param>
        /// <param name="dafParameter">MIS-DAF作成用パラメータ</param>
        /// <param name="videoFilePath">ビデオファイルパス</param>
        /// <param name="metaData">メタデータ</param>
        /// <remarks>非同期実行を行うために使用</remarks>
        private delegate void CreateDafFromVideoCaller(string dafFilePath,
                                                        string workFolder,
                                                        DafParameter dafParameter,
                                                        string videoFilePath,
                                                        MetaDataItem metaData);

        #endregion

    }
}
