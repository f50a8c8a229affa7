using System;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// Carries a copy of the updated metadata.
	/// </summary>
	public class MetaDataItemUpdatedEventArgs : EventArgs
	{
		#region field
		private MetaDataItem _metaDataItem;
		#endregion

		public MetaDataItemUpdatedEventArgs(MetaDataItem metaDataItem)
		{
			_metaDataItem = metaDataItem;
		}


		public MetaDataItem MetaDataItem
		{
			get { return _metaDataItem; }
		}
	}
}
