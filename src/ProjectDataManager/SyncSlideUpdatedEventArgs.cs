/*
 * Event data carrying one ISyncSlide, fixed at construction and exposed read-only as SyncSlide.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class SyncSlideUpdatedEventArgs : EventArgs
	{
		#region field
		private ISyncSlide _syncSlide;
		#endregion

		public SyncSlideUpdatedEventArgs(ISyncSlide syncSlide)
		{
			_syncSlide = syncSlide;
		}

		public ISyncSlide SyncSlide
		{
			get { return _syncSlide; }
		}

	}
}
