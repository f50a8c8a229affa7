using System;


namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// TimeLine操作種別
	/// </summary>
	[Flags]
	public enum TimeLineCommandType
	{
		/// <summary>
		/// 実行
		/// </summary>
		Do = 0x00000001,

		/// <summary>
		/// 元に戻す
		/// </summary>
		Undo = 0x00000002,

		/// <summary>
		/// やり直し
		/// </summary>
		Redo = 0x00000004,
	}

	/// <summary>
	/// キャプチャコマンド生成種別
	/// </summary>
	public enum CaptureCommandType
	{
		/// <summary>
		/// キャプチャ対象
		/// </summary>
		Capture = 0,

		/// <summary>
		/// タグ対象
		/// </summary>
		Tag = 1,
	}

	/// <summary>
	/// タイムラインのイベント種別
	/// </summary>
	[Flags]
	public enum TimeLineEventType
	{
		/// <summary>生成</summary>
		Create = 0x00000001,
		/// <summary>削除</summary>
		Delete = 0x00000002,
		/// <summary>並替</summary>
		Reorder = 0x00000004,
		/// <summary>上へ</summary>
		Up = 0x00000008,
		/// <summary>下へ</summary>
		Down = 0x00000010,
		/// <summary>選択</summary>
		Select = 0x00000020
	}

	/// <summary>
	/// タイムライン操作のインターフェイスです
	/// </summary>
	public interface ITimeLine
	{
		/// <summary>
		/// 生成する
		/// </summary>
		/// <param name="eventType">イベント種別</param>
		/// <param name="commandType">操作種別</param>
		/// <param name="insertIndex">挿入位置</param>
		void Create(int eventType, int commandType, int insertIndex);

		/// <summary>
		/// 映像レイヤー情報から生成する
		/// </summary>
		/// <param name="sourceLayerData">映像レイヤー情報</param>
		/// <param name="isRaiseEvent">イベントを発生させるか</param>
		void Create(SourceLayerData sourceLayerData, bool isRaiseEvent);

		/// <summary>
		/// 選択する
		/// </summary>
		void Select();

		/// <summary>
		/// 上へ移動する
		/// </summary>
		void Up();

		/// <summary>
		/// 下へ移動する
		/// </summary>
		void Down();

		/// <summary>
		/// 削除する
		/// </summary>
		void Delete();
	}
}
