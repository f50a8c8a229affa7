using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// Carries a copy of the updated metadata.
	/// </summary>
	public class MetaDataItemUpdatedEventArgs : EventArgs
	{
		#region field
		private TalviTec.MediaDEPO.Server.MetaDataItem _metaDataItem;
		#endregion

		public MetaDataItemUpdatedEventArgs(TalviTec.MediaDEPO.Server.MetaDataItem metaDataItem)
		{
			_metaDataItem = metaDataItem;
		}


		public TalviTec.MediaDEPO.Server.MetaDataItem MetaDataItem
		{
			get { return _metaDataItem; }
		}
	}
}
