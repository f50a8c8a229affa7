using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	#region キャプチャコマンド
	/// <summary>
	/// キャプチャコマンド更新時に発生するイベントのハンドラ
	/// </summary>
	public delegate void CaptureCommandUpdatedEventHandler(object sender, CaptureCommandUpdatedEventArgs e);

	/// <summary>
	/// キャプチャコマンド状態リフレッシュ時に発生するイベントのハンドラ
	/// </summary>
	public delegate void CaptureCommandsUpdatedEventHandler(object sender, CaptureCommandsUpdatedEventArgs e);

	/// <summary>
	/// キャプチャ画像取り込みの進捗を通知するイベントのハンドラ
	/// </summary>
	public delegate void CaptureImageImportProgressChangedEventHandler(object sender, CaptureImageImportProgressChangedEventArgs e);

	/// <summary>
	/// キャプチャ画像取り込み時に発生するイベントのハンドラ
	/// </summary>
	public delegate void CaptureImageImportedEventHandler(object sender, CaptureImageImportedEventArgs e);

	/// <summary>
	/// キャプチャ画像削除時に発生するイベントのハンドラ
	/// </summary>
	public delegate void CaptureImageRemovedEventHandler(object sender, CaptureImageRemovedEventArgs e);

	/// <summary>
	/// キャプチャ更新時に発生するイベントのハンドラ
	/// </summary>
	public delegate void CaptureUpdatedEventHandler(object sender, CaptureUpdatedEventArgs e);

	/// <summary>
	/// タグの色
	/// </summary>
	public enum TagColorType
	{
		/// <summary>黄</summary>
		Yellow = 0,
		/// <summary>青</summary>
		Blue = 1,
		/// <summary>黄緑</summary>
		Lime = 2,
	}

	/// <summary>
	/// キャプチャコマンドを表すインターフェイスです。
	/// </summary>
	public interface ICaptureCommand
	{
		/// <summary>
		/// キャプチャコマンドのコマンドIDを取得する
		/// </summary>
		int CommandId { get; }

		/// <summary>
		/// 対応するキャプチャのIDを取得する
		/// </summary>
		int ReferenceCaptureId { get; set; }

		/// <summary>
		/// キャプチャコマンドのPage名を取得する
		/// </summary>
		string Name { get; }

		/// <summary>
		/// 時間[ms]を取得する
		/// </summary>
		long StartPosition { get; set; }

		/// <summary>
		/// キャプチャコマンドの終了時間[ms]を取得する
		/// </summary>
		long EndPosition { get; set; }

		/// <summary>
		/// キャプチャコマンドの再生時間 ・時間[ms]を取得する
		/// </summary>
		long Duration { get; }

		/// <summary>
		/// キャプチャコマンドの種別を取得する
		/// </summary>
		CaptureCommandType Type { get; }
	}
	#endregion
}
