/*
 * Holds one caption: an ID fixed at construction, its text, and a start and end time that callers
 * can change at any time. Duration is not stored. It is worked out on each read as EndTime minus
 * StartTime, so it follows any edit to either time. Nothing here keeps EndTime at or after
 * StartTime, so a reversed pair gives a negative duration.
 */
namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 字幕情報を表すクラス
    /// </summary>
    public class CaptionData
    {
        /// <summary>字幕ID</summary>
        private int _captionId;

        /// <summary>字幕のテキスト</summary>
        private string _caption;

        /// <summary>字幕のスタート時間</summary>
        private long _startTime;

        /// <summary>字幕のエンド時間</summary>
        private long _endTime;

        /// <summary>
        /// 字幕IDを返します
        /// </summary>
        public int CaptionId
        {
            get { return this._captionId; }
        }

        /// <summary>
        /// 字幕を取得、設定します
        /// </summary>
        public string Caption
        {
            get { return this._caption; }
            set { this._caption = value; }
        }

        /// <summary>
        /// 字幕開始時間を返します
        /// </summary>
        public long StartTime
        {
            get { return this._startTime; }
            set { this._startTime = value; }
        }

        /// <summary>
        /// 字幕終了時間を返します
        /// </summary>
        public long EndTime
        {
            get { return this._endTime; }
            set { this._endTime = value; }
        }

        /// <summary>
        /// 字幕継続時間を返します
        /// </summary>
        public long Duration
        {
            // Example: StartTime 12000 and EndTime 15000 give 3000. CaptionDataTable reads this
            // when it trims a caption whose start falls inside a cut range.
            get { return this.EndTime - this.StartTime; }
        }


        /// <summary>
        /// 字幕情報の初期化を行います
        /// </summary>
        /// <param name="captionId">字幕ID</param>
        public CaptionData(int captionId)
        {
            this._captionId = captionId;
        }
    }
}
