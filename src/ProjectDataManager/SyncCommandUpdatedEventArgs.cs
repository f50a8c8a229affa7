/*
 * Event data carrying one ISyncCommand, fixed at construction and exposed read-only as
 * SyncCommand.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class SyncCommandUpdatedEventArgs : EventArgs
	{
		#region field
		private ISyncCommand _syncCommand;
		#endregion

		public SyncCommandUpdatedEventArgs(ISyncCommand syncCommand)
		{
			_syncCommand = syncCommand;
		}


		public ISyncCommand SyncCommand
		{
			get { return _syncCommand; }
		}

	}
}
