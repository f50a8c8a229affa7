/*
 * Holds one voice image entry: the capture command it refers to, a display start position in
 * milliseconds, pointer visibility and color, and a list of pointer samples. The mouse cursor
 * properties add that start position to the Time of the first and last list items. They do no
 * sorting, so the list order decides what counts as start and end.
 */
using System.Collections.Generic;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     ボイスイメージの情報を保持します。
    /// </summary>
    public class VoiceImageItem
    {
        #region メンバー

        string _pointerColor;                               // ポインター色
        bool _pointerVisible;                               // ポインター表示・非表示フラグ
        int _referenceCommandId;                            // キャプチャコマンドID
        long _startPosition;                                // 表示開始位置（ミリ秒）
        List<VoiceImagePointer> _voiceImagePointerList;     // ボイスイメージ　ポインター情報（マウス移動情報）

        #endregion



        /// <summary>
        ///     コンストラクタ
        /// </summary>
        public VoiceImageItem()
        {
            // Starts empty rather than null so the Count checks below work; anyone replacing the
            // list through the setter must not pass null, because those properties read Count
            // directly.
            _voiceImagePointerList = new List<VoiceImagePointer>();
        }

        #region プロパティ

        /// <summary>
        ///     このプロパティを取得、設定します：キャプチャコマンドID
        /// </summary>
        public int ReferenceCommandId
        {
            get { return _referenceCommandId; }
            set { _referenceCommandId = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：表示開始位置
        /// </summary>
        public long StartPosition
        {
            get { return _startPosition; }
            set { _startPosition = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ポインター情報リスト
        /// </summary>
        public List<VoiceImagePointer> VoiceImagePointerList
        {
            get { return _voiceImagePointerList; }
            set { _voiceImagePointerList = value; }
        }

        /// <summary>
        ///     このプロパティを取得、設定します：ポインター表示・非表示フラグ
        /// </summary>
        public bool PointerVisible
        {
            get { return _pointerVisible; }
            set { _pointerVisible = value; }
        }



        /// <summary>
        ///     このプロパティを取得、設定します：ポインター色
        /// </summary>
        public string PointerColor
        {
            get { return _pointerColor; }
            set { _pointerColor = value; }
        }

        /// <summary>
        /// ボイスイメージにポインター情報があるかどうか
        /// </summary>
        public bool IsExistPointer
        {
            get
            {
                // True once at least one pointer sample is present.
                if (_voiceImagePointerList.Count > 0) { return true; }
                else { return false; }
            }
        }

        /// <summary>
        /// このプロパティは、ポインターの開始時間を返します。
        /// ボイスイメージのStartPoition(ミュり秒)+VoiceImagePointerList.Time
        /// </summary>
        public long MouseCursorStartPosition
        {
            get
            {
                long startPos = 0;
                // With no samples the result is 0, not the item's start position.
                if (_voiceImagePointerList.Count > 0)//0件時InvalidOperation
                { startPos = _startPosition + _voiceImagePointerList[0].Time; }
                return startPos;
            }
        }

        /// <summary>
        /// このプロパティは、ポインターの終了時間を返します。
        /// ボイスイメージのStartPoition(ミュり秒)+VoiceImagePointerList.Time
        /// </summary>
        public long MouseCursorEndPosition
        {
            get
            {
                long endPos = 0;
                // Uses the last item: a start of 10000 with sample times 0, 500 and 2000 gives
                // 12000 here and 10000 for the start position.
                if (_voiceImagePointerList.Count > 0)//0件時InvalidOperation
                { endPos = _startPosition + _voiceImagePointerList[_voiceImagePointerList.Count - 1].Time; }
                return endPos;
            }
        }

        /// <summary>
        /// このプロパティは、ポインターの再生時間(ミリ秒）を返します。
        /// ボイスイメージのStartPoition(ミュり秒)+VoiceImagePointerList.Time
        /// </summary>
        public long MouseCursorDuration
        {
            // With the numbers above, 12000 - 10000 = 2000; with no samples both values are 0, so
            // the duration is 0.
            get { return MouseCursorEndPosition - MouseCursorStartPosition; }
        }

        #endregion


    }
}
