namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// ドキュメント資料のデータ管理オブジェクト
	/// </summary>
	public interface IDocumentProject : IMetaDataProject
	{
		/// <summary>
		/// DocumentDataを取得する
		/// </summary>
		IDocumentData DocumentData { get; }
	}
}
