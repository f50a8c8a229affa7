/*
 * Event data carrying the IStreaming instance that was updated, exposed read-only as
 * StreamingVideo.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class StreamingUpdatedEventArgs : EventArgs
	{
		private IStreaming _streaming;
		
		public StreamingUpdatedEventArgs(IStreaming streaming)
		{
			_streaming = streaming;
		}

		public IStreaming StreamingVideo
		{
			get{return _streaming;}
		}
	}
}
