using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// スライド取り込みの進捗を通知するイベントのハンドラ
	/// </summary>
	public delegate void ImportSlideProgressChangedEventHandler(object sender, ImportSlideProgressChangedEventArgs e);

	/// <summary>
	/// スクリプト取り込み時に発生するイベントのハンドラ
	/// </summary>
	public delegate void ScriptImportedEventHandler(object sender, ScriptImportedEventArgs e);

	/// <summary>
	/// 同時編集データを管理するインターフェイスです。
	/// </summary>
	public interface ISyncData : IDataManagerBase, IDisposable
	{
		/// <summary>
		/// スライド一覧を取得する
		/// </summary>
		ISyncSlide[] Slides { get; }

		/// <summary>
		/// ページ一覧を取得する
		/// </summary>
		ISyncPage[] Pages { get; }

		/// <summary>
		/// コマンド一覧を取得する
		/// </summary>
		ISyncCommand[] Commands { get; }

		/// <summary>
		/// スライド数を取得する
		/// </summary>
		int SlideCount { get; }

		/// <summary>
		/// ページ数を取得する
		/// </summary>
		int PageCount { get; }

		/// <summary>
		/// コマンド数を取得する
		/// </summary>
		int CommandCount { get; }

		/// <summary>
		/// スライドを非同期で取り込む
		/// </summary>
		/// <param name="slides">取り込み対象のスライド</param>
		void ImportSlideAsync(ISyncSlide[] slides);

		/// <summary>
		/// ページタイトルを指定してスライドを非同期で取り込む
		/// </summary>
		/// <param name="slides">取り込み対象のスライド</param>
		/// <param name="pageTitle">ページタイトル</param>
		void ImportSlideAsync(ISyncSlide[] slides, string pageTitle);

		/// <summary>
		/// スライド取り込み完了時に発生するイベント
		/// </summary>
		event AsyncCompletedEventHandler ImportSlideCompleted;

		/// <summary>
		/// スライド取り込みの進捗を通知するイベント
		/// </summary>
		event ImportSlideProgressChangedEventHandler ImportSlideProgressChanged;

		/// <summary>
		/// スライドを削除する
		/// </summary>
		/// <param name="slideId">スライドID</param>
		void DeleteSlide(int slideId);

		/// <summary>
		/// 全スライドのダウンロード可否を設定する
		/// </summary>
		/// <param name="canDownload">ダウンロード可否</param>
		void SetAllSlideCanDownload(bool canDownload);

		/// <summary>
		/// 指定スライドのダウンロード可否を設定する
		/// </summary>
		/// <param name="slideId">スライドID</param>
		/// <param name="canDownload">ダウンロード可否</param>
		void SetSlideCanDownload(int slideId, bool canDownload);

		/// <summary>
		/// 全スライドのデリバリータイプの制限属性を設定する
		/// </summary>
		/// <param name="limitsImageDeliveryType">制限属性</param>
		void SetAllSlideLimitsImageDeliveryType(bool limitsImageDeliveryType);

		/// <summary>
		/// 指定スライドのデリバリータイプの制限属性を設定する
		/// </summary>
		/// <param name="slideId">スライドID</param>
		/// <param name="limitsImageDeliveryType">制限属性</param>
		void SetSlideLimitsImageDeliveryType(int slideId, bool limitsImageDeliveryType);

		/// <summary>
		/// コマンドを追加する
		/// </summary>
		/// <param name="syncCommand">追加対象のコマンド</param>
		/// <returns>追加したコマンドのID</returns>
		int AddSyncCommand(ISyncCommand syncCommand);

		/// <summary>
		/// ナレーション用のコマンドを追加する
		/// </summary>
		/// <param name="syncCommand">追加対象のコマンド</param>
		void AddSyncCommandForNarration(List<ISyncCommand> syncCommand);

		/// <summary>
		/// コマンドを更新する
		/// </summary>
		/// <param name="syncCommand">更新対象のコマンド</param>
		void UpdateSyncCommand(ISyncCommand syncCommand);

		/// <summary>
		/// コマンドを一括で更新する
		/// </summary>
		/// <param name="raisesEvent">イベント発生指示</param>
		/// <param name="syncCommands">更新対象のコマンド</param>
		void UpdateSyncCommands(bool raisesEvent, ISyncCommand[] syncCommands);

		/// <summary>
		/// コマンドを削除する
		/// </summary>
		/// <param name="raisesEvent">イベント発生指示</param>
		/// <param name="syncCommandId">削除対象のコマンドID</param>
		void RemoveSyncCommand(bool raisesEvent, int syncCommandId);

		/// <summary>
		/// 関連するポインタコマンドを取得する
		/// </summary>
		/// <param name="syncCommandId">コマンドID</param>
		/// <param name="hasNone">なしのポインタを含むか</param>
		/// <returns>ポインタコマンド一覧</returns>
		ISyncCommand[] GetRelationPointerCommand(int syncCommandId, bool hasNone);

		/// <summary>
		/// コマンドの続く時間を取得する
		/// </summary>
		/// <param name="commandId">コマンドID</param>
		/// <param name="type">コマンド種別</param>
		/// <param name="sourceDuration">動画の長さ</param>
		/// <returns>続く時間[ms]</returns>
		long GetCommandDuration(int commandId, SyncCommandType type, long sourceDuration);

		/// <summary>
		/// ページコマンドの終了時間を取得する
		/// </summary>
		/// <param name="targetId">対象コマンドID</param>
		/// <param name="sourceDuration">動画の長さ</param>
		/// <returns>終了時間[ms]</returns>
		long GetPageCommandEndTime(int targetId, long sourceDuration);

		/// <summary>
		/// 指定位置の参照先コマンドIDを取得する
		/// </summary>
		/// <param name="position">位置[ms]</param>
		/// <returns>コマンドID</returns>
		int GetReferenceCommandId(long position);

		/// <summary>
		/// なしのポインタコマンドを設定できるか判定する
		/// </summary>
		/// <param name="commandId">コマンドID</param>
		/// <returns>設定可能ならtrue</returns>
		bool CanSetNonePointerCommand(int commandId);

		/// <summary>
		/// ポインタコマンドを検査する
		/// </summary>
		/// <param name="sourceDuration">動画の長さ</param>
		void CheckPointerCommand(long sourceDuration);

		/// <summary>
		/// コマンドを全て削除する
		/// </summary>
		void ClearSyncCommand();

		/// <summary>
		/// 指定したコマンドを取得する
		/// </summary>
		/// <param name="syncCommandId">コマンドID</param>
		/// <returns>コマンド</returns>
		ISyncCommand GetSyncCommand(int syncCommandId);

		/// <summary>
		/// コマンドスクリプトを取り込む
		/// </summary>
		/// <param name="srcFilePath">取り込み元ファイルパス</param>
		void ImportSyncCommandScript(string srcFilePath);

		/// <summary>
		/// コマンドスクリプトを書き出す
		/// </summary>
		/// <param name="destFilePath">書き出し先ファイルパス</param>
		void ExportSyncCommandScript(string destFilePath);

		/// <summary>
		/// コマンドの位置をずらす
		/// </summary>
		/// <param name="millisecond">ずらす時間[ms]</param>
		/// <param name="startMillisecond">開始位置[ms]</param>
		void OffsetSyncCommand(long millisecond, long startMillisecond);

		/// <summary>
		/// カットした区間に合わせてコマンドの位置を調整する
		/// </summary>
		/// <param name="startTime">カット開始時間</param>
		/// <param name="endTime">カット終了時間</param>
		void CutCommandPositionAdjust(long startTime, long endTime);

		/// <summary>
		/// コマンド追加時に発生するイベント
		/// </summary>
		event SyncCommandUpdatedEventHandler SyncCommandAdded;

		/// <summary>
		/// ナレーション用コマンド追加時に発生するイベント
		/// </summary>
		event EventHandler SyncCommandForNarrationAdded;

		/// <summary>
		/// コマンド更新時に発生するイベント
		/// </summary>
		event SyncCommandUpdatedEventHandler SyncCommandUpdated;

		/// <summary>
		/// コマンド削除時に発生するイベント
		/// </summary>
		event SyncCommandUpdatedEventHandler SyncCommandRemoved;

		/// <summary>
		/// コマンドクリア時に発生するイベント
		/// </summary>
		event EventHandler SyncCommandCleared;

		/// <summary>
		/// コマンド位置をずらした時に発生するイベント
		/// </summary>
		event EventHandler SyncCommandOffset;

		/// <summary>
		/// コマンドスクリプト取り込み時に発生するイベント
		/// </summary>
		event ScriptImportedEventHandler SyncCommandScriptImported;

		/// <summary>
		/// スライド削除時に発生するイベント
		/// </summary>
		event EventHandler SlideDeleted;

		/// <summary>
		/// コマンドを全て取得する
		/// </summary>
		/// <returns>コマンド一覧</returns>
		ISyncCommand[] GetSyncCommands();

		/// <summary>
		/// 指定種別のコマンドを取得する
		/// </summary>
		/// <param name="filterType">コマンド種別</param>
		/// <returns>コマンド一覧</returns>
		ISyncCommand[] SyncCommandFilter(SyncCommandType filterType);

		/// <summary>
		/// ページを更新する
		/// </summary>
		/// <param name="syncPage">更新対象のページ</param>
		void UpdateSyncPage(ISyncPage syncPage);

		/// <summary>
		/// ページ更新時に発生するイベント
		/// </summary>
		event SyncPageUpdatedEventHandler SyncPageUpdated;

		/// <summary>
		/// スライド更新時に発生するイベント
		/// </summary>
		event SyncSlideUpdatedEventHandler SyncSlideUpdated;

		/// <summary>
		/// 指定したスライドを取得する
		/// </summary>
		/// <param name="syncSlideId">スライドID</param>
		/// <returns>スライド</returns>
		ISyncSlide GetSyncSlide(int syncSlideId);

		/// <summary>
		/// 指定したページを取得する
		/// </summary>
		/// <param name="syncPageId">ページID</param>
		/// <returns>ページ</returns>
		ISyncPage GetSyncPage(int syncPageId);

		/// <summary>
		/// ページ順序を更新する
		/// </summary>
		/// <param name="srcPageOrder">移動元のページ順序</param>
		/// <param name="destPageOrder">移動先のページ順序</param>
		void UpdatePageOrder(int srcPageOrder, int destPageOrder);

		/// <summary>
		/// ページ順序更新時に発生するイベント
		/// </summary>
		event SyncPagesUpdatedEventHandler PageOrderUpdated;

		/// <summary>
		/// ページ順序でソートしたページ一覧を取得する
		/// </summary>
		/// <returns>ページ一覧</returns>
		ISyncPage[] GetPagesSortedByOrder();
	}
}
