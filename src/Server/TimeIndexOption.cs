/*
 * Plain data for one table-of-contents entry, which TimeIndexTableOption writes and parses as a
 * timeIndex element.
 */
namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 目次(タイムインデックス)の情報です。
    /// </summary>
    public class TimeIndexOption
    {
        public int IndexId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>再生位置(ミリ秒)</summary>
        public long Position { get; set; }
    }
}
