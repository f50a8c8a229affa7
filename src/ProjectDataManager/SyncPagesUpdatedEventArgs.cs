/*
 * Event data carrying an ISyncPage array, exposed as the same array reference it was given.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class SyncPagesUpdatedEventArgs : EventArgs
	{
		#region field
		private ISyncPage[] _syncPages;
		#endregion

		public SyncPagesUpdatedEventArgs(ISyncPage[] syncPages)
		{
			_syncPages = syncPages;
		}


		public ISyncPage[] SyncPages
		{
			get { return _syncPages; }
		}

	}
}
