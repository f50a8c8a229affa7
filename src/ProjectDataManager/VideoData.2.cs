using System;
using System.Xml.Serialization;


namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// ストリーミング動画を追加したり更新したりしたときに発生するイベント
	/// </summary>
	public delegate void StreamingUpdatedEventHandler( object sender, StreamingUpdatedEventArgs e );

	/// <summary>
	/// オプションフラグの種類です
	/// </summary>
	public enum OptionFlag
	{
		/// <summary>タイムインデックス</summary>
		TimeIndex		= 0x00000008,
		/// <summary>同時編集スライド</summary>
		SyncSlide		= 0x00000010,
	}

	/// <summary>
	/// 動画データを管理するインターフェイスです。
	/// </summary>
	public interface IVideoData : IDataManagerBase, IDisposable
	{
		/// <summary>
		/// 動画の長さを取得する
		/// </summary>
		long Duration { get; }

		/// <summary>
		/// 最終更新日時を取得する
		/// </summary>
		DateTime LastModified { get; }

		/// <summary>
		/// ストリーミング動画を削除する
		/// </summary>
		/// <param name="streamingId">ストリーミングID</param>
		void RemoveStreamingVideo(int streamingId);

		/// <summary>
		/// ストリーミング動画を追加する
		/// </summary>
		/// <param name="streaming">追加対象のストリーミング動画</param>
		/// <returns>追加したストリーミングID</returns>
		int AddStreamingVideo(IStreaming streaming);

		/// <summary>
		/// ストリーミング動画を更新する
		/// </summary>
		/// <param name="streaming">更新対象のストリーミング動画</param>
		void UpdateStreamingVideo(IStreaming streaming);

		/// <summary>
		/// ストリーミング動画を全て削除する
		/// </summary>
		void ClearStreamingVideo();

		/// <summary>
		/// ストリーミング動画を全て取得する
		/// </summary>
		/// <returns>ストリーミング動画一覧</returns>
		IStreaming[] GetAllStreamingVideo();

		/// <summary>
		/// 指定したストリーミング動画を取得する
		/// </summary>
		/// <param name="streamingId">ストリーミングID</param>
		/// <returns>ストリーミング動画</returns>
		IStreaming GetStreamingVideo(int streamingId);

		/// <summary>
		/// ストリーミング動画追加時に発生するイベント
		/// </summary>
		event StreamingUpdatedEventHandler StreamingVideoAdded;

		/// <summary>
		/// ストリーミング動画更新時に発生するイベント
		/// </summary>
		event StreamingUpdatedEventHandler StreamingVideoUpdated;

		/// <summary>
		/// ストリーミング動画削除時に発生するイベント
		/// </summary>
		event EventHandler StreamingVideoRemoved;

		/// <summary>
		/// ストリーミング動画クリア時に発生するイベント
		/// </summary>
		event EventHandler StreamingVideoCleared;

		/// <summary>
		/// オプションフラグを設定する
		/// </summary>
		/// <param name="option">オプションフラグ</param>
		/// <param name="isOn">オンにするならtrue</param>
		void SetOptionFlag(OptionFlag option, bool isOn);

		/// <summary>
		/// オプションフラグを取得する
		/// </summary>
		/// <param name="optionFlag">オプションフラグ</param>
		/// <returns>オンならtrue</returns>
		bool GetOptionFlag(OptionFlag optionFlag);

		/// <summary>
		/// 最終更新日時を更新する
		/// </summary>
		void UpdateLastModified();
	}
}
