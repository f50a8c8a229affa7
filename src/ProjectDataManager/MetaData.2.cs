using System;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// プロジェクトに付加するメタデータ情報
	/// </summary>
	public interface IMetaData : IDataManagerBase, IDisposable
	{
		/// <summary>
		/// メタデータ情報
		/// </summary>
		MetaDataItem MetaDataItem { get;}

		/// <summary>
		/// メタデータ情報が更新された時に発生するイベント
		/// </summary>
		event MetaDataItemUpdatedEventHandler MetaDataItemUpdated;

		/// <summary>
		/// メタデータ情報更新を行う
		/// </summary>
		/// <param name="metaDataItem">メタデータ情報</param>
		void UpdateMetaDataItem(MetaDataItem metaDataItem);
	}

	/// <summary>
	/// メタデータ情報を持つプロジェクトのインターフェイスです
	/// </summary>
	public interface IMetaDataProject : IProject, IDataManagerBase, IDisposable
	{
		/// <summary>
		/// メタデータ情報を取得する
		/// </summary>
		IMetaData MetaData { get; }
	}
}
