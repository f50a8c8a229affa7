using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// スライド・ページの形式
	/// </summary>
	public enum SlidePageType
	{
		/// <summary>PPT</summary>
		PPT = 0,
		/// <summary>画像</summary>
		IMG = 1,
		/// <summary>XDW</summary>
		XDW = 2,
		/// <summary>URL</summary>
		URL = 3,
		/// <summary>WMV</summary>
		WMV = 4,
	}

	/// <summary>
	/// 同時編集対象のページを表すインターフェイスです。
	/// </summary>
	public interface ISyncPage : ICloneable, IComparable<ISyncPage>
	{
		/// <summary>
		/// ページIDを取得する
		/// </summary>
		int PageId{ get;}

		/// <summary>
		/// ページ番号を取得する
		/// </summary>
		int PageNumber{ get;}

		/// <summary>
		/// 表示可能か
		/// </summary>
		bool CanDisplay{ get;}

		/// <summary>
		/// ページ形式を表す列挙種を取得する
		/// </summary>
		SlidePageType PageType{ get;}

		/// <summary>
		/// ページタイトルを取得する
		/// </summary>
		string Title{ get;}

		/// <summary>
		/// ページの文章を取得する
		/// </summary>
		string Text { get; }
		
		/// <summary>
		/// ページのノートを取得する
		/// </summary>
		string Note { get; }

		/// <summary>
		/// ページのリンクアドレスを取得する
		/// </summary>
		string Url{ get;}

		/// <summary>
		/// 親スライドのIDを取得する
		/// </summary>
		int ParentSlideId{ get;}

		/// <summary>
		/// スライド内のページ順序を取得する
		/// </summary>
		int PageOrder { get; }

		/// <summary>
		/// アニメーション数を取得する
		/// </summary>
		int AnimationCount { get; }

		/// <summary>
		/// オリジナルアニメーション数を取得する
		/// </summary>
		int OriginalAnimationCount { get; }
	}
}
