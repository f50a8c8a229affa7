/*
 * A video project whose mode follows its slides. A slide import without an exception switches
 * VideoOnly to WithSlide, and deleting the last slide switches WithSlide back to VideoOnly. It
 * also carries a RecordingDateTime, read from ProjectSettings after load and written back before
 * save.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class LiveProject : VideoProject, ILiveProject
	{
		private RecordingDateTime _recordingDateTime;

		#region HAS-A override
		public override VideoProjectMode Mode
		{
			get
			{
				return base.Mode;
			}
			set
			{
				// Setting Mode from outside always throws, so the mode changes only through
				// SetMode in the slide handlers below.
				throw new InvalidOperationException();
			}
		}

		protected override void CheckDafCreatable()
		{
			base.CheckDafCreatable ();
		}

		protected override void PostLoad()
		{
			base.PostLoad();
			// The value is read after base.PostLoad, from option cast to ProjectSettings.
			_recordingDateTime = ((ProjectSettings)option).RecordingDateTime;
		}

		protected override void PreSave()
		{
			base.PreSave();
			((ProjectSettings)option).RecordingDateTime = _recordingDateTime;
		}

		protected override void SyncData_ImportSlideProgressChanged(object sender, ImportSlideProgressChangedEventArgs e)
		{
			// The mode switch runs before the base handler, so the mode is already WithSlide when
			// that handler runs.
			if(e.Exception == null && VideoProjectMode.VideoOnly == Mode)
				SetMode(VideoProjectMode.WithSlide);
				
			base.SyncData_ImportSlideProgressChanged(sender, e);
		}

		protected override void SyncData_SlideDeleted(object sender, System.EventArgs e)
		{
			// SlideCount is checked before the base handler, and only a count of exactly zero
			// switches back.
			if(0 == SyncData.SlideCount && VideoProjectMode.WithSlide == Mode)
				SetMode(VideoProjectMode.VideoOnly);

			base.SyncData_SlideDeleted(sender, e);
		}
		#endregion

		#region ILiveProject メンバ
		public RecordingDateTime RecordingDateTime
		{
			get { return _recordingDateTime; }
			set { _recordingDateTime = value; }
		}
		#endregion
	}
}
