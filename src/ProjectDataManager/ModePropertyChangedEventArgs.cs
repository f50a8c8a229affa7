using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// Carries the new edit mode of a video project.
	/// </summary>
	public class ModePropertyChangedEventArgs : EventArgs
	{
		#region field
		private VideoProjectMode _mode;
		#endregion

		public ModePropertyChangedEventArgs(VideoProjectMode mode)
		{
			_mode = mode;
		}


		public VideoProjectMode Mode
		{
			get { return _mode; }
		}
	}
}
