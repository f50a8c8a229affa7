/*
 * Plain data holder for one pointer sample in a voice image: an ID, a time in milliseconds, X and
 * Y coordinates, a status flag and a color string. VoiceImageItem adds its own start position to
 * Time to place the sample, so Time is relative to the owning item.
 */
namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// ボイスイメージ用ポインター情報
    /// </summary>
    public class VoiceImagePointer
    {
        #region メンバー

        string _color;                  // ポインター色
        int _pointerId;                 // ポインターID
        bool _status;                   // ポインターステータス
        long _time;                     // 再生時間（ミュリ秒）
        /// <summary>
        /// Coordinates are stored as given, with no range or unit applied here.
        /// </summary>
        float _x;                       // X座標
        float _y;                       // Y座標

        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        public VoiceImagePointer()
        {
        }

        #region プロパティ

        /// <summary>
        ///     このプロパティを取得、設定します：ポインターID
        /// </summary>
        public int PointerId
        {
            get { return _pointerId; }
            set { _pointerId = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：再生時間
        /// </summary>
        public long Time
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：X座標
        /// </summary>
        public float X
        {
            get { return _x; }
            set { _x = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：Y座標
        /// </summary>
        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ポインターステータス
        /// </summary>
        public bool Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ポインター色
        /// </summary>
        public string Color
        {
            get { return _color; }
            set { _color = value; }
        }

        #endregion
    }
}
