using System;
using System.Collections.Generic;
using System.ComponentModel;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectManager
{
	#region その他、インターフェイス

	/// <summary>
	/// DAF作成に関しての AuthorMgr拡張インターフェイス
	/// </summary>
	public interface IAuthorMgr : IToolMgr
	{
		/// <summary>
		/// ダブルアニメーションファイルを開く処理が完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler OpenDafCompleted;
		/// <summary>
		/// 音声生成(1コメント分)が完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler CreateWaveCompleted;
		/// <summary>
		/// 音声生成(複数コメント)が完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler CreateWavesCompleted;
		/// <summary>
		/// 音声再生成(複数コメント)が完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler ReCreateWavesCompleted;

		/// <summary>
		/// ダブルアニメーションファイルを開く
		/// </summary>
		/// <param name="dafFilePath">ダブルアニメーションファイルパス</param>
		void OpenDafAsync(string dafFilePath);
		/// <summary>
		/// A.I.TALK初期化
		/// </summary>
		void AITalkInitialize(string talkerName);
		/// <summary>
		/// A.I.TALK解放
		/// </summary>
		void AITalkUnload();

		/// <summary>
		/// 話者設定
		/// </summary>
		/// <param name="talkerName">話者名</param>
		void SetTalker(string talkerName);
		/// <summary>
		/// かな文字取得
		/// </summary>
		/// <param name="talkText">読み上げテキスト</param>
		/// <param name="talkerName">話者名</param>
		/// <returns>かな文字</returns>
		string GetKana(string talkText, string talkerName);
		/// <summary>
		/// Wavheader読み取り
		/// </summary>
		/// <param name="narrationData">ナレーションデータ</param>
		/// <returns>読み取り結果</returns>
		bool ReadWaveHeader(NarrationData narrationData);
		/// <summary>
		/// 音声生成実行(1コメント分)
		/// </summary>
		/// <param name="narrationData">ナレーションデータ</param>
		void CreateWaveAsync(NarrationData narrationData);
		/// <summary>
		/// 音声生成実行(複数コメント同時実行)
		/// </summary>
		/// <param name="comment">複数コメント</param>
		/// <param name="talkerName">話者名</param>
		void CreateWavesAsync(List<string> comment, string talkerName);
		/// <summary>
		/// 音声再生成実行(複数コメント同時実行)
		/// </summary>
		/// <param name="comment">複数コメント</param>
		void ReCreateWavesAsync(List<NarrationData> comment);

		/// <summary>
		/// 無音発声音声データ生成
		/// </summary>
		void CreateSoundlessWave();
		/// <summary>
		/// 新規プロジェクトを作成する
		/// </summary>
		void CreateNewVideoProject();
		/// <summary>
		/// ドキュメントプロジェクトを作成する
		/// </summary>
		void CreateNewDocumentProject();
		/// <summary>
		/// SystemSpeechAPIを使用するのか判定
		/// ナショナリティー
		/// </summary>
		/// <param name="talkerName">Ref.Talker</param>
		/// <returns>Use:true, No use:false</returns>
		bool UseSystemSpeechAPI(string talkerName);
		/// <summary>
		/// SystemSpeechAPIで読み上げ可能なVoiceのインストール有無
		/// 性別判定
		/// </summary>
		/// <param name="nativeName">Ref.SAPIVoice.NativeName</param>
		/// <param name="gender">Ref.Talker.gender</param>
		/// <returns>True:Check NG,<br/>false:Check OK</returns>
		bool CheckInstalledVoices(string nativeName, string gender);
		/// <summary>
		/// OSバージョンの判定
		/// MS Vista以降の場合、
		/// SystemSpeech.SpeechSynthesizer.GetInstalledVoices()でException発生。
		/// 回避策として、処理開始最初にチェックしておく。
		/// </summary>
		/// <returns>True：SystemSpeech.SpeechSynthesizer.GetInstalledVoices()を実行（XP.Server）,<br/>false：実行しない（Vista以降）</returns>
		bool CheckOSVersion();
		/// <summary>
		/// 音声生成結果を取得
		/// </summary>
		/// <returns>音声生成結果</returns>
		int GetCreateWaveResult();
		/// <summary>
		/// 無音発声音声データ文言チェック
		/// </summary>
		/// <param name="text">コメント文言</param>
		/// <returns>一致：true/不一致：false</returns>
		bool CheckSoundlessString(string text);
	}

	/// <summary>
	/// 添付ファイルからDAF抽出を抽出するインターフェイス
	/// </summary>
	public interface IDafExtractor
	{
		/// <summary>
		/// 添付ファイルからDAF抽出を抽出
		/// </summary>
		/// <param name="dafFilePath">DAFファイルパス</param>
		/// <param name="destFolderPath">抽出先フォルダパス</param>
		void Extract(string dafFilePath, string destFolderPath);
	}

	/// <summary>
	/// Depo関連のインターフェイス
	/// </summary>
	public interface IDepoMgr
	{
		/// <summary>
		/// プロジェクトからのDAF作成処理が完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler CreateDafFromProjectCompleted;
		/// <summary>
		/// 動画からのDAF作成処理が完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler CreateDafFromVideoCompleted;

		/// <summary>
		/// 動画からDAFを作成する
		/// </summary>
		/// <param name="dafFilePath">DAF出力先ファイルパス</param>
		/// <param name="workFolder">DAF作成時に使用する一次作業フォルダ</param>
		/// <param name="dafParameter">DAF作成用パラメータ</param>
		/// <param name="videoFilePath">DAFに埋め込む動画のパス</param>
		/// <param name="metaData">メタデータ情報</param>
		void CreateDafFromVideoAsync(string dafFilePath, string workFolder, DafParameter dafParameter, string videoFilePath, MetaDataItem metaData);
		/// <summary>
		/// Projからダブルアニメーションファイルを作成する
		/// </summary>
		/// <param name="dafFilePath">DAF出力先ファイルパス</param>
		/// <param name="workFolder">DAF作成時に使用する一次作業フォルダ</param>
		/// <param name="dafParameter">DAF作成用パラメータ</param>
		/// <param name="projectFilePath">プロジェクトファイルパス</param>
		void CreateDafFromProjectAsync(string dafFilePath, string workFolder, DafParameter dafParameter, string projectFilePath);
		/// <summary>
		/// ダブルアニメーションファイル作成処理を中止する
		/// </summary>
		void CreateDafFromFileAbort();
	}

	/// <summary>
	/// 操作管理（ToolManager）のインターフェイス
	/// </summary>
	public interface IToolMgr : IDisposable, IDepoMgr
	{
		/// <summary>
		/// ダブルアニメーションファイル作成処理が完了した時に通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler CreateDafCompleted;
		/// <summary>
		/// プロジェクトを開く処理が完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler OpenProjectCompleted;
		/// <summary>
		/// プロジェクトを保存するの処理が完了した時通知するイベント
		/// </summary>
		event AsyncCompletedEventHandler SaveProjectCompleted;

		/// <summary>
		/// プロジェクトを取得する
		/// </summary>
		IProject Project { get; }

		/// <summary>
		/// 現在のプロジェクトファイルを取得する
		/// </summary>
		string CurrentProjectFile { get; }

		/// <summary>
		/// プロジェクト変更状態を取得する
		/// </summary>
		bool IsDirty { get; }
		/// <summary>
		/// ダブルアニメーションパック（軽量化版）への出力かを取得/設定する
		/// </summary>
		bool IsDapx { get; set; }
		#region Asyncメソッド群

		#region DAF作成
		/// <summary>
		/// 指定したプロジェクトからダブルアニメーションファイルを作成する
		/// </summary>
		void CreateDafAsync(string dafFilePath, int outputType);
		/// <summary>
		/// ダブルアニメーションファイル作成処理を中止する
		/// </summary>
		void CreateDafAbort();
		#endregion

		#region プロジェクト制御
		/// <summary>
		/// 与えられたパスをもとにプロジェクトファイルを開く | Openイベントの発生
		/// </summary>
		void OpenProjectAsync(string projectFilePath);
		/// <summary>
		/// 編集中のプロジェクトに対して別名で保存する | SaveAsイベントの発生
		/// </summary>
		/// <param name="projectFilePath">保存先プロジェクトファイルパス</param>
		void SaveProjectAsync(string projectFilePath);
		/// <summary>
		/// 編集中のプロジェクトを保存する | Saveイベントの発生
		/// </summary>
		void SaveProjectAsync();
		#endregion

		#endregion

		/// <summary>
		/// プロジェクトの変更状態を通知するイベント
		/// </summary>
		event IsDirtyPropertyChangedEventHandler IsDirtyPropertyChanged;
		
		/// <summary>
		/// プロジェクト変更状態を破棄する
		/// </summary>
		void ClearDirty();
	}
	/// <summary>
	/// Live関連のインターフェイス
	/// </summary>
	public interface ILiveMgr : IToolMgr
	{
		/// <summary>
		/// プロジェクトファイル保存完了通知
		/// </summary>
		event AsyncCompletedEventHandler SaveLiveProjectCompleted;
		/// <summary>
		/// ダブルアニメーションデータファイル入出力完了通知
		/// </summary>
		event AsyncCompletedEventHandler ExportAuthorProjectCompleted;

		/// <summary>
		/// 新規プロジェクトを作成する
		/// </summary>
		void CreateNewProject();
		/// <summary>
		/// Live管理中のプロジェクトファイルを保存する
		/// </summary>
		/// <param name="sourceVideoInfo">ソースビデオ情報</param>
		/// <param name="projectFilePath">保存先プロジェクトファイルパス</param>
		void SaveLiveProjectAsync(VideoInfo sourceVideoInfo, string projectFilePath);
		/// <summary>
		/// Live管理中のプロジェクトファイルを保存する
		/// </summary>
		/// <param name="sourceVideoInfo">ソースビデオ情報</param>
		void SaveLiveProjectAsync(VideoInfo sourceVideoInfo);
		/// <summary>
		/// Liveデータをから変換整形してプロジェクトを作成
		/// </summary>
		/// <param name="sourceVideoInfo">ソースビデオ情報</param>
		/// <param name="projectFilePath">出力先プロジェクトファイルパス</param>
		void ExportAuthorProjectAsync(VideoInfo sourceVideoInfo, string projectFilePath);
	}
	#endregion
}
