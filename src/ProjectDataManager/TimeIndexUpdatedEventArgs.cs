/*
 * Event data carrying a single time-index entry. TimeIndexTable passes a copy of the affected
 * entry on add, update and remove, and passes null after a bulk update.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 単一の目次情報変更イベントデータ
    /// </summary>
    public class TimeIndexUpdatedEventArgs : EventArgs
    {
        private TimeIndexItem _timeIndex;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="timeIndex">変更データ</param>
        public TimeIndexUpdatedEventArgs(TimeIndexItem timeIndex)
        {
            _timeIndex = timeIndex;
        }

        /// <summary>
        /// 対象のTimeIndexItemを返す
        /// </summary>
        public TimeIndexItem TimeIndexItem
        {
            get { return _timeIndex; }
        }
    }
}
