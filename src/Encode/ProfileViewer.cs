namespace TalviTec.MediaDEPO.Author.Encode
{
	/// <summary>
	/// DepoAutor画面用のProfileViewerクラスです
	/// </summary>
	public class DepoAuthorProfileViewer : AbstractProfileViewer
	{
		/// <summary>
		/// Profileフォルダを取得する
		/// </summary>
		/// <returns>Profileフォルダの相対パス</returns>
		protected override string GetProfileFolderRelativePath()
		{
			// Each viewer differs only in the relative folder it returns; listing, sorting and
			// parsing are shared in the base class.
			return AuthorMiddleRsc.PROFILE_RELATIVE_PATH_DEPO_AUTHOR;
		}
	}

	/// <summary>
	/// LiveRecorder用のProfileViewerクラスです
	/// </summary>
	public class LiveRecorderProfileViewer : AbstractProfileViewer
	{
		/// <summary>
		/// Profileフォルダを取得する
		/// </summary>
		/// <returns>Profileフォルダの相対パス</returns>
		protected override string GetProfileFolderRelativePath()
		{
			// Recorder profiles come from their own folder, so the list shown differs from the
			// authoring screen's.
			return AuthorMiddleRsc.PROFILE_RELATIVE_PATH_LIVE_RECORDER;
		}
	}

	/// <summary>
	/// 画面キャプチャ録画用のProfileViewerクラスです
	/// </summary>
	public class ScreenAudioCaptureProfileViewer : AbstractProfileViewer
	{
		/// <summary>
		/// Profileフォルダを取得する
		/// </summary>
		/// <returns>Profileフォルダの相対パス</returns>
		protected override string GetProfileFolderRelativePath()
		{
			// Screen plus audio capture uses a separate folder from screen-only capture; the audio
			// encoder takes its default from here.
			return AuthorMiddleRsc.PROFILE_RELATIVE_PATH_SCREEN_AUDIO;
		}
	}

	/// <summary>
	/// 画面キャプチャ用のProfileViewerクラスです
	/// </summary>
	public class ScreenCaptureProfileViewer : AbstractProfileViewer
	{
		/// <summary>
		/// Profileフォルダを取得する
		/// </summary>
		/// <returns>Profileフォルダの相対パス</returns>
		protected override string GetProfileFolderRelativePath()
		{
			// The screen-only encoder takes its default profile from this folder.
			return AuthorMiddleRsc.PROFILE_RELATIVE_PATH_SCREEN;
		}
	}
}
