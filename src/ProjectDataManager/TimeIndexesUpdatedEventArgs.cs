/*
 * Event data for a change that affects several time-index entries. The constructor's array is
 * stored, and TimeIndexes returns that same reference without copying.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /**
     * 複数の目次情報変更イベントデータクラス
     */
    public class TimeIndexesUpdatedEventArgs : EventArgs
    {
        private TimeIndexItem[] _timeIndexes;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="timeIndexes">変更データの配列</param>
        public TimeIndexesUpdatedEventArgs(TimeIndexItem[] timeIndexes)
        {
            _timeIndexes = timeIndexes;
        }

        /// <summary>
        /// 対象のTimeIndexItemの配列を返す
        /// </summary>
        public TimeIndexItem[] TimeIndexes
        {
            get { return _timeIndexes; }
        }
    }
}
