using System;
using System.Diagnostics.CodeAnalysis;


namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
	/// タイムインデックスの変更フラグです
	/// </summary>
	public enum TimeIndexStatus
	{
		/// <summary>不明</summary>
		Unknown					= -1,

		/// <summary>正常</summary>
		Valid					= 0,

		/// <summary>削除されたスライドのページ削除</summary>
		InvalidDeletedTime		= 1,
	}

	/// <summary>
	/// タイムインデックス更新系イベントのハンドラ
	/// </summary>
	public delegate void TimeIndexUpdatedEventHandler( object sender, TimeIndexUpdatedEventArgs e );

	/// <summary>
	/// タイムインデックスを状態を通知するイベントのハンドラ
	/// </summary>
	public delegate void TimeIndexesUpdatedEventHandler(object sender, TimeIndexesUpdatedEventArgs e);

	/// <summary>
	/// タイムインデックスを管理するインターフェイス
	/// </summary>
	public interface ITimeIndexTable : IDataManagerBase, IDisposable
	{
		/// <summary>
		/// タイムインデックスの数を取得します
		/// </summary>
		int Count{ get;}

		/// <summary>
		/// タイムインデックスを全て取得します
		/// </summary>
		/// <returns>
		/// タイムインデックスの配列
		/// </returns>
		TimeIndexItem[] GetTimeIndexes();

		/// <summary>
		/// 指定したインデックスIDのタイムインデックスを取得します
		/// </summary>
		/// <param name="indexId">
		/// インデックスID
		/// </param>
		/// <returns>
		/// 取得されたタイムインデックス
		/// </returns>
		TimeIndexItem GetTimeIndex( int indexId );

		/// <summary>
		/// タイムインデックスを追加します
		/// </summary>
		/// <param name="timeIndex">
		/// 追加対象のタイムインデックス。IndexIdは適当な値を設定してください。
		/// </param>
		/// <returns>
		/// 追加したタイムインデックスのインデックスID
		/// </returns>
		int AddTimeIndex( TimeIndexItem timeIndex );

        /// <summary>
        /// タイムインデックスを追加します
        /// </summary>
        /// <param name="timeIndex">
        /// 追加対象のタイムインデックス。IndexIdは適当な値を設定してください。
        /// </param>
        /// <returns>
        /// 追加したタイムインデックス
        /// </returns>
		TimeIndexItem AddTimeIndexBase(TimeIndexItem timeIndex);

        /// <summary>
        /// タイムインデックスを更新します
        /// </summary>
        /// <param name="timeIndex">
        /// 更新対象のタイムインデックス。IndexIdは事前に取得したIDを設定してください。
        /// </param>
        void UpdateTimeIndex( TimeIndexItem timeIndex );

        /// <summary>
        /// 一旦削除して与えられたタイムインデックスを追加します
        /// </summary>
        /// <param name="raisesEvent">イベント発生指示</param>
        /// <param name="timeIndexes">一括で追加するタイムインデックス</param>
        void UpdateTimeIndexes(bool raisesEvent, TimeIndexItem[] timeIndexes);

		/// <summary>
		/// タイムインデックスの削除時にイベントの発生を制御するようにして、タイムインデックスを削除します
		/// </summary>
		/// <param name="raisesEvent">
		/// タイムインデックスの削除時にイベントを発生するならTrueを指定します
		/// </param>
		/// <param name="indexId">
		/// 削除対象のインデックスID
		/// </param>
		void RemoveTimeIndex(bool raisesEvent, int indexId);

		/// <summary>
		/// タイムインデックス情報を全て削除する
		/// </summary>
		void ClearTimeIndex();

		/// <summary>
		/// 後続のタイムインデックスを調整する。
		/// </summary>
		/// <param name="diff">タイムインデックスを追加する上で開く隙間または詰める時間</param>
		/// <param name="baseTime">タイムインデックスを追加するベースの時間</param>
		void AddSpacePadding( long diff, long baseTime );

		/// <summary>
		/// 指定区間のタイムインデックスを削除する
		/// </summary>
		/// <param name="startTime">削除開始時間</param>
		/// <param name="endTime">削除終了時間</param>
		void CutSpacePadding( long startTime, long endTime );

		/// <summary>
		/// タイムインデックスの最大数を超えているか判定する
		/// </summary>
		/// <returns>超えているときはtrue</returns>
		bool IsMaxTimeIndexCount();

		/// <summary>
		/// TimeIndexの追加時に発生するイベント
		/// </summary>
		event TimeIndexUpdatedEventHandler TimeIndexAdded;

		/// <summary>
		/// TimeIndexの更新時に発生するイベント
		/// </summary>
		event TimeIndexUpdatedEventHandler TimeIndexUpdated;

		/// <summary>
		/// TimeIndexの削除時に発生するイベント
		/// </summary>
		event TimeIndexUpdatedEventHandler TimeIndexRemoved;

		/// <summary>
		/// TimeIndexをクリア時に発生するイベント
		/// </summary>
		event EventHandler TimeIndexCleared;

	}
}
