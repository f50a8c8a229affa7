/*
 * Holds one capture-switch command: a command ID that cannot change, a capture ID reference that
 * can be reassigned, and a start/end position pair from which the display duration is derived. It
 * implements ICaptureCommand alongside TagCommand, and consumers tell the two apart by the fixed
 * Type and Name values each returns.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     キャプチャコマンド情報を保持します。
    /// </summary>
    public class CaptureCommand : ICaptureCommand
    {
        #region メンバー

        private int _commandId;                         // コマンドID
        private long _endPosition;                      // 終了位置
        /// <summary>
        /// Spelled as shown; it is exposed through ReferenceCaptureId.
        /// </summary>
        private int _refernceCaptureId;                 // キャプチャID
        private long _startPosition;                    // 開始位置

        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="commandId">コマンドID</param>
        /// <param name="captureId">キャプチャID</param>
        public CaptureCommand(int commandId, int captureId)
        {
            // The command ID is set only here because CommandId has no setter, while the capture
            // reference can be changed later through ReferenceCaptureId.
            _commandId = commandId;
            _refernceCaptureId = captureId;
        }

        #region プロパティ

        /// <summary>
        ///     コマンドIDを取得します
        /// </summary>
        public int CommandId
        {
            get { return _commandId; }
        }

        /// <summary>
        ///     キャプチャIDを取得、設定します。
        /// </summary>
        public int ReferenceCaptureId
        {
            get { return _refernceCaptureId; }
            set { _refernceCaptureId = value; }
        }

        /// <summary>
        ///     列挙名を取得します
        /// </summary>
        public string Name
        {
            get { return "キャプチャ切り替え"; }
        }

        /// <summary>
        ///     開始位置を取得、設定します
        /// </summary>
        public long StartPosition
        {
            get { return _startPosition; }
            set { _startPosition = value; }
        }

        /// <summary>
        ///     終了位置を取得、設定します
        /// </summary>
        public long EndPosition
        {
            get { return _endPosition; }
            set { _endPosition = value; }
        }

        /// <summary>
        ///     表示時間を取得します
        /// </summary>
        public long Duration
        {
            // Computed on each read with no check: start 1000 and end 4000 give 3000, and an end
            // before the start gives a negative value.
            get { return _endPosition - _startPosition; }
        }

        /// <summary>
        ///     コマンド列挙子を取得します
        /// </summary>
        public CaptureCommandType Type
        {
            // Fixed for this class; TagCommand returns CaptureCommandType.Tag instead.
            get { return CaptureCommandType.Capture; }
        }

        #endregion
    }
}
