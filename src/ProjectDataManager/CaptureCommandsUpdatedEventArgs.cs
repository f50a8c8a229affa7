/*
 * Event data for an update that touches several capture commands at once. The list passed to the
 * constructor is stored as given and is not copied. CaptureCommandList therefore returns that same
 * list object, and a change made to it by the raiser or by any handler is visible to all of them.
 */
using System;
using System.Collections.Generic;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     複数のキャプチャコマンドが更新された時の引数を保持します。
    /// </summary>
    public class CaptureCommandsUpdatedEventArgs : EventArgs
    {
        #region メンバー
        private List<ICaptureCommand> _captureCommandList;
        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="captureCommandList">キャプチャコマンドのリストを指定します</param>
        public CaptureCommandsUpdatedEventArgs(List<ICaptureCommand> captureCommandList)
        {
            _captureCommandList = captureCommandList;
        }

        #region プロパティ
        /// <summary>
        ///     キャプチャコマンドのリストを取得します
        /// </summary>
        public List<ICaptureCommand> CaptureCommandList
        {
            get { return _captureCommandList; }
        }
        #endregion
    }
}
