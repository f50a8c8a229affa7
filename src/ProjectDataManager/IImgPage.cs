using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	#region ImgPage
	/// <summary>
	/// 同時編集対象の画像ページを表すインターフェイスです。
	/// </summary>
	public interface IImgPage : ISyncPage, ICloneable, IComparable<ISyncPage>
	{
		/// <summary>
		/// 横幅を取得する
		/// </summary>
		int Width { get; }

		/// <summary>
		/// 縦幅を取得する
		/// </summary>
		int Height{ get;}

		/// <summary>
		/// 大きなサムネイルへのURLを取得する
		/// </summary>
		string LargeThumbnailURL { get; }
		
		/// <summary>
		/// 小さなサムネイルへのURLを取得する
		/// </summary>
		string SmallThumbnailURL { get; }

		/// <summary>
		/// ダウンロードされたページの元画像へのパスを取得する
		/// </summary>
		string Path { get; }

		/// <summary>
		/// ダウンロードされた大きなサムネイルへのパスを取得する
		/// </summary>
		string LargeThumbnailPath { get; }
		
		/// <summary>
		/// ダウンロードされた小さなサムネイルへのパスを取得する
		/// </summary>
		string SmallThumbnailPath { get; }

		/// <summary>
		/// IMGフレームのパスを取得する
		/// </summary>
		string IMGFramePath { get; }
	}
	#endregion
}
