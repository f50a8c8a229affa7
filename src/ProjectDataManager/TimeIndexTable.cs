/*
 * Keeps a project's time-index entries in memory, keyed by an integer ID drawn from a counter, and
 * persists them as an XML file under the project folder. Callers only receive copies from
 * GetTimeIndex and GetTimeIndexes. Adds, updates, removals and clears validate where needed, raise
 * the matching event (optional for bulk update and removal) and mark the table dirty. PostLoad
 * rebuilds the dictionary from the loaded option with fresh IDs. PreSave puts the position-sorted
 * entries back into the option, which Save then serializes. AddSpacePadding and CutSpacePadding
 * shift positions when a span of time is inserted or cut.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// TimeIndexTableクラス
    /// </summary>
    public class TimeIndexTable : DataManagerBase, ITimeIndexTable
    {
        /// <summary>
        /// 目次インデックスＩＤの最大値
        /// </summary>
        private const int MAX_INDEXID = 100;

        /// <summary>
        /// 目次識別文字列の最小値(文字数)
        /// </summary>
        private const int MIN_TITLE = 1;

        /// <summary>
        /// 目次識別文字列の最大値(文字数)
        /// </summary>
        private const int MAX_TITLE = 50;

        /// <summary>
        /// 説明文の最大値(文字数)
        /// </summary>
        private const int MAX_DISCRIPTION = 255;

        /// <summary>
        /// ポジションの最小値
        /// </summary>
        private const int MIN_POSITION = 0;

        /// <summary>
        /// Highest ID handed out so far. IDs are not reused after a removal: after adding 1, 2 and
        /// 3 and removing 2, the next add gets 4.
        /// </summary>
        private int _maxIndexId;

        /// <summary>
        /// インスタンス初期化。
        /// </summary>
        public TimeIndexTable()
        {
            // The dictionary starts empty and the ID counter starts at 0, so the first entry that
            // is added or loaded gets ID 1.
            xmlLowerPath = AuthorMiddleRsc.TIMEINDEX_XML_LOWER_PATH;
            option = new TimeIndexTableOption();
            _timeIndexDictionary = new Dictionary<int, TimeIndexItem>();
            _maxIndexId = 0;
        }


        /// <summary>
        /// プロジェクトのXMLファイルを保存します。
        /// </summary>
        /// <exception cref="MdSystemException">XMLファイルの保存に失敗した場合</exception>
        /// <exception cref="InvalidOperationException">プロジェクト未生成の場合</exception>
        public override void Save()
        {
            // Save needs the project folder, so it throws until projectPath has been set.
            if (projectPath == null)
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
            }
            // PreSave must run before ToXml so that the option holds the current entries in
            // Position order.
            PreSave();
            string xml = ((TimeIndexTableOption)option).ToXml();
            string xmlPath = Path.Combine(projectPath, xmlLowerPath);

            //件数が０件の場合はファイルを作成しない
            if (Count == 0)
            {
                // With no entries, no empty file is written. The whole folder holding the XML file
                // is deleted recursively if it existed, and the dirty flag is still cleared.
                if (fileExists)
                {
                    Directory.Delete(Path.GetDirectoryName(xmlPath), true);
                    fileExists = false;
                }
                SetDirty(false);
                return;
            }

            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(xmlPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
                }
                // Overwrites any previous file (append is false) and writes UTF-16 text. Any
                // failure while creating the folder or writing is rethrown as MdSystemException
                // with the original exception inside, and the dirty flag then stays set.
                using (StreamWriter sw = new StreamWriter(xmlPath, false, Encoding.Unicode))
                {
                    sw.Write(xml);
                    sw.Close();
                }
                fileExists = true;
            }
            catch (Exception ex)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
            }
            SetDirty(false);
        }

        /// <summary>
        /// 目次情報一覧を取得する
        /// </summary>
        public TimeIndexItem[] GetTimeIndexes()
        {
            // Returns detached copies, including Status, sorted by ascending Position, so changing
            // a returned item leaves the table unchanged. With no entries the result is an empty
            // array.
            TimeIndexItem[] retValue = new TimeIndexItem[this.Count];

            if (Count == 0)
            {
                return retValue;
            }

            List<TimeIndexItem> itemList = new List<TimeIndexItem>();

            foreach (TimeIndexItem item in _timeIndexDictionary.Values)
            {
                itemList.Add(item);
            }

            // List.Sort is not stable, so entries that share a Position may come back in any
            // order.
            itemList.Sort(CompareTimeIndexByPosition);

            int i = 0;
            foreach (TimeIndexItem item in itemList)
            {
                retValue[i] = new TimeIndexItem();
                retValue[i].Title = item.Title;
                retValue[i].Description = item.Description;
                retValue[i].Position = item.Position;
                retValue[i].IndexId = item.IndexId;
                retValue[i].Status = item.Status;
                i++;
            }

            return retValue;
        }

        /// <summary>
        /// 目次情報を取得する
        /// </summary>
        /// <param name="indexId"></param>
        /// <returns>指定されたインスタンス</returns>
        public TimeIndexItem GetTimeIndex(int indexId)
        {
            // Returns a new copy of the stored entry, including its Status, or null when the ID is
            // unknown.
            TimeIndexItem retValue = new TimeIndexItem();

            if (!_timeIndexDictionary.ContainsKey(indexId))
            {
                return null;
            }

            retValue.Title = _timeIndexDictionary[indexId].Title;
            retValue.Description = _timeIndexDictionary[indexId].Description;
            retValue.Position = _timeIndexDictionary[indexId].Position;
            retValue.IndexId = _timeIndexDictionary[indexId].IndexId;
            retValue.Status = _timeIndexDictionary[indexId].Status;

            return retValue;
        }

        /// <summary>
        /// 目次情報を追加する。
        /// </summary>
        /// <param name="timeIndex"></param>
        /// <returns>目次情報識別ＩＤ</returns>
        public int AddTimeIndex(TimeIndexItem timeIndex)
        {
            // AddTimeIndexBase validates and stores the entry. The copy fetched afterwards is what
            // listeners receive, and its IndexId is the newly assigned one.
            TimeIndexItem addedTimeIndex = AddTimeIndexBase(timeIndex);
            TimeIndexItem updatedTimeIndexItem = GetTimeIndex(addedTimeIndex.IndexId);
            OnTimeIndexAdded(updatedTimeIndexItem);
            SetDirty(true);
            return updatedTimeIndexItem.IndexId;
        }

        /// <summary>
        /// 最大件数登録済みの場合はTrueを返します。
        /// </summary>
        /// <returns></returns>
        public bool IsMaxTimeIndexCount()
        {
            // Compares the current count, not the highest ID. A removal therefore frees a slot for
            // another add even after IDs have passed 100.
            if (Count >= MAX_INDEXID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores a validated copy under a new ID but does not raise TimeIndexAdded or mark the
        /// table dirty; AddTimeIndex does both. The argument's IndexId and Status are ignored, so
        /// the stored entry starts as Unknown.
        /// </summary>
        public TimeIndexItem AddTimeIndexBase(TimeIndexItem timeIndex)
        {
            if (timeIndex == null)
            {
                throw new Framework.MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, ""));
            }

            // Title must be 1 to 50 characters, Description non-null and at most 255, and Position
            // at least 0. The first failure throws MdParameterException.
            ValidateTitle(timeIndex.Title);
            ValidateDescription(timeIndex.Description);
            ValidatePosition(timeIndex.Position);

            // 呼び出し側で同じチェックを行っていた場合でも念のため実施しておく。
            if (IsMaxTimeIndexCount())
            {
                throw new MdOperationForbiddenException(string.Format(AuthorMiddleRsc.MSG_EX_ADD_TIMEINDEX_MAXCOUNT, MAX_INDEXID));
            }

            // IndexIDを採番する
            TimeIndexItem addTimeIndex = new TimeIndexItem();
            addTimeIndex.Title = timeIndex.Title;
            addTimeIndex.Description = timeIndex.Description;
            addTimeIndex.Position = timeIndex.Position;
            // The counter moves only after validation and the count check pass, so a rejected add
            // uses up no ID.
            addTimeIndex.IndexId = _maxIndexId + 1;
            _maxIndexId = addTimeIndex.IndexId;

            _timeIndexDictionary.Add(addTimeIndex.IndexId, addTimeIndex);

            return addTimeIndex;
        }

        /// <summary>
        /// 目次情報を更新する。
        /// </summary>
        /// <param name="timeIndex"></param>
        public void UpdateTimeIndex(TimeIndexItem timeIndex)
        {
            if (timeIndex == null)
            {
                throw new Framework.MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, ""));
            }

            ValidateTitle(timeIndex.Title);
            ValidateDescription(timeIndex.Description);
            ValidatePosition(timeIndex.Position);

            // The stored entry is replaced by a fresh copy, so its Status goes back to Unknown
            // after any update.
            TimeIndexItem updateTimeIndex = new TimeIndexItem();
            updateTimeIndex.Title = timeIndex.Title;
            updateTimeIndex.Description = timeIndex.Description;
            updateTimeIndex.Position = timeIndex.Position;
            updateTimeIndex.IndexId = timeIndex.IndexId;

            int indexId = timeIndex.IndexId;

            // An unknown IndexId throws MdDataNotFoundException. Validation runs first, so invalid
            // fields are reported before a missing ID.
            if (_timeIndexDictionary.ContainsKey(indexId) == false)
            {
                throw new MdDataNotFoundException(string.Format(AuthorMiddleRsc.MSG_EX_UPDATE_TIMEINDEX_NOID));
            }

            _timeIndexDictionary[indexId] = updateTimeIndex;

            TimeIndexItem updatedTimeIndex = GetTimeIndex(indexId);
            OnTimeIndexUpdated(updatedTimeIndex);
            SetDirty(true);
        }

        /// <summary>
        /// 複数の時間情報を更新する。
        /// </summary>
        /// <param name="raisesEvent">TimeIndexUpdatedイベントを通知するならtrue</param>
        /// <param name="timeIndexes"></param>
        public void UpdateTimeIndexes(bool raisesEvent, TimeIndexItem[] timeIndexes)
        {
            // Replaces the whole table with copies of the given array, without validating any
            // field. IndexIds must be distinct, because Dictionary.Add throws on a repeated key.
            // Status is not carried over. Listeners get a single TimeIndexUpdated with a null
            // item, and the dirty flag is set only when raisesEvent is true.
            _timeIndexDictionary.Clear();

            foreach (TimeIndexItem timeIndex in timeIndexes)
            {
                TimeIndexItem updateTimeIndex = new TimeIndexItem();
                updateTimeIndex.IndexId = timeIndex.IndexId;
                updateTimeIndex.Title = timeIndex.Title;
                updateTimeIndex.Description = timeIndex.Description;
                updateTimeIndex.Position = timeIndex.Position;
                _timeIndexDictionary.Add(updateTimeIndex.IndexId, updateTimeIndex);
            }

            if (raisesEvent)
            {
                OnTimeIndexUpdated(null);
                SetDirty(true);
            }
        }

        /// <summary>
        /// 目次情報を削除する。
        /// </summary>
        /// <param name="raisesEvent">TimeIndexRemovedイベントを通知するならtrue</param>
        public void RemoveTimeIndex(bool raisesEvent, int indexId)
        {
            // The copy is taken before removal so the Removed event can still describe the entry.
            // An unknown ID returns without an event, and with raisesEvent false the table is not
            // marked dirty.
            TimeIndexItem timeIndexItem = GetTimeIndex(indexId);
            if (!_timeIndexDictionary.Remove(indexId))
            {
                return;
            }
            if (raisesEvent)
            {
                OnTimeIndexRemoved(timeIndexItem);
                SetDirty(true);
            }
        }

        /// <summary>
        /// 削除可能な全ての目次情報を削除する。
        /// </summary>
        public void ClearTimeIndex()
        {
            // An already empty table raises no Cleared event and stays clean.
            if (Count == 0)
            {
                return;
            }
            _timeIndexDictionary.Clear();
            OnTimeIndexCleared();
            SetDirty(true);
        }

        /// <summary>
        /// 時間情報ポジションにスペースを加えます。
        /// </summary>
        public void AddSpacePadding(long diff, long baseTime)
        {
            // Works on the sorted copies and writes them back through UpdateTimeIndexes, which
            // raises one Updated event and resets every Status to Unknown. Example: baseTime 5000
            // and diff 2000 move 5000 to 7000 and leave 4999 as it is. Positions are not validated
            // here.
            TimeIndexItem[] timeIndexes = GetTimeIndexes();
            foreach (TimeIndexItem item in timeIndexes)
            {
                if (item.Position >= baseTime)
                {
                    item.Position += diff;
                }
            }
            UpdateTimeIndexes(true, timeIndexes);
            SetDirty(true);
        }

        /// <summary>
        /// 時間情報ポジションからスペースを引きます。
        /// </summary>
        public void CutSpacePadding(long targetTimeRangeStart, long targetTimeRangeEnd)
        {
            // 削除対象の目次情報番号のリスト
            List<int> removeList = new List<int>();

            // These track the entry with the greatest Position inside the cut range. -1 means none
            // yet and cannot clash with a real ID, since IDs start at 1.
            long latestPos = 0;
            // Startポジションと同一の時間情報の最新目次情報番号
            int latestIndexId = -1;

            // Example: start 10000 and end 15000 give diff 5000. Entries at 8000, 10000, 12000 and
            // 20000 become 8000, 10000 (removed), 10000 (kept, formerly 12000) and 15000.
            long diff = targetTimeRangeEnd - targetTimeRangeStart;
            List<TimeIndexItem> newTimeIndexList = new List<TimeIndexItem>();

            foreach (TimeIndexItem item in GetTimeIndexes())
            {
                if (item.Position < targetTimeRangeStart)
                {
                    newTimeIndexList.Add(item);
                }
                else if (item.Position > targetTimeRangeEnd)
                {
                    item.Position -= diff;
                    newTimeIndexList.Add(item);
                }
                else if (item.Position >= targetTimeRangeStart)
                {
                    // Startポジションと同一のポジションを持つ目次情報は削除する。
                    // ただしポジション（指定時間）が最新のものは、削除対象から除外する。
                    // さらにポジションを書き換える。
                    if (latestIndexId == -1 || latestPos < item.Position)
                    {
                        // Reaching this branch means start <= Position <= end. Because of the
                        // strict comparison, the first entry seen with the greatest Position keeps
                        // the claim; since items arrive sorted, that is the last distinct position
                        // in the range.
                        latestPos = item.Position;
                        latestIndexId = item.IndexId;
                    }
                    removeList.Add(item.IndexId);
                    item.Position = targetTimeRangeStart;
                    newTimeIndexList.Add(item);
                }
            }

            // The dictionary is rebuilt with the collapsed entries first, so the removals below
            // find their IDs. Each removal raises its own TimeIndexRemoved after the single
            // Updated event.
            UpdateTimeIndexes(true, newTimeIndexList.ToArray());

            // 削除対象の時間情報を削除する。
            // 位置情報が最新の時間情報は残す。
            if (removeList.Count != 0)
            {
                foreach (int indexId in removeList)
                {
                    if (indexId != latestIndexId)
                    {
                        RemoveTimeIndex(true, indexId);
                    }
                }
            }

            SetDirty(true);
        }

        /// <summary>
        /// 目次情報が追加されたときに発生する。
        /// </summary>
        public event TimeIndexUpdatedEventHandler TimeIndexAdded;

        /// <summary>
        /// 目次情報が更新されたときに発生する。
        /// </summary>
        public event TimeIndexUpdatedEventHandler TimeIndexUpdated;

        /// <summary>
        /// 目次情報が削除されたときに発生する。
        /// </summary>
        public event TimeIndexUpdatedEventHandler TimeIndexRemoved;

        /// <summary>
        /// 目次情報が全て消去されたときに発生する。
        /// </summary>
        public event EventHandler TimeIndexCleared;

        /// <summary>
        /// 目次情報の件数を取得する。
        /// </summary>
        public int Count
        {
            get
            {
                // Yields 0 if the dictionary is null, so Count can be read at any time.
                int retValue = 0;

                if (_timeIndexDictionary != null)
                {
                    retValue = _timeIndexDictionary.Count;
                }

                return retValue;
            }
        }

        private int CompareTimeIndexByPosition(TimeIndexItem x, TimeIndexItem y)
        {
            // Sort key for GetTimeIndexes: negative when x has the earlier Position, positive when
            // y does, zero when they are equal.
            return (int)((long)x.Position - (long)y.Position);
        }

        /// <summary>
        /// システムデータからの読み込み後に呼び出されます。
        /// </summary>
        protected override void PostLoad()
        {
            // base.PostLoad has already filled option before the entries are read here. An empty
            // option leaves the table empty.
            base.PostLoad();
            TimeIndexTableOption tmpOption = (TimeIndexTableOption)option;
            if (tmpOption.Count <= 0)
            {
                return;
            }

            foreach (TimeIndexOption item in tmpOption.Indexes)
            {
                // Loaded entries get new IDs from the counter in file order. IndexId and Status
                // from the XML are not used, so every loaded entry starts as Unknown.
                int newIndexId = Interlocked.Increment(ref _maxIndexId);
                TimeIndexItem timeIndexItem = new TimeIndexItem();
                timeIndexItem.IndexId = newIndexId;
                timeIndexItem.Title = item.Title;
                timeIndexItem.Description = item.Description;
                timeIndexItem.Position = item.Position;
                _timeIndexDictionary.Add(newIndexId, timeIndexItem);
                //maxIndexで指定されたカウントを超えていたらシステムデータは削除する
                if (newIndexId > MAX_INDEXID)
                {
                    // Once an ID passes 100, the table is cleared, which raises TimeIndexCleared
                    // and marks it dirty, and loading fails with MdApplicationException. The test
                    // compares the new ID, which equals the entry count when the counter started
                    // at 0.
                    ClearTimeIndex();
                    throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_LOAD_INVALID_XML));
                }
            }
        }

        /// <summary>
        /// システムデータへの書き込みの直前に呼び出されます。
        /// </summary>
        protected override void PreSave()
        {
            // Indexes receives the output of GetTimeIndexes, so the file lists entries in Position
            // order.
            base.PreSave();
            ((TimeIndexTableOption)option).Indexes = GetTimeIndexes();
        }

        /// <summary>
        /// 目次情報が追加されたイベントの通知
        /// </summary>
        /// <param name="timeIndex"></param>
        protected void OnTimeIndexAdded(TimeIndexItem timeIndex)
        {
            // Handlers run synchronously on the caller's thread. The null check skips notification
            // when nobody has subscribed.
            if (TimeIndexAdded != null)
            {
                TimeIndexAdded(this, new TimeIndexUpdatedEventArgs(timeIndex));
            }
        }

        /// <summary>
        /// 目次情報が更新されたイベントの通知
        /// </summary>
        /// <param name="timeIndex"></param>
        protected void OnTimeIndexUpdated(TimeIndexItem timeIndex)
        {
            if (TimeIndexUpdated != null)
            {
                TimeIndexUpdated(this, new TimeIndexUpdatedEventArgs(timeIndex));
            }
        }

        /// <summary>
        /// 目次情報が削除されたイベントの通知
        /// </summary>
        /// <param name="timeIndex"></param>
        protected void OnTimeIndexRemoved(TimeIndexItem timeIndex)
        {
            if (TimeIndexRemoved != null)
            {
                TimeIndexRemoved(this, new TimeIndexUpdatedEventArgs(timeIndex));
            }
        }

        /// <summary>
        /// 目次情報が全て消去されたときのイベントの通知
        /// </summary>
        protected void OnTimeIndexCleared()
        {
            if (TimeIndexCleared != null)
            {
                TimeIndexCleared(this, new EventArgs());
            }
        }

        internal void UpdateTimeIndexStatus(int indexId, TimeIndexStatus status)
        {
            // Changes Status on the stored entry in place. Later copies from GetTimeIndex and
            // GetTimeIndexes carry it until the entry is replaced by an update. An unknown ID
            // throws KeyNotFoundException from the indexer.
            _timeIndexDictionary[indexId].Status = status;
        }

        /// <summary>
        /// ミリ秒からの時分秒文字列を取得
        /// </summary>
        /// <param name="millisecond">システム時間（単位ミリ秒）</param>
        /// <returns>H:mm:ss.f形式の文字列</returns>
        private string GetTimeString(long millisecond)
        {
            // One millisecond is 10000 ticks of 100 ns, and only the time of day is formatted.
            // Example: 3723400 ms gives 1:02:03.4. Values of 24 hours or more wrap, because the
            // day part is not shown.
            DateTime time = new DateTime((long)millisecond * 10000);
            return time.ToString(@"H:mm:ss.f");
        }

        #region private変数
        /// <summary>
        /// 目次情報リスト。
        /// KeyにIndexId、目次情報をValueとして格納。
        /// </summary>
        private Dictionary<int, TimeIndexItem> _timeIndexDictionary;
        #endregion

        #region protected関数
        /// <summary>
        /// 目次情報の識別文字列を検証します。
        /// </summary>
        /// <param name="title">目次の識別文字列</param>
        /// <exception cref="MdParameterException">識別文字列の長さが"1"未満、または"50"文字より大きい場合</exception>
        protected void ValidateTitle(string title)
        {
            // Null is rejected before Length is read, thanks to short-circuit evaluation. An empty
            // title fails the minimum of 1.
            if (title == null || title.Length < MIN_TITLE ||
                title.Length > MAX_TITLE)
            {
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MIN_MAX,
                    AuthorMiddleRsc.TIMEINDEX_TITLE, MIN_TITLE, MAX_TITLE));
            }
        }

        /// <summary>
        /// 目次情報の説明を検証します。
        /// </summary>
        /// <param name="description">目次の説明</param>
        /// <exception cref="MdParameterException">説明がnull、または長さが255文字より大きい場合</exception>
        protected void ValidateDescription(string description)
        {
            // An empty description is allowed; only null or more than 255 characters is rejected.
            if (description == null || description.Length > MAX_DISCRIPTION)
            {
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX,
                    AuthorMiddleRsc.TIMEINDEX_DESCRIPTION,
                    MAX_DISCRIPTION));
            }
        }

        /// <summary>
        /// 目次情報のスタートポジションを検証する。
        /// </summary>
        /// <param name="position">目次情報のスタートポジション（単位ms）</param>
        /// <exception cref="MdParameterException">ポジションが0未満の場合</exception>
        protected void ValidatePosition(long position)
        {
            // Only negative positions are rejected; there is no upper bound.
            if (position < MIN_POSITION)
            {
                throw new MdParameterException(
                    string.Format(AuthorMiddleRsc.MSG_EX_INVALID_LONG_MAX,
                    AuthorMiddleRsc.TIMEINDEX_POSITION, MIN_POSITION));
            }
        }
        #endregion protected関数
    }
}
