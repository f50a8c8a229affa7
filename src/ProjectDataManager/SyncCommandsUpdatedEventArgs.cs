/*
 * Event data carrying an ISyncCommand array. The array reference itself is handed out, so handlers
 * see the caller's array.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class SyncCommandsUpdatedEventArgs : EventArgs
	{
		#region field
		private ISyncCommand[] _syncCommands;
		#endregion

		public SyncCommandsUpdatedEventArgs(ISyncCommand[] syncCommands)
		{
			_syncCommands = syncCommands;
		}


		public ISyncCommand[] SyncCommands
		{
			get { return _syncCommands; }
		}

	}
}
