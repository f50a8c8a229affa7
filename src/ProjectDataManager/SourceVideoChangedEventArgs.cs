using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// Carries the new source video, or null when it was removed.
	/// </summary>
	public class SourceVideoChangedEventArgs : EventArgs
	{
		#region field
		private VideoInfo _sourceVideo;
		#endregion

		public SourceVideoChangedEventArgs(VideoInfo sourceVideo)
		{
			_sourceVideo = sourceVideo;
		}


		public VideoInfo SourceVideo
		{
			get { return _sourceVideo; }
		}
	}
}
