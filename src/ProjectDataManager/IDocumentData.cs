using System;
using System.ComponentModel;

using TalviTec.MediaDEPO.Server;


namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// ドキュメント資料データの情報
	/// </summary>
	public interface IDocumentData : IDataManagerBase, IDisposable
	{
		/// <summary>
		/// ソースファイルの数を取得する
		/// </summary>
		int SourceFileCount{ get;}

		/// <summary>
		/// ソースファイルを追加する
		/// </summary>
		/// <param name="sourceFile">追加するファイル情報</param>
		/// <param name="recursive">子ファイルの追加を行うか</param>
		void ImportSourceFileAsync( ISourceFile sourceFile, bool recursive );

		/// <summary>
		/// メインのソースファイルを取得する
		/// </summary>
		/// <returns>メインのソースファイル</returns>
		ISourceFile GetMainSourceFile();

		/// <summary>
		/// 登録されているすべてのソースファイルを取得する
		/// </summary>
		/// <returns>ソースファイルの配列</returns>
		ISourceFile[] GetAllSourceFiles();

		/// <summary>
		/// ソースファイルのインポートが完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler ImportSourceFileCompleted;
	}
}
