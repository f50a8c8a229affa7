/*
 * Event data carrying the one ICaptureCommand that was updated. The constructor stores the
 * reference it is given and the read-only CaptureCommand property returns that same reference, so
 * a handler sees the live object rather than a snapshot of its values.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     キャプチャコマンドが更新された時のイベントを保持します。
    /// </summary>
    public class CaptureCommandUpdatedEventArgs : EventArgs
    {
        #region メンバー
        private ICaptureCommand _captureCommand;
        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="captureCommand">キャプチャコマンド情報</param>
        public CaptureCommandUpdatedEventArgs(ICaptureCommand captureCommand)
        {
            _captureCommand = captureCommand;
        }

        #region プロパティ
        /// <summary>
        ///     キャプチャコマンド情報を取得します
        /// </summary>
        public ICaptureCommand CaptureCommand
        {
            get {return _captureCommand;}
        }
        #endregion
    }
}
