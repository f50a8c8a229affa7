/*
 * Keeps the project's caption list in memory, hands out copies of it, and stores it as a UTF-16
 * XML file under the project folder. Callers get a new ID from GetNewCaptionData, fill in the
 * caption, and pass it to AddCaptionData. That method applies the 100-entry limit, raises
 * CaptionAdded, marks the table dirty and only then moves the ID counter on. Update, remove and
 * clear change the list and raise matching events. AddSpacePadding and CutSpacePadding shift
 * captions when media time is inserted or cut. Load must run before Save, because Save needs the
 * project path that Load records.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;
using System.IO;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 字幕テーブル処理用のクラス
    /// </summary>
    public class CaptionDataTable : DataManagerBase
    {
        /// <summary>字幕データリスト格納オブジェクト</summary>
        private List<CaptionData> _captionDataList;
        /// <summary>字幕の最大データ数</summary>
        public const int MAX_CAPTION_COUNT = 100;   // 変更可能性あり

        /// <summary>
        /// 字幕テーブルで使用するIDを生成するための字幕ID発行番号
        /// </summary>
        private int _nextCaptionId = 1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CaptionDataTable()
        {
            // Relative path of the table's XML file; Load and Save join it to the project path.
            this.xmlLowerPath = AuthorMiddleRsc.CAPTIONDATATABLE_XML_LOWER_PATH;

            // The list starts empty, so Count is 0 and IsAddCaptionData accepts any start time
            // until something is added or loaded.
            this._captionDataList = new List<CaptionData>();
        }

        /// <summary>
        /// 現在の字幕データ件数を取得します。
        /// </summary>
        public int Count
        {
            get
            {
                int tmp = 0;
                // A missing list counts as empty, so IsMaxCaptionCount, ClearCaptionData and the
                // copy methods need no null check of their own.
                if (this._captionDataList != null)
                {
                    tmp = this._captionDataList.Count;
                }

                return tmp;
            }
        }

        /// <summary>
        /// 字幕データリストのコピーを取得します
        /// </summary>
        /// <returns>作成した字幕データリスト</returns>
        public List<CaptionData> GetCaptionDataList()
        {
            // 新たなリストの作成
            List<CaptionData> newCaptionDataList = new List<CaptionData>();

            // そのまま返していたが、コピーを返すように変更
            if (this.Count == 0)
            {
                // 空リストを返す
                return newCaptionDataList;
            }

            // Each entry is rebuilt field by field, so changing a returned caption leaves the
            // table untouched until it is passed back through UpdateCaptionData. AddSpacePadding
            // relies on this to edit its working copies freely.
            foreach (CaptionData captionData in this._captionDataList)
            {
                // The copy keeps the original ID, so it still matches its source when handed to
                // UpdateCaptionData or RemoveCaptionData.
                CaptionData newCaptionData = new CaptionData(captionData.CaptionId);
                newCaptionData.Caption = captionData.Caption;
                newCaptionData.StartTime = captionData.StartTime;
                newCaptionData.EndTime = captionData.EndTime;

                newCaptionDataList.Add(newCaptionData);
            }

            return newCaptionDataList;
        }

        /// <summary>
        /// 指定された字幕IDをもつデータのコピーを取得します
        /// </summary>
        /// <param name="captionId">字幕ID</param>
        /// <returns>指定された字幕IDが存在する場合、その字幕データ、存在しない場合はnullを返します。</returns>
        public CaptionData GetCaptionData(int captionId)
        {
            // Find returns the first caption with this ID in list order; if the ID occurs more
            // than once, later entries are never returned here.
            CaptionData findData = _captionDataList.Find(
                delegate(CaptionData captionData) { return (captionData.CaptionId == captionId); });

            // 指定した文言が存在しない場合は nullを返す
            if (findData == null)
            {
                return null;
            }
            
            // コピーを返す
            CaptionData newCaptionData = new CaptionData(findData.CaptionId);
            // The result is a separate object, so edits to it reach the table only through
            // UpdateCaptionData.
            newCaptionData.Caption = findData.Caption;
            newCaptionData.StartTime = findData.StartTime;
            newCaptionData.EndTime = findData.EndTime;

            return newCaptionData;
        }
        
        /// <summary>
        /// 次の字幕IDを持つ新しい字幕データを作成します
        /// </summary>
        /// <returns>作成した字幕データ</returns>
        public CaptionData GetNewCaptionData()
        {
            // Does not move the counter on, so two calls with no AddCaptionData between them give
            // the same ID. Example: with the counter at 4, this returns ID 4 twice; after one add,
            // the next call returns 5.
            return new CaptionData(this._nextCaptionId);
        }

        /// <summary>
        /// 字幕データが最大件数であるかどうかを取得します。
        /// </summary>
        /// <returns>字幕データが最大件数の場合はtrue、そうでない場合はfalseを返します。</returns>
        public bool IsMaxCaptionCount()
        {
            // Uses >= rather than ==, so a table loaded from a file with more than 100 entries
            // also counts as full and refuses any further add.
            if (this.Count >= MAX_CAPTION_COUNT)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 字幕データの追加を行います
        /// </summary>
        /// <param name="captionData">追加する字幕データ</param>
        public void AddCaptionData(CaptionData captionData)
        {
            // The limit is checked before anything changes, so a refused add leaves the list, the
            // dirty flag and the ID counter as they were.
            if (IsMaxCaptionCount())
            {
                // 字幕データが登録できる最大数に達している場合は、例外を発生させる。
                throw new MdOperationForbiddenException(
                    string.Format(AuthorMiddleRsc.MSG_EX_ADD_CAPTION_MAXCOUNT, MAX_CAPTION_COUNT));
            }

            // The caller's object is stored as given, not copied, and its ID is not compared with
            // existing entries or with the counter.
            this._captionDataList.Add(captionData);
            this.OnCaptionAdded(captionData);
            this.SetDirty(true);

            // 字幕ID発行番号を加算
            this._nextCaptionId++;
        }

        /// <summary>
        /// 字幕データの更新を行います
        /// </summary>
        /// <param name="raisesEvent">字幕更新イベントを発生させるかどうかの指定</param>
        /// <param name="captionData">更新する字幕データ</param>
        public void UpdateCaptionData(bool raisesEvent, CaptionData captionData)
        {
            // Matches by ID and puts the passed object in place of the stored one. If no caption
            // has this ID, nothing changes and no event is raised.
            for (int i = 0; i < this.Count; i++)
            {
                if (captionData.CaptionId == this._captionDataList[i].CaptionId)
                {
                    // 一致した場合は更新を行い、処理を終了する
                    this._captionDataList[i] = captionData;

                    // With raisesEvent false the entry is still replaced, but no event fires and
                    // the table is not marked dirty by this call.
                    if (raisesEvent)
                    {
                        this.OnCaptionUpdated(captionData);
                        this.SetDirty(true);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// 字幕データの削除を行います
        /// </summary>
        /// <param name="raisesEvent">字幕削除イベントを発生させるかどうかの指定</param>
        /// <param name="captionId">削除する字幕データのID</param>
        public void RemoveCaptionData(bool raisesEvent, int captionId)
        {
            // The loop only checks that the ID exists. RemoveAll then drops every entry with that
            // ID, so duplicates go together and a single removal event covers them.
            for (int i = 0; i < this.Count; i++)
            {
                if (captionId == this._captionDataList[i].CaptionId)
                {
                    this._captionDataList.RemoveAll(delegate(CaptionData x) 
                    { return x.CaptionId == captionId; });

                    // With raisesEvent false the caption is removed with no event, and the dirty
                    // flag is left as it was.
                    if (raisesEvent)
                    {
                        this.OnCaptionRemoved(captionId);
                        this.SetDirty(true);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// 字幕データの内容をすべて削除します。
        /// </summary>
        public void ClearCaptionData()
        {
            // An empty table returns at once, with no CaptionCleared event and no dirty flag. The
            // ID counter is not reset, so IDs issued after a clear carry on from where they were.
            if (this.Count == 0)
            {
                return;
            }

            this._captionDataList.Clear();
            this.OnCaptionCleared();
            this.SetDirty(true);
        }

        /// <summary>
        /// スペースが追加された場合の字幕データの調整を行います。
        /// </summary>
        /// <param name="diff">スペース追加時間</param>
        /// <param name="baseTime">追加位置</param>
        /// <param name="lastTime">ファイルの最終時刻</param>
        public void AddSpacePadding(long diff, long baseTime, long lastTime)
        {
            // 保持しているCaptionDataのコピーを取得する
            List<CaptionData> captionDataList = GetCaptionDataList();

            // 削除予定のcaptionId
            List<int> deleteCaptionDataIdList = new List<int>();

            // The loop runs over copies, so the stored list is not changed while it runs. Each
            // copy reaches the table only through UpdateCaptionData, or is removed by ID
            // afterwards. Example with diff 5000, baseTime 10000 and lastTime 18000: a caption at
            // 12000-15000 moves to 17000-20000 and its end is clipped to 18000. One at 8000-11000
            // spans the insert point and grows to 8000-16000. One at 14000-16000 moves to
            // 19000-21000, starts after 18000 and is deleted.
            for (int i = 0; i < captionDataList.Count; i++)
            {
                CaptionData captionData = captionDataList[i];
                // CaptionDataの開始位置および終了位置がbaseTimeよりも大きい場合、diffを追加する
                if (baseTime <= captionData.StartTime)
                {
                    captionData.StartTime = captionData.StartTime + diff;
                    captionData.EndTime = captionData.EndTime + diff;
                }
                else if (captionData.StartTime < baseTime && baseTime <= captionData.EndTime)
                {
                    // A caption that starts before the insert point and reaches it only grows at
                    // its end. A caption whose end equals baseTime counts as reaching it and is
                    // lengthened too.
                    captionData.EndTime = captionData.EndTime + diff;
                }

                // 調整後の字幕開始位置がファイルの最終時刻を超えているなら、更新対象から外して削除対象にする
                if (lastTime < captionData.StartTime)
                {
                    // Deletion waits until after the loop, and these captions skip
                    // UpdateCaptionData, so they raise only a removal event.
                    deleteCaptionDataIdList.Add(captionData.CaptionId);
                }
                else
                {
                    // 調整後の終了位置がファイルの最終時刻を超えているなら、ファイルの最終時刻にする
                    if (lastTime < captionData.EndTime)
                    {
                        // Clipping uses the shifted end, so a caption pushed partly past the end
                        // of the file keeps its start and loses its tail. Every caption not
                        // deleted is then written back with events on, including those whose times
                        // did not change, so each raises CaptionUpdated and marks the table dirty.
                        captionData.EndTime = lastTime;
                    }

                    // 更新
                    UpdateCaptionData(true, captionData);
                }
            }

            // 調整後の開始位置がファイルの最終時刻を超えているデータを削除する
            foreach (int captionId in deleteCaptionDataIdList)
            {
                // Each removal raises CaptionRemoved and marks the table dirty.
                RemoveCaptionData(true, captionId);
            }
        }

        /// <summary>
        /// スペースが削除された場合の字幕データの調整を行います。
        /// </summary>
        /// <param name="targetTimeRangeStart">切り抜き開始時間</param>
        /// <param name="targetTimeRangeEnd">切り抜き終了時間</param>
        public void CutSpacePadding(long targetTimeRangeStart, long targetTimeRangeEnd)
        {
            // 削除予定のcaptionDataId
            List<int> deleteCaptionDataIdList = new List<int>();
            
            // スペース長
            long spaceTimeLength = targetTimeRangeEnd - targetTimeRangeStart;

            // Unlike AddSpacePadding, this edits the stored captions themselves. UpdateCaptionData
            // then puts the same object back and raises CaptionUpdated.
            for (int i = 0; i < this._captionDataList.Count; i++)
            {
                CaptionData captionData = this._captionDataList[i];

                // The branches are tried in order and each caption takes the first that fits. With
                // a cut of 10000-20000: 12000-20000 lies inside, bounds included, and is marked
                // for deletion. 5000-15000 ends inside the cut and becomes 5000-10000. 2000-8000
                // lies wholly before it, matches no branch and keeps its times. A caption marked
                // here still goes through UpdateCaptionData before it is removed after the loop.
                if (targetTimeRangeStart <= captionData.StartTime && captionData.EndTime <= targetTimeRangeEnd)
                {
                    // CaptionDataがtargetTimeRangeに含まれている場合、削除対象にする
                    deleteCaptionDataIdList.Add(captionData.CaptionId);
                }
                else if (targetTimeRangeStart < captionData.EndTime && captionData.EndTime <= targetTimeRangeEnd)
                {
                    // CaptionDataの終了位置がtargetTimeRange内にある場合、targetTimeRangeStartに更新する
                    captionData.EndTime = targetTimeRangeStart;
                }
                else if (targetTimeRangeStart <= captionData.StartTime && captionData.StartTime < targetTimeRangeEnd)
                {
                    // CaptionDataの開始位置がtargetTimeRange内にある場合、targetTimeRangeStartに更新する
                    long length = captionData.Duration - (targetTimeRangeEnd - captionData.StartTime);
                    // The part after the cut keeps its length and now begins at the cut start;
                    // that length equals EndTime minus the cut end. With a cut of 10000-20000,
                    // 15000-23000 gives 8000 minus 5000, which is 3000, and becomes 10000-13000.
                    captionData.StartTime = targetTimeRangeStart;
                    captionData.EndTime = captionData.StartTime + length;

                    // 100ms未満であれば、削除
                    if ((captionData.StartTime + 100) <= captionData.EndTime)
                    {
                    }
                    else
                    {
                        // A remaining length under 100 fails the test above. Example: 15000-20050
                        // in the same cut leaves 50, so it would become 10000-10050 and is deleted
                        // instead.
                        deleteCaptionDataIdList.Add(captionData.CaptionId);
                        // Skips the update, so this caption raises only the removal event, unlike
                        // those caught by the first branch.
                        continue;
                    }
                }
                else if (captionData.StartTime < targetTimeRangeStart && targetTimeRangeEnd < captionData.EndTime)
                {
                    // CaptionDataがtargetTimeRangeを含んでいる場合、スペース長分を減算によって更新する
                    captionData.EndTime -= spaceTimeLength;
                }
                else if (targetTimeRangeEnd <= captionData.StartTime)
                {
                    // CaptionDataの開始位置がtargetTimeRangeEndより大きい場合、スペース長分を減算によって更新する
                    captionData.StartTime -= spaceTimeLength;
                    // A caption starting at or after the cut end keeps its length and moves back
                    // by the cut length: with a cut of 10000-20000, 22000-24000 becomes
                    // 12000-14000. A caption spanning the whole cut, such as 5000-25000, loses
                    // that length from its end only and becomes 5000-15000.
                    captionData.EndTime -= spaceTimeLength;
                }

                // 更新
                UpdateCaptionData(true, captionData);
            }

            // 削除対象となったデータを削除する
            foreach (int captionId in deleteCaptionDataIdList)
            {
                // Removal waits until the loop ends because the loop walks the live list by index;
                // each call raises CaptionRemoved and marks the table dirty.
                RemoveCaptionData(true, captionId);
            }

            // This marks even an empty table dirty, where no update or removal would have set the
            // flag.
            SetDirty(true);
        }

        /// <summary>
        /// 字幕テーブルをUndo、Redo時の処理用のメソッドです。
        /// </summary>
        /// <param name="captionDataList">字幕データのリスト</param>
        public void UndoCaptionDataList(List<CaptionData> captionDataList)
        {
            // Replaces the list with copies of the given entries, so the caller's list stays
            // separate from the table. The ID counter and the dirty flag are left as they are.
            _captionDataList = new List<CaptionData>();
            foreach (CaptionData captionData in captionDataList)
            {
                CaptionData newcaptionData = new CaptionData(captionData.CaptionId);
                newcaptionData.Caption = captionData.Caption;
                newcaptionData.StartTime = captionData.StartTime;
                newcaptionData.EndTime = captionData.EndTime;

                _captionDataList.Add(newcaptionData);
            }
            // A single CaptionUpdated event with null data stands for the whole-list swap, so
            // handlers must accept a null caption.
            this.OnCaptionUpdated(null);
        }

        /// <summary>
        /// 字幕を追加できるかどうかを判定する
        /// </summary>
        /// <param name="startTime">字幕開始位置</param>
        /// <returns>正常な場合はtrue、そうでない場合はfalse</returns>
        public bool IsAddCaptionData(long startTime)
        {
            // 字幕が一つも無い場合は、追加可能
            if (Count == 0)
            {
                return true;
            }

            // A start is refused if it falls in any caption's half-open span, from its start up to
            // but not including its end. Example: with a caption at 1000-2000, 1999 is refused and
            // 2000 is accepted. The empty-table shortcut above gives the same answer the loop
            // would.
            foreach (CaptionData work in _captionDataList)
            {
                if (work.StartTime <= startTime && startTime < work.EndTime)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 字幕追加時の終了位置を算出する
        /// </summary>
        /// <param name="startTime">字幕開始位置</param>
        /// <returns>字幕終了位置</returns>
        public long GetAddCaptionEndTime(long startTime)
        {
            // 字幕開始位置を字幕終了位置に設定する場合、終了位置が開始位置と同じ値になるため、デフォルト値を開始位置に10秒プラスする
            long tmpEndTime = startTime + 10000;

            // 字幕が一つも無い場合は、字幕終了位置となる。
            if (Count == 0)
            {
                return tmpEndTime;
            }

            // Example: a start of 5000 gives a first end of 15000. Captions starting at 12000 and
            // 9000 leave 9000 in either list order, because a later one only replaces the end if
            // it starts earlier. Captions starting exactly at 5000 or at 15000 do not shorten it.
            foreach (CaptionData work in _captionDataList)
            {
                // The nearest caption that starts inside the span ends it; the list is not sorted.
                if ((work.StartTime > startTime) &&
                     (tmpEndTime > work.StartTime))
                {
                    tmpEndTime = work.StartTime;
                }
            }

            return tmpEndTime;
        }

        /// <summary>
        /// 字幕追加イベント
        /// </summary>
        public event CaptionDataUpdatedEventHandler CaptionAdded;

        /// <summary>
        /// 字幕更新イベント
        /// </summary>
        public event CaptionDataUpdatedEventHandler CaptionUpdated;

        /// <summary>
        /// 字幕削除イベント
        /// </summary>
        public event CaptionDataDeletedEventHandler CaptionRemoved;

        /// <summary>
        /// 字幕クリアイベント
        /// </summary>
        public event EventHandler CaptionCleared;

        /// <summary>
        /// 字幕を追加した時に発生するイベント
        /// </summary>
        /// <param name="captionData">追加した字幕</param>
        protected void OnCaptionAdded(CaptionData captionData)
        {
            // Each raiser checks for subscribers first, because invoking an event with no handlers
            // throws NullReferenceException.
            if (this.CaptionAdded != null)
            {
                // Handlers get the object the table stores, not a copy, so changing it changes the
                // table's entry.
                this.CaptionAdded(this, new CaptionDataUpdatedEventArgs(captionData));
            }
        }

        /// <summary>
        /// 字幕を更新した時に発生するイベント
        /// </summary>
        /// <param name="captionData">更新された字幕データ</param>
        protected void OnCaptionUpdated(CaptionData captionData)
        {
            if (this.CaptionUpdated != null)
            {
                this.CaptionUpdated(this, new CaptionDataUpdatedEventArgs(captionData));
            }
        }

        /// <summary>
        /// 字幕を削除した時に発生するイベント
        /// </summary>
        /// <param name="captionId">削除された字幕の字幕ID</param>
        protected void OnCaptionRemoved(int captionId)
        {
            if (this.CaptionRemoved != null)
            {
                this.CaptionRemoved(this, new CaptionDataDeletedEventArgs(captionId));
            }
        }

        /// <summary>
        /// 字幕クリアしたときに発生するイベント
        /// </summary>
        protected void OnCaptionCleared()
        {
            if (this.CaptionCleared != null)
            {
                this.CaptionCleared(this, new EventArgs());
            }
        }

        /// <summary>
        /// Adds nothing to the base step; Save calls it after checking the project path and before
        /// building the XML.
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

            // A null value makes no element and returns null, so a caption whose text is null is
            // written with no caption element.
            if (innerText != null)
            {
                node = doc.CreateElement(nodeName);
                // ToString is enough here because this table writes only IDs, whole-number times
                // and text, none of which has a decimal separator.
                node.InnerText = innerText.ToString();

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
            // Passing an empty string instead of null means a container element is always created,
            // which the child elements below need.
            return this.AddChild(doc, parent, nodeName, string.Empty);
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
				// captionDataTable親要素作成
				XmlElement captionDataTable = this.AddChild(doc, doc, "captionDataTable");

				// captionDataList親要素
				XmlElement element0 = this.AddChild(doc, captionDataTable, "captionDataList");

				// Captions are written in list order. The tree is captionDataTable, then
				// captionDataList, then one captionData per entry holding captionId, caption,
				// startTime and endTime. Load reads these same paths back.
				foreach (CaptionData captionData in _captionDataList)
				{
					// captionData親要素
					XmlElement element1 = this.AddChild(doc, element0, "captionData");
					
					// captionData情報
					this.AddChild(doc, element1, "captionId", captionData.CaptionId);
					this.AddChild(doc, element1, "caption", captionData.Caption);
					this.AddChild(doc, element1, "startTime", captionData.StartTime);
					this.AddChild(doc, element1, "endTime", captionData.EndTime);
				}


                // The document goes to an in-memory writer; Save then writes the returned string
                // to disk itself.
                doc.Save(sw);

                docXml = sw.ToString();
            }
            finally
            {
                // The writer is closed even if building the document throws; the exception still
                // reaches the caller.
                if (sw != null)
                {
                    sw.Close();
                }
            }

            return docXml;
        }
        

        /// <summary>
        /// 字幕データをXMLに出力することで保存します。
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

            // Runs only after the project-path check, so it is never reached on a table that has
            // not been loaded.
            PreSave();

            // XMLの作成
            string strXMLDoc = this.ToXml();

            // 出力ファイルのフルパスの算出
            string filepath = Path.Combine(this.projectPath, this.xmlLowerPath);

            //データがあれば保存
            if (0 != this._captionDataList.Count)
            {
                // XMLの出力
                try
                {
                    // フォルダがなければ作成
                    if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                    {
                        // StreamWriter does not create missing folders, so the folder part of the
                        // path is made first.
                        Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                    }

                    // false overwrites any existing file. UTF-16 must match the encoding Load
                    // reads with.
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
                // An empty table leaves no file behind, so a later Load finds none and sets
                // fileExists false. In every branch that does not throw, the table then ends up
                // marked clean.
                this.fileExists = false;
            }

            // dirtyフラグをfalseで更新する
            SetDirty(false);
        }

        /// <summary>
        /// XMLから字幕テーブルを復元します
        /// </summary>
        /// <param name="projectPath">プロジェクトパス</param>
        public override void Load(string projectPath)
        {
            // Reads the file that Save writes, from the same relative path under the given project
            // folder.
            string filepath = Path.Combine(projectPath, this.xmlLowerPath);

            // 字幕テーブルファイルを読み込む
            string readXML;

            // 指定されたパスのファイルが存在しない場合、存在フラグをfalseで更新してから処理を戻す。
            if (!File.Exists(filepath))
            {
                // With no file, the current list is kept and only the path is recorded so that
                // Save can run. The dirty flag and the ID counter are not changed.
                this.fileExists = false;
                this.projectPath = projectPath;
                return;
            }
            else
            {
                try
                {
                    // Read failures are wrapped as MdSystemException, while bad content further
                    // down becomes MdApplicationException, so callers can tell the two apart.
                    using (StreamReader sr = new StreamReader(filepath, System.Text.Encoding.Unicode))
                    {
                        readXML = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                catch (Exception ex)
                {
                    throw new MdSystemException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
                }
            }

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // LoadXml rejects text that is not well-formed before any caption is built.
                xmldoc.LoadXml(readXML);

                List<CaptionData> newCaptionDataList = new List<CaptionData>();
                XmlUtility xmlUtil = new XmlUtility(readXML);
                // Returns one outer XML string per captionData element. When it returns null, the
                // current list is kept and only the ID counter below is worked out again.
                string[] outerXmlArray = xmlUtil.GetOuterXmlArray("/captionDataTable/captionDataList/captionData");

                // 字幕テーブルのパース
                if (outerXmlArray != null)
                {
                    foreach (string outerXML in outerXmlArray)
                    {
                        XmlUtility xmlUtilPerCaptionData = new XmlUtility(outerXML);

                        string stCaptionId = xmlUtilPerCaptionData.GetInnerText("/captionData/captionId");
                        string stCaption = xmlUtilPerCaptionData.GetInnerText("/captionData/caption");
                        string stStartTime = xmlUtilPerCaptionData.GetInnerText("/captionData/startTime");
                        string stEndTime = xmlUtilPerCaptionData.GetInnerText("/captionData/endTime");

                        // int.Parse and long.Parse throw on a null or non-numeric value, which the
                        // catch below turns into MdApplicationException.
                        CaptionData newCaptionData = new CaptionData(int.Parse(stCaptionId));
                        newCaptionData.Caption = stCaption;
                        newCaptionData.StartTime = long.Parse(stStartTime);
                        newCaptionData.EndTime = long.Parse(stEndTime);

                        newCaptionDataList.Add(newCaptionData);
                    }

                    // The new list replaces the old one only after every entry has parsed, so a
                    // failure part way through leaves the previous captions in place.
                    _captionDataList = newCaptionDataList;
                }

                // The counter becomes one more than the larger of its current value and the
                // highest loaded ID, so it never moves backwards. Example: counter 1 with IDs 3
                // and 7 gives 8; counter 10 with the same IDs gives 11; an empty file with counter
                // 1 gives 2.
                int maxCaptionId = _nextCaptionId;
                for (int i = 0; i < _captionDataList.Count; i++)
                {
                    if (maxCaptionId < _captionDataList[i].CaptionId)
                    {
                        maxCaptionId = _captionDataList[i].CaptionId;
                    }
                }

                _nextCaptionId = ++maxCaptionId;
            }
            catch (Exception ex)
            {
                throw new MdApplicationException(
                    AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
            }

            // 字幕テーブルのメンバ変数へコピー
            this.projectPath = projectPath;

            // テーブルファイルの存在フラグをtrueにする。
            this.fileExists = true;

            // dirty であるか否かを取得・設定するプロパティを設定
            SetDirty(false);

            // postloadでは特に必要な処理はないが、今後作成する可能性があるので記述しておく
            PostLoad();
        }
    }
}
