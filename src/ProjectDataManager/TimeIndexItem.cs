/*
 * A time-index entry that adds a status to the fields it inherits from TimeIndexOption. The status
 * starts as Unknown, and IsValid is true only when it equals TimeIndexStatus.Valid.
 */
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// TimeIndexItemクラス
    /// </summary>
    public class TimeIndexItem : TimeIndexOption
    {
        /// <summary>
        /// 目次情報のステータス
        /// </summary>
        public TimeIndexStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// 目次情報のステータスがValidかどうかの判定
        /// </summary>
        public bool IsValid
        {
            get { return _status == TimeIndexStatus.Valid; }
        }

        private TimeIndexStatus _status = TimeIndexStatus.Unknown;
    }
}
