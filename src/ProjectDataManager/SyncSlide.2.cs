using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// ページ更新系イベントのハンドラ
	/// </summary>
	public delegate void SyncPageUpdatedEventHandler( object sender, SyncPageUpdatedEventArgs e );

	/// <summary>
	/// スライド更新系イベントのハンドラ
	/// </summary>
	public delegate void SyncSlideUpdatedEventHandler( object sender, SyncSlideUpdatedEventArgs e );

	/// <summary>
	/// ページ順序更新系イベントのハンドラ
	/// </summary>
	public delegate void SyncPagesUpdatedEventHandler(object sender, SyncPagesUpdatedEventArgs e);
}
