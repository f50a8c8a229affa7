using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// 同時編集対象のスライドを表すインターフェイスです。
	/// </summary>
	public interface ISyncSlide
	{
		/// <summary>
		/// スライドIDを取得する
		/// </summary>
		int SlideId{ get;}

		/// <summary>
		/// スライドに含まれるページ数を取得する
		/// </summary>
		int PageCount{ get;}

		/// <summary>
		/// ダウンロード可能かの状態を表す値を返す
		/// </summary>
		bool CanDownload{ get;}

		/// <summary>
		/// スライド形式を表す値を返す
		/// </summary>
		SlidePageType SlideType{ get;}

		/// <summary>
		/// スライドタイトルを返す
		/// </summary>
		string Title{ get;}

		/// <summary>
		/// スライドのリンクアドレスを取得する
		/// </summary>
		string Url{ get;}

		/// <summary>
		/// このスライドに含まれるページ一覧を取得する
		/// </summary>
		ISyncPage[] Pages{ get;}

		/// <summary>
		/// ダウンロード先のフォルダパスを取得する
		/// </summary>
		string FolderPath { get; }
	}
}
