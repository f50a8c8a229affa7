namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// 映像レイヤーの種別
	/// </summary>
	public enum SourceType
	{
		/// <summary>動画</summary>
		Video = 0,
		/// <summary>ナレーション</summary>
		Narration = 1,
		/// <summary>ダミー</summary>
		Dummy = 2
	}

	/// <summary>
	/// 映像レイヤー更新
	/// </summary>
	public delegate void SourceLayerUpdatedEventHandler(object sender, SourceLayerUpdatedEventArgs e);

	/// <summary>
	/// 映像レイヤー状態リフレッシュ時に発生するイベントのハンドラ
	/// </summary>
	public delegate void SourceLayersUpdatedEventHandler(object sender, SourceLayersUpdatedEventArgs e);

	/// <summary>
	/// プレイヤータイプを表す
	/// </summary>
	public enum PlayerType
	{
		/// <summary>未定義</summary>
		Unknown = -1,
		/// <summary>Windows Media</summary>
		WindowsMedia = 1,
		/// <summary>Real</summary>
		Real = 2,
		/// <summary>QuickTime</summary>
		QuickTime = 3
	}
}
