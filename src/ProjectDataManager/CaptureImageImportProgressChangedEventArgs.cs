/*
 * Reports progress of a capture image import by extending the standard ProgressChangedEventArgs.
 * The base class holds the percentage and the user state, and this class adds the CaptureInfo for
 * the step being reported and an Exception slot for a failure at that step.
 */
using System;
using System.ComponentModel;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     キャプチャ画像インポートの進捗情報
    /// </summary>
    public class CaptureImageImportProgressChangedEventArgs : ProgressChangedEventArgs
    {
        #region メンバー
        private CaptureInfo _captInfo;              //　インポート時のキャプチャ情報
        private Exception _exception;               //　例外情報
        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="captInfo">キャプチャ情報</param>
        /// <param name="exception">例外情報</param>
        /// <param name="progressPercentage">進捗率</param>
        /// <param name="userState">ユーザー状態</param>
        public CaptureImageImportProgressChangedEventArgs(CaptureInfo captInfo, Exception exception, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            // Both values are stored without a null check, so a handler should test Exception for
            // null before treating the step as failed and should not assume CaptInfo is set.
            _captInfo = captInfo;
            _exception = exception;
        }

        #region プロパティ



        /// <summary>
        ///     インポート時のキャプチャ情報を取得します。
        /// </summary>
        public CaptureInfo CaptInfo
        {
            get { return _captInfo; }
        }
        /// <summary>
        ///     例外情報を取得します。
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
        }

        #endregion
    }
}
