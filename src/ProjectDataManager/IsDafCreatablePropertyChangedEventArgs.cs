using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// Carries the new value of the flag that allows a DAF to be created.
	/// </summary>
	public class IsDafCreatablePropertyChangedEventArgs : EventArgs
	{
		#region field
		private bool _isDafCreatable;
		#endregion

		public IsDafCreatablePropertyChangedEventArgs(bool isDafCreatable)
		{
			_isDafCreatable = isDafCreatable;
		}


		public bool IsDafCreatable
		{
			get { return _isDafCreatable; }
		}
	}
}
