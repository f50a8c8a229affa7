using System.Xml.Serialization;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// 動画プロジェクトの作業モード
	/// </summary>
	public enum VideoProjectMode
	{
		/// <summary>動画のみ</summary>
		VideoOnly = 0,
		/// <summary>スライド同時編集</summary>
		WithSlide = 1,
		/// <summary>簡易キャプチャモード</summary>
		EasyCapture = 2,
	}

	/// <summary>
	/// ソースビデオが変更された時に発生するイベントのハンドラ
	/// </summary>
	public delegate void SourceVideoChangedEventHandler(object sender, SourceVideoChangedEventArgs e);

	/// <summary>
	/// 作業モードが変更された時に発生するイベントのハンドラ
	/// </summary>
	public delegate void ModePropertyChangedEventHandler(object sender, ModePropertyChangedEventArgs e);

	/// <summary>
	/// デリバリータイプの制限属性が変更された時に発生するイベントのハンドラ
	/// </summary>
	public delegate void LimitsImageDeliveryTypeChangedEventHandler(object sender, LimitsImageDeliveryTypeChangedEventArgs e);

	/// <summary>
	/// 動画を読み込んで、編集可能な形にして提供するプロジェクトを表す
	/// インターフェイスです。<br/>
	/// </summary>
	public interface IVideoProject : IMetaDataProject
	{
		/// <summary>
		/// SourceVideoを取得する。
		/// </summary>
		VideoInfo SourceVideo{ get; }

		/// <summary>
		/// Projectの作業モードを取得・設定する
		/// </summary>
		VideoProjectMode Mode{ get; set;}

		/// <summary>
		/// 動画データを取得する
		/// </summary>
		IVideoData VideoData { get; }

		/// <summary>
		/// タイムインデックス情報を取得する
		/// </summary>
		ITimeIndexTable TimeIndexTable { get; }

		/// <summary>
		/// 同時編集データを取得する
		/// </summary>
		ISyncData SyncData { get; }

		/// <summary>
		/// 映像レイヤー情報を取得する
		/// </summary>
		SourceLayers SourceLayers { get; }

		/// <summary>
		/// ナレーション情報を取得する
		/// </summary>
		NarrationDatas NarrationDatas { get; }

		/// <summary>
		/// キャプション情報を取得する
		/// </summary>
		CaptionDataTable CaptionDataTable { get; }

		/// <summary>
		/// 音声アイコン・テキスト化情報を取得する
		/// </summary>
		VoiceImageData VoiceImageData { get; }

		/// <summary>
		/// ソースビデオが変更された時のイベント
		/// </summary>
		event SourceVideoChangedEventHandler SourceVideoChanged;

		/// <summary>
		/// 作業モードが変更された時のイベント
		/// </summary>
		event ModePropertyChangedEventHandler ModePropertyChanged;

		/// <summary>
		/// ストリーミング処理を行う動画が変更されたたときは、ストリーミング動画
		/// に関連する情報を消去してください。<br/>
		/// もし事前にストリーミングが行われているなら、動画ファイルが動画素材と
		/// して利用できないので、ストリーミングしてあるデータもあわせて削除し
		/// てください。
		/// </summary>
		/// <param name="sourceVideoInfo">
		/// 処理を行う動画
		/// </param>
		void SetSourceVideo( VideoInfo sourceVideoInfo );

		/// <summary>
		/// デリバリータイプの制限属性を取得・設定します
		/// </summary>
		bool LimitsImageDeliveryType { get; set; }

		/// <summary>
		/// デリバリータイプの制限属性が変更された時のイベント
		/// </summary>
		event LimitsImageDeliveryTypeChangedEventHandler LimitsImageDeliveryTypeChanged;

		/// <summary>
		/// 同時編集コマンド情報が更新されたときのイベント
		/// </summary>
		event SyncCommandsUpdatedEventHandler SyncCommandStateUpdated;

		/// <summary>
		/// 同時編集データを検査処理します
		/// </summary>
		void InspectDeliveryType();

		/// <summary>
		/// タイムインデックス情報が更新されたときのイベント
		/// </summary>
		event TimeIndexesUpdatedEventHandler TimeIndexStateUpdated;

		/// <summary>
		/// 映像レイヤー情報が更新されたときのイベント
		/// </summary>
		event SourceLayersUpdatedEventHandler SourceLayerStateUpdated;

		/// <summary>
		/// キャプション情報が更新されたときのイベント
		/// </summary>
		event CaptionDataStateUpdatedEventHandler CaptionStateUpdated;

		/// <summary>
		/// キャプチャコマンド情報が更新されたときのイベント
		/// </summary>
		event CaptureCommandsUpdatedEventHandler CaptureCommandStateUpdated;

		/// <summary>
		/// ナレーション情報が更新されたときのイベント
		/// </summary>
		event NarrationDatasUpdatedEventHandler NarrationRefresh;
	}
}
