/*
 * Keeps the project's narration list in memory and stores it as a UTF-16 XML file under the
 * project folder. The table registers itself as its own option. Load reads the file, checks that
 * it is well-formed, passes the text to Parse, marks the table clean, and then raises
 * NarrationsLoaded with copies of the entries if there are any. Unlike the caption table there is
 * no ID counter and no size limit, and adding replaces any entry with the same ID. Most edits
 * raise an event and mark the table dirty; SetDuration and RefreshNarrationDataList do neither.
 */
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 音声テーブル処理用のクラス
    /// </summary>
    public class NarrationDatas : DataManagerBase, IXmlString
    {
        /// <summary>音声リスト格納オブジェクト</summary>
        private List<NarrationData> _narrationDataList;

        /// <summary>見出しデータリスト格納オブジェクト</summary>
        public List<NarrationData> PPTNarrationDataList { get; set; }

        /// <summary>
        /// 音声テーブルで使用するIDを生成するための話者名オブジェクト
        /// </summary>
        public string PPTTalkerName { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NarrationDatas()
        {
            // Relative path of the table file; Load and Save join it to the project path.
            this.xmlLowerPath = AuthorMiddleRsc.NARRATION_XML_LOWER_PATH;
            this._narrationDataList = new List<NarrationData>();
            // Load calls Parse through this reference, so Parse runs on this same instance and
            // fills its own list.
            this.option = this;
        }

        /// <summary>
        /// 現在の音声データ件数を取得します。
        /// </summary>
        public int Count
        {
            get
            {
                int tmp = 0;
                // A missing list counts as empty.
                if (this._narrationDataList != null)
                {
                    tmp = this._narrationDataList.Count;
                }

                return tmp;
            }
        }

        /// <summary>
        /// 音声テーブルのデータへパースする処理(昔作ったXMLではこの後企画やヘッダトレーラーのタグが来るので、そこはパースしないので要注意)
        /// </summary>
        /// <param name="xml">XML文字列</param>
        public void Parse(string xml)
        {
            // Any failure empties the whole list through Init, including entries held before this
            // call, and then rethrows.
            try
            {
                // Entries are added to the current list without clearing it first, so parsing into
                // a table that already holds entries adds to them.
                XmlUtility xmlUtilParent = new XmlUtility(xml);
                string[] narrationDataValues = xmlUtilParent.GetOuterXmlArray("/narrationDatas/narrationDataList/narrationData");

                // 音声テーブルのパース
                if (narrationDataValues != null)
                {
                    for (int i = 0; i < narrationDataValues.Length; i++)
                    {
                        XmlUtility xmlUtil = new XmlUtility(narrationDataValues[i]);

                        NarrationData newNarrationData;
                        string narrationId = xmlUtil.GetInnerText("/narrationData/narrationId");
                        // An entry with no narrationId gets ID 0 from the parameterless
                        // constructor; other missing fields keep their defaults.
                        if (narrationId != null)
                        {
                            newNarrationData = new NarrationData(int.Parse(narrationId));
                        }
                        else
                        {
                            newNarrationData = new NarrationData();
                        }

                        string narrationText = xmlUtil.GetInnerText("/narrationData/narrationText");
                        string kana = xmlUtil.GetInnerText("/narrationData/kana");
                        string talkerName = xmlUtil.GetInnerText("/narrationData/talkerName");
                        string volume = xmlUtil.GetInnerText("/narrationData/volume");
                        string speed = xmlUtil.GetInnerText("/narrationData/speed");
                        string pitch = xmlUtil.GetInnerText("/narrationData/pitch");
                        string range = xmlUtil.GetInnerText("/narrationData/range");
                        string duration = xmlUtil.GetInnerText("/narrationData/duration");
                        string startTime = xmlUtil.GetInnerText("/narrationData/startTime");

                        newNarrationData.NarrationText = narrationText;
                        newNarrationData.Kana = kana;
                        newNarrationData.TalkerName = talkerName;
                        if (volume != null)
                        {
                            // Numbers are read with a decimal point, as ToXml writes them in any culture.
                            newNarrationData.Volume = float.Parse(volume, CultureInfo.InvariantCulture);
                        }
                        if (speed != null)
                        {
                            newNarrationData.Speed = float.Parse(speed, CultureInfo.InvariantCulture);
                        }
                        if (pitch != null)
                        {
                            newNarrationData.Pitch = float.Parse(pitch, CultureInfo.InvariantCulture);
                        }
                        if (range != null)
                        {
                            newNarrationData.Range = float.Parse(range, CultureInfo.InvariantCulture);
                        }
                        if (duration != null)
                        {
                            newNarrationData.Duration = long.Parse(duration);
                        }
                        if (startTime != null)
                        {
                            newNarrationData.StartTime = long.Parse(startTime);
                        }
                        
                        // Path is not stored in the XML, so every parse gives the entry a new
                        // name. GetRandomFileName returns a random name with an extension, the
                        // extension is dropped and .wav is added, and the file goes in the
                        // narration temp folder. This needs projectPath, which Load sets before
                        // calling Parse, and it creates that folder if it is missing.
                        newNarrationData.Path = Path.Combine(this.GetNarrationTempFolderPath(),
                                                             Path.GetFileNameWithoutExtension(Path.GetRandomFileName())) + ".wav";

                        _narrationDataList.Add(newNarrationData);
                    }
                }
            }
            catch (Exception)
            {
                // 先頭要素が特定できないならパースエラー。解析していたデータは初期化して例外を呼び出し元へ渡す。
                Init();

                // On any error, everything parsed so far is cleared and the error goes on to Load,
                // which reports it instead of marking the table clean.
                throw;
            }
        }

        /// <summary>
        /// XML文書を作成します
        /// </summary>
        /// <returns>XML文書</returns>
        public string ToXml()
        {
            string docXml = null;

            StringWriter sw = new StringWriter();
            XmlDocument doc = new XmlDocument();

            try
            {
                //XML文字列生成
                // narrationDatas親要素作成
                XmlElement narrationDatas = this.AddChild(doc, doc, "narrationDatas");

                // narrationDataList親要素
                XmlElement element0 = this.AddChild(doc, narrationDatas, "narrationDataList");

                // Writes narrationDatas, then narrationDataList, then one narrationData per entry
                // in list order. Each holds ID, text, kana, talker name, the four voice settings,
                // duration and start time. Parse reads these same paths back.
                foreach (NarrationData narrationData in _narrationDataList)
                {
                    // narrationData親要素
                    XmlElement element1 = this.AddChild(doc, element0, "narrationData");

                    // narrationData情報
                    this.AddChild(doc, element1, "narrationId", narrationData.NarrationId);
                    // A null string makes no element, so Parse later gets no value for it and the
                    // property stays null.
                    this.AddChild(doc, element1, "narrationText", narrationData.NarrationText);
                    this.AddChild(doc, element1, "kana", narrationData.Kana);
                    this.AddChild(doc, element1, "talkerName", narrationData.TalkerName);
                    this.AddChild(doc, element1, "volume", narrationData.Volume);
                    this.AddChild(doc, element1, "speed", narrationData.Speed);
                    this.AddChild(doc, element1, "pitch", narrationData.Pitch);
                    this.AddChild(doc, element1, "range", narrationData.Range);
                    this.AddChild(doc, element1, "duration", narrationData.Duration);
                    this.AddChild(doc, element1, "startTime", narrationData.StartTime);
                }
                
                doc.Save(sw);

                docXml = sw.ToString();
            }
            finally
            {
                // The writer is closed even if building the document throws, and the exception
                // still reaches Save.
                if (sw != null)
                {
                    sw.Close();
                }
            }

            return docXml;
        }

        /// <summary>
        /// 音声テーブルをXMLから復元します
        /// </summary>
        /// <param name="projectPath">プロジェクトパス</param>
        public override void Load(string projectPath)
        {
            string filepath = Path.Combine(projectPath, this.xmlLowerPath);

            // 音声テーブルファイルを読み込む
            string readXML;

            // 指定されたパスのファイルが存在しない場合、存在フラグをfalseで更新してから処理を戻す。
            if (!File.Exists(filepath))
            {
                // With no file, the list is left as it is and only the path is recorded, so Save
                // and GetNarrationTempFolderPath can work. No event is raised and the dirty flag
                // is not changed.
                this.fileExists = false;
                this.projectPath = projectPath;
                return;
            }

            // プロジェクトパスをロード時にパスを設定する
            this.projectPath = projectPath;

            // 存在フラグを更新する
            this.fileExists = true;

            // projectPath and fileExists are set before reading, so they stay set even if the read
            // or the parse below throws. Parse needs projectPath to build audio paths.
            try
            {
                using (StreamReader sr = new StreamReader(filepath, System.Text.Encoding.Unicode))
                {
                    readXML = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                // Read failures become MdSystemException; content errors below become
                // MdApplicationException.
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
            }

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // Rejects text that is not well-formed XML before Parse touches the list.
                xmldoc.LoadXml(readXML);

                // オプションでパースする
                this.option.Parse(readXML);
            }
            catch (Exception ex)
            {
                // If Parse failed, it has already emptied the list; a failure in LoadXml leaves
                // the list as it was. In both cases the table is not marked clean and PostLoad
                // does not run.
                throw new MdApplicationException(
                    AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
            }

            // dirty であるか否かを取得・設定するプロパティを設定
            SetDirty(false);

            // サーバへ送るデータの作成を行う
            PostLoad();
        }

        /// <summary>
        /// 音声をロードしたときに発生するイベント
        /// </summary>
        /// <remarks>
        /// あまりメモリを考慮して、イベントで取得するのはやめてほしいのですが作成方法の関係から考慮しました。
        /// </remarks>
        protected override void PostLoad()
        {
            // The base step runs first. The event then gets a copy of the list, so handlers cannot
            // change the table's entries through it. An empty table raises nothing.
            base.PostLoad();
            if (this.Count > 0)
            {
                List<NarrationData> tmpList = GetNarrationDataList();

                OnNarrationsLoaded(tmpList);
            }
        }

        /// <summary>
        /// 音声データリストのコピーを取得します
        /// </summary>
        /// <returns>作成した音声データリスト</returns>
        public List<NarrationData> GetNarrationDataList()
        {
            // 新たなリストの作成
            List<NarrationData> newNarrationDataList = new List<NarrationData>();

            // そのまま返していたが、コピーを返すように変更
            if (this.Count == 0)
            {
                // 空リストを返す
                return newNarrationDataList;
            }

            // Edits to a returned copy stay out of the table until they are passed to
            // UpdateNarrationData or AddNarrationData.
            foreach (NarrationData narrationData in this._narrationDataList)
            {
                // Copies all eleven fields, Path included. The same field list appears in
                // GetNarrationData, RefreshNarrationDataList and UndoNarrationDataList, so a field
                // added to NarrationData must be added to all four.
                NarrationData newNarrationData = new NarrationData(narrationData.NarrationId);
                newNarrationData.NarrationText = narrationData.NarrationText;
                newNarrationData.Kana = narrationData.Kana;
                newNarrationData.Duration = narrationData.Duration;
                newNarrationData.Path = narrationData.Path;
                newNarrationData.StartTime = narrationData.StartTime;
                newNarrationData.TalkerName = narrationData.TalkerName;
                newNarrationData.Speed = narrationData.Speed;
                newNarrationData.Volume = narrationData.Volume;
                newNarrationData.Pitch = narrationData.Pitch;
                newNarrationData.Range = narrationData.Range;

                newNarrationDataList.Add(newNarrationData);
            }

            return newNarrationDataList;
        }

        /// <summary>
        /// 音声生成時に使用する一時フォルダの作成を行います。
        /// </summary>
        /// <returns>作成した音声一時フォルダパス</returns>
        public string GetNarrationTempFolderPath()
        {
            // Path.Combine throws on a null projectPath, so this works only after Load has
            // recorded one. The folder is created if missing, so a call may write to the file
            // system.
            string tmpPath = Path.Combine(this.projectPath, AuthorMiddleRsc.NARRATION_FOLDER_LOWER_PATH);

            // 音声一時フォルダが存在しない場合は、作成する。
            if (!Directory.Exists(tmpPath))
            {
                Directory.CreateDirectory(tmpPath);
            }

            return tmpPath;
        }

        /// <summary>
        /// 指定された音声IDをもつデータのコピーを取得します
        /// </summary>
        /// <param name="narrationId">音声ID</param>
        /// <returns>指定された音声IDが存在する場合、その音声データ、存在しない場合はnullを返します。</returns>
        public NarrationData GetNarrationData(int narrationId)
        {
            // Takes the first match in list order and returns a copy, so edits need
            // UpdateNarrationData to take effect.
            NarrationData findData = this._narrationDataList.Find(
                delegate(NarrationData narrationData) { return (narrationData.NarrationId == narrationId); });

            // 指定した文言が存在しない場合は nullを返す
            if (findData == null)
            {
                return null;
            }

            // コピーを返す
            NarrationData newNarrationData = new NarrationData(findData.NarrationId);
            newNarrationData.NarrationText = findData.NarrationText;
            newNarrationData.Kana = findData.Kana;
            newNarrationData.Duration = findData.Duration;
            newNarrationData.Path = findData.Path;
            newNarrationData.StartTime = findData.StartTime;
            newNarrationData.TalkerName = findData.TalkerName;
            newNarrationData.Speed = findData.Speed;
            newNarrationData.Volume = findData.Volume;
            newNarrationData.Pitch = findData.Pitch;
            newNarrationData.Range = findData.Range;

            return newNarrationData;
        }

        /// <summary>
        /// 音声データの追加を行います
        /// </summary>
        /// <param name="narrationData">追加する音声データ</param>
        public void AddNarrationData(NarrationData narrationData)
        {
            // 題材作成とは異なる描画方法をとるので、題材Idの制御は行わず、そのまま追加。
            this._narrationDataList.RemoveAll(delegate(NarrationData x)
            { return x.NarrationId == narrationData.NarrationId; });

            // Any entry with the same ID was removed just above, so the new one replaces it but
            // moves to the end of the list. The caller's object is stored without copying, and
            // NarrationAdded fires even when an entry was replaced.
            this._narrationDataList.Add(narrationData);
            this.OnNarrationAdded(narrationData);
            this.SetDirty(true);
        }

        /// <summary>
        /// 音声データの追加を行います
        /// </summary>
        /// <param name="narrationDatas">追加する音声データのリスト</param>
        public void AddNarrationDataBatch(List<NarrationData> narrationDatas)
        {
            // Entries are appended without the same-ID removal that AddNarrationData does, so two
            // entries may share an ID afterwards.
            foreach(NarrationData data in narrationDatas)
            this._narrationDataList.Add(data);

            // Handlers receive the caller's own list, not a copy.
            this.OnNarrationsAdded(narrationDatas);
            this.SetDirty(true);
        }

        /// <summary>
        /// 音声データの更新を行います
        /// </summary>
        /// <param name="narrationData">更新する音声データ</param>
        public void UpdateNarrationData(NarrationData narrationData)
        {
            // Puts the given object in place of the first entry with a matching ID. With no match
            // nothing changes and no event is raised.
            for (int i = 0; i < this.Count; i++)
            {
                if (narrationData.NarrationId == this._narrationDataList[i].NarrationId)
                {
                    // 一致した場合は更新を行い、処理を終了する
                    this._narrationDataList[i] = narrationData;
                    this.OnNarrationUpdated(narrationData);
                    this.SetDirty(true);

                    return;
                }
            }
        }

        /// <summary>
        /// 音声データの削除を行います
        /// </summary>
        /// <param name="narrationId">削除する音声データのID</param>
        public void RemoveNarrationData(int narrationId)
        {
            // 1件でも消えたらOnNarrationRemoved、dirtyの処理を行う。 
            if (this._narrationDataList.RemoveAll(delegate(NarrationData x) { return x.NarrationId == narrationId; }) > 0)
            {
                // RemoveAll drops every entry with this ID. The event and the dirty flag follow
                // only if at least one was removed, and one event covers them all.
                this.OnNarrationRemoved(narrationId);
                this.SetDirty(true);

                return;
            }
        }

        /// <summary>
        /// 音声データの内容をすべて削除します。
        /// </summary>
        public void ClearNarrationData()
        {
			// An empty table raises no event and does not set the dirty flag.
			if (this.Count == 0)
            {
                return;
			}

            this._narrationDataList.Clear();
            this.OnNarrationCleared();
            this.SetDirty(true);
        }

        /// <summary>
        /// 音声リストの音声クリア要求
        /// </summary>
        public void ClearNarrationDataForSourceLayers()
        {
            if (this.Count == 0)
            {
                return;
            }

            this._narrationDataList.Clear();
            // Empties the list like ClearNarrationData but raises NarrationStateUpdated instead of
            // NarrationCleared, so listeners can tell the two clears apart.
            this.OnNarrationStateUpdated();
            this.SetDirty(true);
        }

        /// <summary>
        /// 音声全体の継続時間の設定
        /// </summary>
        /// <param name="narrationId">音声ID</param>
        /// <param name="duration">継続時間(ミリ秒)</param>
        public void SetDuration(int narrationId ,long duration)
        {
            foreach (NarrationData ndata in this._narrationDataList)
            {
                if (ndata.NarrationId == narrationId)
                {
                    // Changes the stored entry in place with no event and no dirty flag; a caller
                    // needing either must raise or set it separately.
                    ndata.Duration = duration;
                    return;
                }
            }

            // Only the first entry with the ID is changed; if there is none, this throws
            // ArgumentException with no message.
            throw new ArgumentException();
        }

        /// <summary>
        /// 音声テーブルをUndo、Redo時の処理用のメソッドです。
        /// </summary>
        /// <param name="narrationDataList">音声データのリスト</param>
        public void RefreshNarrationDataList(List<NarrationData> narrationDataList)
        {
            // Swaps in copies of the given list with no event and without marking the table dirty,
            // unlike UndoNarrationDataList.
            _narrationDataList = new List<NarrationData>();
            foreach (NarrationData narrationData in narrationDataList)
            {
                NarrationData newNarrationData = new NarrationData(narrationData.NarrationId);
                newNarrationData.NarrationText = narrationData.NarrationText;
                newNarrationData.Kana = narrationData.Kana;
                newNarrationData.Duration = narrationData.Duration;
                newNarrationData.Path = narrationData.Path;
                newNarrationData.StartTime = narrationData.StartTime;
                newNarrationData.TalkerName = narrationData.TalkerName;
                newNarrationData.Speed = narrationData.Speed;
                newNarrationData.Volume = narrationData.Volume;
                newNarrationData.Pitch = narrationData.Pitch;
                newNarrationData.Range = narrationData.Range;

                _narrationDataList.Add(newNarrationData);
            }
        }

        /// <summary>
        /// 音声テーブルをUndo、Redo時の処理用のメソッドです。
        /// </summary>
        /// <param name="narrationDataList">音声データのリスト</param>
        public void UndoNarrationDataList(List<NarrationData> narrationDataList)
        {
            // Swaps in copies and raises NarrationUpdated once per entry, passing the copy the
            // table now holds, then marks the table dirty once. Entries dropped by the swap get no
            // removal event.
            _narrationDataList = new List<NarrationData>();
            foreach (NarrationData narrationData in narrationDataList)
            {
                NarrationData newNarrationData = new NarrationData(narrationData.NarrationId);
                newNarrationData.NarrationText = narrationData.NarrationText;
                newNarrationData.Kana = narrationData.Kana;
                newNarrationData.Duration = narrationData.Duration;
                newNarrationData.Path = narrationData.Path;
                newNarrationData.StartTime = narrationData.StartTime;
                newNarrationData.TalkerName = narrationData.TalkerName;
                newNarrationData.Speed = narrationData.Speed;
                newNarrationData.Volume = narrationData.Volume;
                newNarrationData.Pitch = narrationData.Pitch;
                newNarrationData.Range = narrationData.Range;

                _narrationDataList.Add(newNarrationData);
                this.OnNarrationUpdated(newNarrationData);
            }
            this.SetDirty(true);
        }

        /// <summary>
        /// 音声追加イベント
        /// </summary>
        public event NarrationDataUpdatedEventHandler NarrationAdded;

        /// <summary>
        /// 音声更新イベント
        /// </summary>
        public event NarrationDataUpdatedEventHandler NarrationUpdated;

        /// <summary>
        /// 音声削除イベント
        /// </summary>
        public event NarrationDataDeletedEventHandler NarrationRemoved;

        /// <summary>
        /// 音声クリアイベント
        /// </summary>
        public event EventHandler NarrationCleared;

        /// <summary>
        /// 音声(ソース系クリア)クリアイベント
        /// </summary>
        public event EventHandler NarrationStateUpdated;

        /// <summary>
        /// 音声Undo、Redoイベント
        /// </summary>
        public event NarrationDataUpdatedEventHandler NarrationUndo;

        /// <summary>
        /// 音声追加(バッチ)イベント
        /// </summary>
        public event NarrationDatasUpdatedEventHandler NarrationsAdded;

        /// <summary>
        /// 音声ロード(バッチ)イベント
        /// </summary>
        public event NarrationDatasUpdatedEventHandler NarrationsLoaded;

        /// <summary>
        /// 音声を追加した時に発生するイベント
        /// </summary>
        /// <param name="narrationData">追加した音声</param>
        protected void OnNarrationAdded(NarrationData narrationData)
        {
            // Each raiser checks for subscribers first, because invoking an event with no handlers
            // throws NullReferenceException.
            if (this.NarrationAdded != null)
            {
                // Handlers get the object the table holds, not a copy.
                this.NarrationAdded(this, new NarrationUpdatedEventArgs(narrationData));
            }
        }

        /// <summary>
        /// 音声を追加した時に発生するイベント
        /// </summary>
        /// <param name="narrationDatas">追加した音声</param>
        protected void OnNarrationsAdded(List<NarrationData> narrationDatas)
        {
            if (this.NarrationsAdded != null)
            {
                this.NarrationsAdded(this, new NarrationsUpdatedEventArgs(narrationDatas));
            }
        }

        /// <summary>
        /// 音声を読み込んだ時に発生するイベント
        /// </summary>
        /// <param name="narrationDatas">読み込んだ音声</param>
        protected void OnNarrationsLoaded(List<NarrationData> narrationDatas)
        {
            if (this.NarrationsLoaded != null)
            {
                // PostLoad passes a copy of the table's list here.
                this.NarrationsLoaded(this, new NarrationsUpdatedEventArgs(narrationDatas));
            }
        }

        /// <summary>
        /// 音声を更新した時に発生するイベント
        /// </summary>
        /// <param name="narrationData">更新された音声データ</param>
        protected void OnNarrationUpdated(NarrationData narrationData)
        {
            if (this.NarrationUpdated != null)
            {
                this.NarrationUpdated(this, new NarrationUpdatedEventArgs(narrationData));
            }
        }

        /// <summary>
        /// 音声を削除した時に発生するイベント
        /// </summary>
        /// <param name="narrationId">削除された音声の音声ID</param>
        protected void OnNarrationRemoved(int narrationId)
        {
            if (this.NarrationRemoved != null)
            {
                this.NarrationRemoved(this, new NarrationDeletedEventArgs(narrationId));
            }
        }

        /// <summary>
        /// 音声クリアしたときに発生するイベント
        /// </summary>
        protected void OnNarrationCleared()
        {
            if (this.NarrationCleared != null)
            {
                this.NarrationCleared(this, new EventArgs());
            }
        }

        /// <summary>
        /// 音声クリアしたときに発生するイベント(ソース系クリア)
        /// </summary>
        protected void OnNarrationStateUpdated()
        {
            if (this.NarrationStateUpdated != null)
            {
                this.NarrationStateUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Adds nothing to the base step; Save calls it after checking the project path and before
        /// ToXml.
        /// </summary>
        protected override void PreSave()
        {
            base.PreSave();
        }

        /// <summary>
        /// 指定したOutput要素の下位に子要素を作成します
        /// </summary>
        /// <param name="doc">XML文書</param>
        /// <param name="parent">子ノードを作成する親ノード</param>
        /// <param name="nodeName">作成する子ノード名</param>
        /// <param name="innerText">作成する子ノード下のテキスト</param>
        /// <returns>作成したノード</returns>
        private XmlElement AddChild(XmlDocument doc, XmlNode parent,
                                    string nodeName, object innerText)
        {
            XmlElement node = null;

            if (innerText != null)
            {
                node = doc.CreateElement(nodeName);
                // InvariantCulture makes floats use a decimal point on any system, so Volume 1.5
                // is written as 1.5 and never 1,5, which is the form Parse reads.
                node.InnerText = Convert.ToString(innerText, CultureInfo.InvariantCulture);

                // 親ノードに追加
                parent.AppendChild(node);
            }

            return node;
        }

        /// <summary>
        /// 指定したOutput要素の下位に子要素を作成します
        /// </summary>
        /// <param name="doc">XML文書</param>
        /// <param name="parent">子ノードを作成する親ノード</param>
        /// <param name="nodeName">作成する子ノード名</param>
        /// <returns>作成したノード</returns>
        private XmlElement AddChild(XmlDocument doc, XmlNode parent, string nodeName)
        {
            // Empty text instead of null makes sure container elements are always created.
            return this.AddChild(doc, parent, nodeName, string.Empty);
        }

        /// <summary>
        /// 初期化する
        /// </summary>
        private void Init()
        {
            // Only empties the list. No event is raised and the dirty flag is left as it was, so a
            // failed Parse does not notify listeners.
            this._narrationDataList.Clear();
        }

        /// <summary>
        /// 音声データをXMLに出力することで保存します。
        /// </summary>
        public override void Save()
        {
            // プロジェクトフォルダが読み込まれているか
            if (this.projectPath == null)
            {
                // 読み込まれていない場合は、例外を発生させる。
                throw new InvalidOperationException(
                    AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
            }

            PreSave();

            // XMLの作成
            string strXMLDoc = this.ToXml();

            // 出力ファイルのフルパスの算出
            string filepath = Path.Combine(this.projectPath, this.xmlLowerPath);

            //データがあれば保存
            if (0 != this._narrationDataList.Count)
            {
                // XMLの出力
                try
                {
                    // フォルダがなければ作成
                    if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                    {
                        // StreamWriter does not create missing folders, so the folder is made
                        // first.
                        Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                    }

                    // Overwrites any existing file, in UTF-16 to match the encoding Load reads
                    // with.
                    using (StreamWriter sw = new StreamWriter(filepath, false, System.Text.Encoding.Unicode))
                    {
                        sw.Write(strXMLDoc);
                        sw.Close();
                    }

                    // テーブルファイルの存在フラグをtrueにする。
                    this.fileExists = true;
                }
                catch (Exception ex)
                {
                    // XMLの保存に失敗した場合は、例外を発生させる。
                    throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
                }
            }
            else if (File.Exists(filepath))
            {
                // データがなければ以前のファイルを削除する
                File.Delete(filepath);
                // An empty table removes the old file, so a later Load finds none. In every branch
                // that does not throw, the table is then marked clean.
                this.fileExists = false;
            }

            // dirtyフラグをfalseで更新する
            SetDirty(false);
        }
    }
}
