/*
 * Event data carrying one boolean, IsDirty, fixed at construction and exposed read-only.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class IsDirtyPropertyChangedEventArgs : EventArgs
	{
		#region field
		private bool _isDirty;
		#endregion

		public IsDirtyPropertyChangedEventArgs(bool isDirty)
		{
			_isDirty = isDirty;
		}

		public bool IsDirty
		{
			get { return _isDirty; }
		}

	}
}
