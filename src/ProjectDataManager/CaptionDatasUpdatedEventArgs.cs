/*
 * Wraps a list of captions for event handlers. The list reference is kept as given, without
 * copying, so later changes to that list show through CaptionData.
 */
using System;
using System.Collections.Generic;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 字幕が更新されたときに発生するイベントに渡される引数
    /// </summary>
    public class CaptionDatasUpdatedEventArgs : EventArgs
    {
        /// <summary>更新された字幕データ</summary>
        private List<CaptionData> _captionDatas;

        public CaptionDatasUpdatedEventArgs(List<CaptionData> captionDatas)
        {
            this._captionDatas = captionDatas;
        }

        /// <summary>
        /// 更新された字幕データを返します
        /// </summary>
        public List<CaptionData> CaptionData
        {
            get { return this._captionDatas; }
        }
    }
}
