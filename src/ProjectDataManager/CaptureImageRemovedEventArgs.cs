/*
 * Event data for a removed capture image. The constructor stores the CaptureInfo of that capture
 * without a null check, and the read-only CaptureInfo property returns the same reference, so
 * handlers receive exactly what the raiser passed in.
 */
using System;


namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     キャプチャ画像が削除された時のイベント引数を保持します。
    /// </summary>
    public class CaptureImageRemovedEventArgs : EventArgs
    {
        #region メンバー
        private CaptureInfo _captureInfo;
        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="captureInfo">キャプチャ情報</param>
        public CaptureImageRemovedEventArgs(CaptureInfo captureInfo)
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
