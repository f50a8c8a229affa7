/*
 * Event data carrying one ISyncPage, fixed at construction and exposed read-only as SyncPage.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class SyncPageUpdatedEventArgs : EventArgs
	{
		#region field
		private ISyncPage _syncPage;
		#endregion

		public SyncPageUpdatedEventArgs(ISyncPage syncPage)
		{
			_syncPage = syncPage;
		}


		public ISyncPage SyncPage
		{
			get { return _syncPage; }
		}

	}
}
