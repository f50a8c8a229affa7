using System;
using System.IO;

namespace TalviTec.MediaDEPO.Author.Licence
{
	/// <summary>
	/// ライセンス検証のインターフェイスです
	/// </summary>
	public interface IAuthorLicenceValidator
	{
		/// <summary>
		/// ライセンスを検証する
		/// </summary>
		void Validate();

		/// <summary>
		/// 指定したライセンスファイルを検証する
		/// </summary>
		/// <param name="licenceFilePath">ライセンスファイルパス</param>
		void Validate(string licenceFilePath);

		/// <summary>
		/// 指定したライセンスファイルの情報を確認する
		/// </summary>
		/// <param name="licenceFilePath">ライセンスファイルパス</param>
		/// <returns>ライセンス情報</returns>
		ILicenceInfo Confirm(string licenceFilePath);
	}

	/// <summary>
	/// ライセンス情報のインターフェイスです
	/// </summary>
	public interface ILicenceInfo
	{
		/// <summary>
		/// 有効期限を取得・設定する
		/// </summary>
		DateTime? ExpiredDate { get; set; }

		/// <summary>
		/// ストリームへ書き出す
		/// </summary>
		/// <param name="stream">出力先ストリーム</param>
		void Serialize(Stream stream);

		/// <summary>
		/// ストリームから読み込む
		/// </summary>
		/// <param name="stream">入力元ストリーム</param>
		void Deserialize(Stream stream);
	}
}
