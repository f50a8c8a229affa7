/*
 * Progress event data for slide import that adds the imported slide and an exception to the
 * percentage and user state of ProgressChangedEventArgs.
 */
using System;
using System.ComponentModel;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
   	public class ImportSlideProgressChangedEventArgs : ProgressChangedEventArgs
	{
		#region field
		/// <summary>
		/// Null when the step succeeded. LiveProject tests it to decide whether a slide import
		/// switches its mode.
		/// </summary>
		private Exception _exception;
		private ISyncSlide _slide;
		#endregion

		public ImportSlideProgressChangedEventArgs(ISyncSlide slide, Exception exception, int progressPercentage, object userState) : base(progressPercentage, userState)
		{
			_slide = slide;
			_exception = exception; // 例外エラーメッセージ出力: SlideManager -> SlideData -> IProject.Subscriber -> DefinitionManager
									// で利用する。
		}

		public ISyncSlide Slide
		{
			get { return _slide; }
		}

		public Exception Exception
		{
			get { return _exception; }
		}
	}
}
