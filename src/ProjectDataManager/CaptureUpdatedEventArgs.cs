/*
 * Event data for an updated capture. It stores the CaptureInfo passed to the constructor and
 * returns the same reference from the read-only CaptureInfo property, so a handler sees the live
 * object rather than a copy of its values.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     キャプチャ情報が更新された時のイベント引数を保持します。
    /// </summary>
    public class CaptureUpdatedEventArgs : EventArgs 
    {
        #region メンバー
        private CaptureInfo _captureInfo;
        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="captureInfo">キャプチャ情報</param>
        public CaptureUpdatedEventArgs(CaptureInfo captureInfo)
        {
            _captureInfo = captureInfo;
        }

        #region プロパティ

        /// <summary>
        ///     キャプチャ情報を取得します。
        /// </summary>
        public CaptureInfo CaptureInfo
        {
            get { return _captureInfo; }
        }

        #endregion

    }
}
