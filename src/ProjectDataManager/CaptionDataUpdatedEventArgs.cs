/*
 * Carries one caption to CaptionAdded and CaptionUpdated handlers. It is the object the table
 * stores, not a copy, and it is null after UndoCaptionDataList replaces the whole list.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 字幕が更新されたときに発生するイベントに渡される引数
    /// </summary>
    public class CaptionDataUpdatedEventArgs : EventArgs
    {
        /// <summary>更新された字幕データ</summary>
        private CaptionData _captionData;

        public CaptionDataUpdatedEventArgs(CaptionData captionData)
        {
            this._captionData = captionData;
        }

        /// <summary>
        /// 更新された字幕データを返します
        /// </summary>
        public CaptionData CaptionData
        {
            get { return this._captionData; }
        }
    }
}
