namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// キャプション更新時に発生するイベントのハンドラ
	/// </summary>
	public delegate void CaptionDataUpdatedEventHandler(object sender, CaptionDataUpdatedEventArgs e);

	/// <summary>
	/// キャプション削除時に発生するイベントのハンドラ
	/// </summary>
	public delegate void CaptionDataDeletedEventHandler(object sender, CaptionDataDeletedEventArgs e);

	/// <summary>
	/// キャプション状態リフレッシュ時に発生するイベントのハンドラ
	/// </summary>
	public delegate void CaptionDataStateUpdatedEventHandler(object sender, CaptionDatasUpdatedEventArgs e);
}
