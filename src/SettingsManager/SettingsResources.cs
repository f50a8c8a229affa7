using System;

using TalviTec.MediaDEPO.Author.ProjectDataManager;

namespace TalviTec.MediaDEPO.Author.SettingsManager
{
	/// <summary>
	/// 設定画面 API化インターフェース
	/// </summary>
	public interface IDepoSettings
	{
		#region Common
		/// <summary>
		/// ワークフォルダ設定値
		/// </summary>
		string WorkFolder { get; set; }

		/// <summary>
		/// 画面表示のワークフォルダデフォルト値
		/// 変換終了画面で使用
		/// </summary>
		string DefaultWorkFolder { get; }

		/// <summary>
		/// スライダー画像の幅 設定値
		/// </summary>
		int SliderImageWidth { get; set; }

		/// <summary>
		/// スライダー画像の幅 デフォルト値
		/// </summary>
		int DefaultSliderImageWidth { get; }

		#endregion
		#region Span,DepoAuthor
		/// <summary>
		/// 音声アイコン・テキスト化の作成対象区分
		/// </summary>
		VoiceIndexType VoiceIndexType { get; set; }

		/// <summary>
		/// 音声アイコン・テキスト化の作成対象区分のデフォルト値
		/// </summary>
		VoiceIndexType DefaultVoiceIndexType { get; }

		/// <summary>
		/// プロファイルパス
		/// </summary>
		string ProfilePath { get; set; }

		/// <summary>
		/// プロファイルパスのデフォルト値
		/// </summary>
		string DefaultProfilePath { get; }

		/// <summary>
		/// プロファイル番号のデフォルト値
		/// </summary>
		ProfileSelect DefaultProfile { get; }

		/// <summary>
		/// プロファイル番号
		/// </summary>
		ProfileSelect ProfileNo { get; set; }

		/// <summary>
		/// MP4コンバート処理を行うかのデフォルト値を取得する
		/// </summary>
		bool DefaultMP4Conversion { get; }

		/// <summary>
		/// MP4コンバート処理を行うかを取得/設定する
		/// </summary>
		bool MP4Conversion { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// 設定内容を設定ファイルへ永続化する
		/// </summary>
		void Save();

		/// <summary>
		/// 設定内容を初期化する
		/// </summary>
		void Reset();
		#endregion
	}
}

namespace TalviTec.MediaDEPO.Author
{
	/// <summary>
	/// プロファイルの番号
	/// </summary>
	public enum ProfileSelect
	{
		/// <summary>プロファイル1</summary>
		PROFILE_1 = 0,
		/// <summary>プロファイル2</summary>
		PROFILE_2,
		/// <summary>プロファイル3</summary>
		PROFILE_3
	}

	/// <summary>
	/// アニメーションのサイズ 列挙型
	/// </summary>
	public enum AnimationSizeType
	{
		/// <summary>デフォルト値（960×720）</summary>
		SIZE_1 = 0,
		/// <summary>変更値（858×720）</summary>
		SIZE_2,
		/// <summary>変更値（640×480）</summary>
		SIZE_3,
		/// <summary>変更値（480×360）</summary>
		SIZE_4,
	}
}
