/*
 * Carries the ID of a caption removed from CaptionDataTable to CaptionRemoved handlers. Only the
 * ID is passed, because the caption has already left the table's list when the event is raised.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 字幕データが削除されたときに発生するイベントに渡す引数となるクラス
    /// </summary>
    public class CaptionDataDeletedEventArgs : EventArgs
    {
        /// <summary>削除した字幕データの字幕ID</summary>
        private int _captionId;

        /// <summary>
        /// 削除した字幕データの字幕IDを渡してインスタンスを初期化
        /// </summary>
        /// <param name="captionId">削除した字幕ID</param>
        public CaptionDataDeletedEventArgs(int captionId)
        {
            this._captionId = captionId;
        }

        /// <summary>
        /// 削除した字幕IDを返す
        /// </summary>
        public int CaptionId
        {
            get { return this._captionId; }
        }
    }
}
