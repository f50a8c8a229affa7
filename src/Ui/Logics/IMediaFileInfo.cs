using System.Diagnostics.CodeAnalysis;
using System.Drawing;


namespace TalviTec.MediaDEPO.Author.Ui.Logics
{
	/// <summary>
	/// 映像情報を保持するクラスのインターフェイスです。
	/// </summary>
	public interface IMediaFileInfo
	{
		/// <summary>
		/// メディアの種別を取得します
		/// </summary>
		string MediaType { get; }

		/// <summary>
		/// ファイルサイズ
		/// </summary>
		long FileSize { get; }

		/// <summary>
		/// ビデオの有無を取得する
		/// </summary>
		bool HasVideo { get; }

		/// <summary>
		/// オーディオの有無を取得する
		/// </summary>
		bool HasAudio { get; }

		/// <summary>
		/// 動画時間を取得する
		/// </summary>
		long Duration { get; }

		/// <summary>
		/// 画像サイズを取得する
		/// </summary>
		Size ImageSize { get; }

		/// <summary>
		/// フレームレートを取得する
		/// </summary>
		double Framerate { get; }

		/// <summary>
		/// サンプリング周波数を取得する
		/// </summary>
		int SamplesPerSec { get; }

		/// <summary>
		/// サンプリングビット数を取得する
		/// </summary>
		int BitsPerSample { get; }

		/// <summary>
		/// チャンネル数を取得する
		/// </summary>
		int Channels { get; }

		/// <summary>
		/// 指定した動画ファイルのメディア情報を取得する。
		/// </summary>
		/// <param name="videoFile">動画ファイルフルパス</param>
		void GetMediaInfo(string videoFile);
	}
}
