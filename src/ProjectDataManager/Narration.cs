namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// ナレーション削除時に発生するイベントのハンドラ
	/// </summary>
	public delegate void NarrationDataDeletedEventHandler(object sender, NarrationDeletedEventArgs e);

	/// <summary>
	/// ナレーション更新時に発生するイベントのハンドラ
	/// </summary>
	public delegate void NarrationDataUpdatedEventHandler(object sender, NarrationUpdatedEventArgs e);

	/// <summary>
	/// ナレーション状態リフレッシュ時に発生するイベントのハンドラ
	/// </summary>
	public delegate void NarrationDatasUpdatedEventHandler(object sender, NarrationsUpdatedEventArgs e);

	/// <summary>
	/// ナレーションを元に戻す時に発生するイベントのハンドラ
	/// </summary>
	public delegate void NarrationUndoEventHandler(object sender, NarrationsUpdatedEventArgs e);
}
