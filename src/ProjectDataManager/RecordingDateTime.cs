/*
 * Holds a recording's start and end, fixed at construction, plus a Duration that callers assign
 * separately. Duration is not computed from Start and End and stays 0 until it is set.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class RecordingDateTime
	{
        private DateTime _end;
        private DateTime _start;
        private long _duration;
		
		public RecordingDateTime(DateTime start, DateTime end)
		{
			_start = start;
			_end = end;
		}

		public DateTime Start
		{
			get
			{
				return _start;
			}
		}

		public DateTime End
		{
			get
			{
				return _end;
			}
		}


		public long Duration
		{
			get
			{
				return _duration;
			}

			set
			{
				_duration = value;	
			}
		}
	}
}
