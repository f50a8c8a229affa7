using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// ソースファイルを表すインターフェイスです。
	/// </summary>
	public interface ISourceFile : ICloneable
	{
		/// <summary>
		/// IDを取得・設定する
		/// </summary>
		int Id { get; set; }

		/// <summary>
		/// タイトルを取得・設定する
		/// </summary>
		string Title { get; set; }

		/// <summary>
		/// 説明を取得・設定する
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// URLを取得・設定する
		/// </summary>
		string Url { get; set; }
	}

	/// <summary>
	/// ストリーミング動画を表すインターフェイスです。
	/// </summary>
	public interface IStreaming : ISourceFile, ICloneable
	{
		/// <summary>
		/// フォルダ種別を取得・設定する
		/// </summary>
		TalviTec.MediaDEPO.Server.FolderType FolderType { get; set; }

		/// <summary>
		/// プレイヤータイプを取得・設定する
		/// </summary>
		PlayerType PlayerType { get; set; }

		/// <summary>
		/// ビットレートの種類を取得・設定する
		/// </summary>
		BandWidthType BandWidthType { get; set; }
	}
}
