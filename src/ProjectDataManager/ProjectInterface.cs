using System;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// プロジェクトのインターフェイスです
	/// </summary>
	public interface IProject : IDataManagerBase, IDisposable
	{
		/// <summary>
		/// DAF変換可能かどうかをプロパティを返す
		/// </summary>
		bool IsDafCreatable { get; }

		/// <summary>
		/// ダブルアニメーションパック（軽量化版）への出力かを取得/設定する
		/// </summary>
		bool IsDapx { get; set; }

		/// <summary>
		/// 出力タイプを取得/設定する
		/// </summary>
		int OutputType { get; set;}

		/// <summary>
		/// MP4コンバート処理を行うかを取得/設定する
		/// </summary>
		bool MP4Conversion { get; set; }

		/// <summary>
		/// プロジェクトの状態が変更され、DAF作成可能かどうかを通知するイ
		/// ベント
		/// </summary>
		event IsDafCreatablePropertyChangedEventHandler IsDafCreatablePropertyChanged;

		/// <summary>
		/// 自動更新データを現在のテーブルへ反映させる
		/// </summary>
		void Update();
	}

	/// <summary>
	/// データマネージャーの基幹部分インターフェイスです。
	/// </summary>
	public interface IDataManagerBase : IDisposable
	{
		/// <summary>
		/// フラグの状態を取得します。
		/// </summary>
		bool IsDirty{ get; }

		/// <summary>
		/// ファイルが存在するか取得します
		/// </summary>
		bool FileExists { get; }

		/// <summary>
		/// IsDirtyプロパティに変更があったことを通知するイベントを
		/// 追加・取得します。
		/// </summary>
		event IsDirtyPropertyChangedEventHandler IsDirtyPropertyChanged;

		/// <summary>
		/// 与えられたプロジェクトパスを元にデータをロードする
		/// </summary>
		/// <param name="projectPath">プロジェクトパス</param>
		void Load( string projectPath );

		/// <summary>
		/// 状態を保存します
		/// </summary>
		void Save();

		/// <summary>
		/// IsDirtyフラグをクリアします
		/// </summary>
		void ClearDirty();
	}

	/// <summary>
	/// IsDirtyフラグの状態が変化したことを通知するイベントのハンドラです。
	/// </summary>
	public delegate void IsDirtyPropertyChangedEventHandler( object sender, IsDirtyPropertyChangedEventArgs e );

	/// <summary>
	/// IsDafCreatabelフラグの状態が変化したことを通知するイベントのハンドラです。
	/// </summary>
	public delegate void IsDafCreatablePropertyChangedEventHandler(object sender, IsDafCreatablePropertyChangedEventArgs e);

	/// <summary>
	/// MetaData更新系（追加、更新）のイベントハンドラです
	/// </summary>
	/// <param name="sender">イベント発生元</param>
	/// <param name="e">イベント発生時引数</param>
	public delegate void MetaDataItemUpdatedEventHandler(object sender, MetaDataItemUpdatedEventArgs e);

	/// <summary>
	/// プロジェクトの種別です。
	/// </summary>
	public enum ProjectType
	{
		/// <summary>ドキュメントプロジェクト</summary>
		DocumentProject = 0,
		/// <summary>動画プロジェクト(ProjectSettings の既定値)</summary>
		VideoProject = 1,
	}
}
