using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	#region PointerColor
	/// <summary>
	/// ポインタコマンドのポインタの色
	/// </summary>
	public enum PointerColor
	{
		/// <summary>青</summary>
		Blue = 0,
		/// <summary>緑</summary>
		Green,
		/// <summary>赤</summary>
		Red,
		/// <summary>なし</summary>
		None,
	}
	#endregion

	/// <summary>
	/// コマンドの種別
	/// </summary>
	public enum SyncCommandType
	{
		/// <summary>不明</summary>
		Unknown = 0,
		/// <summary>ページ</summary>
		Page = 1,
		/// <summary>ポインタ</summary>
		Pointer = 2,
		/// <summary>アニメーション</summary>
		Animation = 3,
		/// <summary>アニメーションリセット</summary>
		AnimationReset = 4,
	}

	/// <summary>
	/// コマンドの状態
	/// </summary>
	public enum CommandStatus
	{
		/// <summary>正常</summary>
		Valid = 0,
		/// <summary>ページIDの競合</summary>
		InvalidPageIDConflicting = 1,
		/// <summary>非表示ページ</summary>
		InvalidInvisiblePage = 2,
		/// <summary>選択モードで無効</summary>
		InvalidDisableInSelectedMode = 3,
		/// <summary>無効な時間</summary>
		InvalidDisableTime = 4,
		/// <summary>時間超過</summary>
		InvalidOverTime = 5,
		/// <summary>削除された時間</summary>
		InvalidDeletedTime = 6,
		/// <summary>不明</summary>
		Unknown = -1,
	}

	/// <summary>
	/// コマンド更新系イベントのハンドラ
	/// </summary>
	public delegate void SyncCommandUpdatedEventHandler(object sender, SyncCommandUpdatedEventArgs e);

	/// <summary>
	/// コマンド状態リフレッシュ時に発生するイベントのハンドラ
	/// </summary>
	public delegate void SyncCommandsUpdatedEventHandler(object sender, SyncCommandsUpdatedEventArgs e);

	/// <summary>
	/// 同時編集対象のコマンドを表すインターフェイスです。
	/// </summary>
	public interface ISyncCommand : IComparable<ISyncCommand>, ICloneable 
	{
		/// <summary>
		/// ページ遷移コマンドのコマンドIDを取得する
		/// </summary>
		int CommandId { get; }

		/// <summary>
		/// 時間[ms]を取得する
		/// </summary>
		long Position { get; }

		/// <summary>
		/// ページ遷移コマンドの表示名を取得する
		/// </summary>
		string Name { get; }

		/// <summary>
		/// ページ遷移コマンドの引数を取得する
		/// </summary>
		string Argument { get; }

		/// <summary>
		/// ページ遷移コマンドの所属ページIDを取得する
		/// </summary>
		int ReferencePageId { get; }
		
		/// <summary>
		/// ページ遷移コマンドの種別を取得する
		/// </summary>
		SyncCommandType Type { get; }

		/// <summary>
		/// ページ遷移コマンドのコマンドの状態を取得する
		/// </summary>
		CommandStatus Status { get; }

		/// <summary>
		/// コマンドの状態が有効な否かを取得する
		/// </summary>
		bool IsValid { get; }

		/// <summary>
		/// コマンドの続く時間を取得・設定する
		/// </summary>
		long Duration { get; set; }
	}

	#region ISyncPointerCommand
	/// <summary>
	/// 同時編集対象のポインタコマンドを表すインターフェイスです。
	/// </summary>
	public interface IPointerCommand : ISyncCommand
	{
		/// <summary>
		/// 指定座標点のX座標を取得する
		/// </summary>
		float X { get; }

		/// <summary>
		/// 指定座標点のY座標を取得する
		/// </summary>
		float Y{ get;}
		
		/// <summary>
		/// 範囲指定色を取得する
		/// </summary>
		PointerColor Color { get; }

		/// <summary>
		/// 参照先のコマンドIDを取得する
		/// </summary>
		int ReferenceCommandId { get; }
	}
	#endregion

	/// <summary>
	/// 同時編集対象のページ遷移コマンドを表すインターフェイスです。
	/// </summary>
	public interface IPageCommand : ISyncCommand
	{
	}

	/// <summary>
	/// 同時編集対象のアニメーションコマンドを表すインターフェイスです。
	/// </summary>
	public interface IAnimationCommand : ISyncCommand
	{
	}

	/// <summary>
	/// 同時編集対象のアニメーションリセットコマンドを表すインターフェイスです。
	/// </summary>
	public interface IAnimationResetCommand : ISyncCommand
	{
	}
}
