/*
 * Manages a project's document material. It loads a list of source files from the material XML,
 * imports one document or a whole folder tree by copying it into the project's document folder,
 * and writes the list back on save. PostLoad numbers the loaded sources from 1 into a sorted
 * dictionary, and PreSave turns that dictionary back into an MdSource array in ID order. An import
 * runs through a delegate's BeginInvoke behind an int flag that allows only one at a time. It
 * replaces all registered sources, and its completion and any exception are reported through
 * ImportSourceFileCompleted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.ComponentModel;
using TalviTec.MediaDEPO.Server;
using System.Text.RegularExpressions;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///　ドキュメント情報データ管理クラス
    /// </summary>
    public class DocumentData : DataManagerBase, IDocumentData
    {
        #region メンバー

        // 入力文字列のチェックに必要な変数
        const int MIN_TITLE = 1;
        /// <summary>
        /// A title must have 1 to 20 characters. MIN_TITLE only feeds the error message; the check
        /// itself rejects a null or empty title.
        /// </summary>
        const int MAX_TITLE = 20;
        /// <summary>
        /// A description may be empty but not null, and may have at most 50 characters.
        /// </summary>
        const int MAX_DISCRIPTION = 50;

        /// <summary>
        /// CopyDirectory fills this with the destination path of every file it copies, and
        /// ImportSourceFile then reads it to register those files.
        /// </summary>
        private List<string> _copyList;//ディレクトリコピーの再帰時に生成されたファイルのパスを保持する
        /// <summary>
        /// Highest source ID handed out so far; IDs start at 1 because the counter is incremented
        /// before each use.
        /// </summary>
        private int _maxSourceId;
        SortedDictionary<int, ISourceFile> _sourceDictionary;
        /// <summary>
        /// 0 while idle and 1 while an asynchronous import is running.
        /// </summary>
        private int _usingAsync;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DocumentData()
        {
            // 非同期時使用チェック用フラグ
            _usingAsync = 0;
            // 読み込みファイル情報保持ディクショナリー
            _sourceDictionary = new SortedDictionary<int, ISourceFile>();

            this.xmlLowerPath = AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH;
            // This must be an MdMaterial, because every other member of this class casts option to
            // that type.
            this.option = new MdMaterial();
            // 素材種別
            ((MdMaterial)this.option).MaterialType = 2;
            _maxSourceId = 0;
        }

        /// <summary>
        /// 各要素を初期化
        /// </summary>
        private void InitStreamingDic()
        {
            // 音声クリップ情報を保持しているDictionary配列も初期化
            _sourceDictionary.Clear();
            // Reset so that the next numbering starts again at 1.
            _maxSourceId = 0;
        }

        /// <summary>
        /// プロジェクトを開いた時の処理
        /// </summary>
        protected override void PostLoad()
        {
            base.PostLoad();

            // 読み込んだ情報を内部データへ格納
            MdSource[] sources = ((MdMaterial)this.option).Sources;

            // 画面情報初期化処理
            InitStreamingDic();

            if (((MdMaterial)this.option).Sources == null)
                return;
            foreach (MdSource source in sources)
            {
                // ソースIDは1から採番する
                int id = Interlocked.Increment(ref _maxSourceId);
                // With three sources in the file, the IDs become 1, 2 and 3 in file order and
                // replace whatever SourceId values the XML held. GetMainSourceFile relies on ID 1
                // belonging to the first source.
                source.SourceId = id;
                _sourceDictionary.Add(source.SourceId, new SourceFile(projectPath, source));
            }
        }

        /// <summary>
        /// プロジェクトを閉じる時、保存時の処理
        /// </summary>
        protected override void PreSave()
        {
            base.PreSave();

            // 保存前処理
            //サービス変数を初期化
            MdSource[] arrSource = new MdSource[_sourceDictionary.Count];
            // 保持情報を配列情報に展開
            ISourceFile[] sourceFiles = GetAllSourceFiles();

            // The array length and the GetAllSourceFiles result both come from the dictionary
            // count, and the sorted dictionary yields ascending IDs, so sources are saved in ID
            // order.
            for (int i = 0; i < arrSource.Length; i++)
            {
                arrSource[i] = ((SourceFile)sourceFiles[i]).GetSourceClone();
            }
            ((MdMaterial)this.option).Sources = arrSource;
        }

        /// <summary>
        /// ファイル名・フォルダ名が半角英数字と使用可能な記号だけで構成されているかどうかを判定する
        /// </summary>
        /// <param name="entryName">ファイル名またはフォルダ名</param>
        /// <returns>使用可能な名前であればtrue</returns>
        private bool IsValidEntryName(string entryName)
        {
            // Allows only ASCII letters, digits and the symbols $ - _ . + ! ' ( ) , @ =, and the
            // anchors force the whole name to match. For example, "report_v1.pdf" passes, while
            // "report 1.pdf" fails on the space; an empty name fails because of the +.
            string pattern = @"^(?:[a-zA-Z0-9\$\-_\.\+!'\(\),@=]+)$";
            return Regex.IsMatch(entryName, pattern);
        }

        #region パブリックメソッド

        /// <summary>
        /// インポートされたデータのデータサイズを取得する
        /// </summary>
        public long DataSize
        {
            get { return ((MdMaterial)this.option).DataSize; }
        }

        /// <summary>
        /// ドキュメントに最終更新日を返す
        /// </summary>
        public DateTime LastModified
        {
            get { return ((MdMaterial)this.option).ModifiedDateTime; }
        }

        public void ImportSourceFileAsync(ISourceFile sourceFile, bool recursive)
        {
            // Exchange sets the flag and returns its old value, so only a caller that found 0
            // starts an import and a second call during a running import throws. The delegate is
            // passed as the async state so the callback can call EndInvoke on the same instance.
            if (0 == Interlocked.Exchange(ref _usingAsync, 1))
            {
                // 非同期要求時に使用するデリゲート
                ImportSourceFileCaller importSourceFileCaller = new ImportSourceFileCaller(ImportSourceFile);
                // 非同期での文書ファイルのインポート処理を開始
                importSourceFileCaller.BeginInvoke(sourceFile, recursive, new AsyncCallback(ImportSourceFileCallback), importSourceFileCaller);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        /// <summary>
        ///     文書ファイル情報の数
        /// </summary>
        public int SourceFileCount
        {
            get
            {
                return _sourceDictionary.Count;
            }
        }

        public ISourceFile GetMainSourceFile()
        {
            try
            {
                // After either a load or an import, numbering restarts at 1, so ID 1 is the main
                // source. An empty dictionary throws KeyNotFoundException, which is turned into a
                // null result.
                return (SourceFile)_sourceDictionary[1].Clone();
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// 登録してるファイルを文書ファイルクラスのリストに返す
        /// </summary>
        public ISourceFile[] GetAllSourceFiles()
        {
            // 文書ファイルリスト用変数用意
            ISourceFile[] sourceFile = new ISourceFile[_sourceDictionary.Count];

            // リストへ追加
            int i = 0;
            foreach (ISourceFile data in _sourceDictionary.Values)
            {
                // Values come out in ascending ID order, so index 0 holds ID 1.
                sourceFile[i] = (ISourceFile)((SourceFile)data).Clone();
                i++;
            }
            return sourceFile;
        }
        #endregion

        #region イベント

        /// <summary>
        ///     文書ファイルインポートが終了すると発生します。
        /// </summary>
        public event AsyncCompletedEventHandler ImportSourceFileCompleted;

        #endregion

        #region デリゲート

        /// <summary>
        ///     文書ファイルのインポート処理に使用するデリゲート
        /// </summary>
        /// <param name="sourceFile">インポートする文書ファイル</param>
        /// <param name="recursive">再帰するかどうか</param>
        private delegate void ImportSourceFileCaller(ISourceFile sourceFile, bool recursive);

        #endregion

        #region 非同期コールバックメソッド

        /// <summary>
        ///     文書インポート非同期要求完了時のコールバックメソッド
        /// </summary>
        private void ImportSourceFileCallback(IAsyncResult ar)
        {
            // 同期処理呼び出し元デリゲートインスタンスを取得
            ImportSourceFileCaller importSourceFileCaller = (ImportSourceFileCaller)ar.AsyncState;
            // Stays null when the import finishes without throwing.
            Exception ex = null;

            // EndInvoke rethrows here any exception that ImportSourceFile threw on the worker
            // thread, so it is captured and passed to the event. The busy flag is released before
            // the event is raised, so a handler may start another import.
            try
            {
                // 非同期要求の処理が完了するまで待機し結果を受け取る（処理結果は無いので使わない）
                importSourceFileCaller.EndInvoke(ar);
            }
            catch (Exception e)
            {
                // 非同期要求の実行中に発生したすべての例外をキャプチャする
                ex = e;
            }
            finally
            {
                // 非同期使用フラグを解除する
                Interlocked.Exchange(ref _usingAsync, 0);
            }


            // 非同期要求の完了を通知する
            OnImportSourceFileCompleted(ex);
        }

        #endregion

        /// <summary>
        /// Copies one file into destFolderPath under a random name that keeps the source extension,
        /// creating the folder if needed, and returns the new full path. For example, notes.pdf is
        /// stored as a random eight-character name followed by .pdf.
        /// </summary>
        private string Copy(string sourceFilePath, string destFolderPath)
        {
            if (!System.IO.Directory.Exists(destFolderPath))
            {
                System.IO.Directory.CreateDirectory(destFolderPath);
            }

            // The random name's own extension is dropped and the source file's extension is
            // appended instead.
            string destFileName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
            string destFilePath = System.IO.Path.Combine(destFolderPath, destFileName + System.IO.Path.GetExtension(sourceFilePath));

            // ランダムファイル名が発生すると例外が発生する。
            // 予めファイル存在チェックをしてランダムファイル名が存在していないか確認する。
            // 存在していた場合は新たなランダムファイル名を取得する。
            while (File.Exists(destFilePath))
            {
                destFileName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
                destFilePath = System.IO.Path.Combine(destFolderPath, destFileName + System.IO.Path.GetExtension(sourceFilePath));
            }


            try
            {
                // 文書をコピー
                System.IO.File.Copy(sourceFilePath, destFilePath);
            }
            catch (Exception e)
            {
                // The message carries only the source file's name, not its full path, together
                // with the original error text.
                throw new MdApplicationException(
                    string.Format(AuthorMiddleRsc.MSG_EX_DOC_PATH_COPY_FAILED,
                    (new FileInfo(sourceFilePath)).Name, e.Message));
            }

            //コピーしたファイルの読み取り専用属性を解除(コーディングガイドライン）
            System.IO.File.SetAttributes(destFilePath,
            System.IO.File.GetAttributes(destFilePath) & ~(System.IO.FileAttributes.ReadOnly));

            return destFilePath;
        }

        private void OnImportSourceFileCompleted(Exception ex)
        {
            // Nothing is raised when no handler is attached; cancelled is always false and no user
            // state is passed.
            if (this.ImportSourceFileCompleted != null)
            {
                this.ImportSourceFileCompleted(this, new AsyncCompletedEventArgs(ex, false, null));
            }
        }

        private void ValidateParam(ISourceFile sourceFile)
        {
            // An empty title or one of 21 characters throws, while a title of 20 characters
            // passes.
            if (sourceFile.Title == null || sourceFile.Title == "" || sourceFile.Title.Length > DocumentData.MAX_TITLE)
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MIN_MAX,
                    AuthorMiddleRsc.DOC_TITLE, MIN_TITLE, MAX_TITLE));

            // An empty description is accepted; only a null one or one longer than 50 characters
            // throws.
            if (sourceFile.Description == null || sourceFile.Description.Length > DocumentData.MAX_DISCRIPTION)
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX,
                    AuthorMiddleRsc.DOC_DESCRIPTION, MAX_DISCRIPTION));
        }

        /// <summary>
        /// Runs on the worker thread started by ImportSourceFileAsync. With recursive false it
        /// copies only the file named by sourceFile.Url. With recursive true it copies the whole
        /// folder that contains that file and registers every copied file. In both modes, any
        /// sources already registered are discarded first.
        /// </summary>
        private void ImportSourceFile(ISourceFile sourceFile, bool recursive)
        {
            if (sourceFile == null)
            {
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, ""));
            }

            ValidateParam(sourceFile);

            // フォルダディレクトリ指定

            // プロジェクトフォルダパスを取得
            string docsFolderPath = Path.Combine(projectPath, AuthorMiddleRsc.DOC_FOLDER_LOWER_PATH);

            // すでにディレクトリにファイルが登録されていた場合はリセットする
            if (_sourceDictionary.Count > 0)
            {
                // 内部のディクショナリー情報を解放
                _sourceDictionary.Clear();

                // Removes the earlier document folder with everything in it; if the delete fails,
                // the failure is ignored and the import continues.
                try
                {
                    System.IO.Directory.Delete(docsFolderPath, true);
                }
                catch
                { }

                // データサイズリセット
                this.InitDataSize();
                // Numbering restarts so that the newly imported main document gets ID 1.
                _maxSourceId = 0;
            }

            string targetPath = "";

            long targetFileSize;
            SourceFile wkSourceFile;

            if (!recursive)
            {
                // フォルダにコピー
                targetPath = Copy(sourceFile.Url, docsFolderPath);
                // The size is read from the source file, which the copy duplicates, and is added
                // to the material's running total.
                targetFileSize = new FileInfo(sourceFile.Url).Length;
                this.AddDataSize(targetFileSize);
                wkSourceFile = new SourceFile();
                wkSourceFile.Description = sourceFile.Description;
                wkSourceFile.Title = sourceFile.Title;
                // Only the copy's file name is passed, together with the folder, to build the
                // stored Url.
                wkSourceFile.SetUrl(docsFolderPath, Path.GetFileName(targetPath));

                // コンテンツディクショナリにデータを登録
                _maxSourceId++;
                // After a reset or on an empty project this is 1.
                wkSourceFile.Id = _maxSourceId;
                _sourceDictionary.Add(wkSourceFile.Id, wkSourceFile);

                // 最終更新日時を更新
                this.UpdateLastModified();
                return;
            }

            // In recursive mode the given file serves mainly to locate its folder, and everything
            // in that folder is imported.
            string foldPath = Path.GetDirectoryName(sourceFile.Url);
            string fileName = new FileInfo(sourceFile.Url).Name;
            if (!Directory.Exists(foldPath))
            {
                throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_DOC_PATH_COPY_FAILED, fileName, AuthorMiddleRsc.MSG_EX_DOC_DIRECTORY_NOTFOUND));
            }
            // フォルダ内すべてのコンテンツを登録
            DirectoryInfo comeDir = new DirectoryInfo(foldPath);

            // ディレクトリチェック
            CheckPath(comeDir, false);

            // A new list for each import collects the copies that CopyDirectory makes; CheckPath
            // has already validated every name before any file is written.
            _copyList = new List<string>();
            List<SourceFile> targetList;
            try
            {
                // The folder's contents land directly in docsFolderPath, so src\a.pdf becomes
                // docs\a.pdf and src\sub\c.pdf becomes docs\sub\c.pdf.
                foldPath = Path.GetDirectoryName(sourceFile.Url);
                // フォルダコピー
                CopyDirectory(foldPath, docsFolderPath);
            }
            catch (Exception e)
            {
                // 再帰時の途中ファイル削除
                try { System.IO.Directory.Delete(docsFolderPath, true); }
                catch { }

                // The partial copy is deleted before throwing, so no half-imported folder is left
                // behind.
                throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_DOC_PATH_COPY_FAILED, fileName, e.Message));
            }

            // コンテンツディクショナリー登録用リスト
            targetList = new List<SourceFile>();

            // コンテンツ情報登録
            for (int i = 0; i <= _copyList.Count; i++)
            {
                // 要素の追加
                targetList.Add(new SourceFile());
                // コンテンツID
                _maxSourceId++;
                // Entry 0 is the main document named by sourceFile, and entries from 1 on map to
                // _copyList[i - 1].
                targetList[i].Id = _maxSourceId;

                // 先頭の場合
                if (i == 0)
                {
                    targetList[0].Description = sourceFile.Description;
                    targetList[0].Title = sourceFile.Title;
                    targetList[0].SetUrl(docsFolderPath, new DirectoryInfo(sourceFile.Url).Name);
                    // Removing the main file shrinks _copyList by one, which the <= bound relies
                    // on. For example, copies of a.pdf (the main file), b.pdf and sub\c.pdf give a
                    // count of 3; after the removal the count is 2, so the loop runs for i = 0, 1
                    // and 2 and assigns IDs 1 to 3.
                    _copyList.Remove(Path.Combine(docsFolderPath, new DirectoryInfo(sourceFile.Url).Name));
                }
                // 先頭以外の場合
                else if (i > 0)
                {
                    // Only the main document carries a title and description; every other file
                    // gets empty strings.
                    targetList[i].Description = string.Empty;
                    targetList[i].Title = string.Empty;
                    string target = _copyList[i - 1];
                    // Strips the document folder and the separator after it, so docs\sub\c.pdf
                    // becomes sub\c.pdf, which SetUrl then joins with the folder again.
                    target = target.Remove(0, docsFolderPath.Length + 1);
                    targetList[i].SetUrl(docsFolderPath, target);
                }
                // ファイルサイズ
                this.AddDataSize(new FileInfo(targetList[i].Url).Length);
                // コンテンツ保持用ディクショナリー
                _sourceDictionary.Add(targetList[i].Id, targetList[i]);
            }

            // 最終更新日時を更新
            this.UpdateLastModified();
        }

        /// <summary>
        ///     再起コピー時のディレクトリチェックメソッド
        /// </summary>
        /// <param name="comeDir">運ばれたディレクトリ</param>
        /// <param name="includesItself">ディレクトリも含むかどうか</param>
        private void CheckPath(DirectoryInfo comeDir, bool includesItself)
        {
            // The starting folder is checked with includesItself false, so its own name is not
            // tested, while each subfolder's name is checked on the recursive call.
            if (includesItself && !IsValidEntryName(comeDir.Name))
            {
                throw new MdOperationForbiddenException(string.Format(AuthorMiddleRsc.MSG_EX_DOC_PATH_NOTUSE_INTERNET,
                    comeDir.Name));
            }

            foreach (FileInfo file in comeDir.GetFiles())
            {

                if (!IsValidEntryName(file.Name))
                {
                    // The message names the folder that holds the rejected file, not the file
                    // itself.
                    throw new MdOperationForbiddenException(string.Format(AuthorMiddleRsc.MSG_EX_DOC_PATH_NOTUSE_INTERNET,
                        comeDir.Name));
                }
            }
            // Recursion covers every level, so the whole tree is validated before CopyDirectory
            // runs.
            foreach (DirectoryInfo childDir in comeDir.GetDirectories())
                CheckPath(childDir, true);
        }

        /// <summary>
        /// <para>再帰してコピーする</para>
        /// </summary>
        /// <param name="sourceDirName"> 転送元パス</param>
        /// <param name="destDirName"> 転送先パス</param>
        private void CopyDirectory(string sourceDirName, string destDirName)
        {
            // フォルダが存在しなければ作成
            if (!System.IO.Directory.Exists(destDirName))
            {
                System.IO.Directory.CreateDirectory(destDirName);
            }

            // コピー元のディレクトリにあるファイルをコピー先にコピーする

            string copyFileName = "";
            // Existing destination files are overwritten, and each copied path is added to
            // _copyList. A folder's files are recorded before those of its subfolders, in the
            // order GetFiles returns them.
            foreach (string fileName in System.IO.Directory.GetFiles(sourceDirName))
            {
                copyFileName = System.IO.Path.Combine(destDirName, System.IO.Path.GetFileName(fileName));
                System.IO.File.Copy(fileName, copyFileName, true);
                _copyList.Add(copyFileName);

                //コピーしたファイルの読み取り専用属性を解除(コーディングガイドライン）
                System.IO.File.SetAttributes(copyFileName,
                    System.IO.File.GetAttributes(copyFileName) & ~(System.IO.FileAttributes.ReadOnly));
            }

            // コピー元のディレクトリにあるディレクトリについて、
            // 再帰的に呼び出す
            foreach (string directoryName in System.IO.Directory.GetDirectories(sourceDirName))
                CopyDirectory(directoryName,
                    System.IO.Path.Combine(destDirName, new DirectoryInfo(directoryName).Name));
        }

        /// <summary>
        ///     保持しているデータサイズにファイルサイズを加算する
        /// </summary>
        /// <param name="additonalDataSize">加算するファイルサイズ</param>
        private void AddDataSize(long additonalDataSize)
        {
            ((MdMaterial)this.option).DataSize = additonalDataSize + this.DataSize;
        }

        /// <summary>
        /// 最終更新日を現在の時間に変更する
        /// </summary>
        private void UpdateLastModified()
        {
            // Each successful import marks the data dirty, which raises the change event once if
            // the data was clean.
            DateTime dt = DateTime.Now;
            ((MdMaterial)this.option).ModifiedDateTime = dt;
            base.SetDirty(true);
        }

        /// <summary>
        /// データサイズを初期化
        /// </summary>
        private void InitDataSize()
        {
            ((MdMaterial)this.option).DataSize = 0;
        }
    }
}
