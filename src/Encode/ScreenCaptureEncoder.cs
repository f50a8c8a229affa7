using TalviTec.MediaDEPO.Author.DafConvert.MediaFoundation.Common;

namespace TalviTec.MediaDEPO.Author.Encode
{
	/// <summary>
	/// 画面と音声をキャプチャするエンコーダです
	/// </summary>
	public class ScreenAudioCaptureEncoder : AbstractScreenCaptureEncoder
	{
		/// <summary>
		/// 既定のプロファイルでエンコーダを生成する
		/// </summary>
		/// <param name="audioDeviceName">オーディオデバイス名</param>
		/// <param name="outputFile">出力ファイル</param>
		public ScreenAudioCaptureEncoder(string audioDeviceName, string outputFile)
		{
			try
			{
				SetAudioInput(audioDeviceName);
				SetProfile(GetProfilePath());
				SetFile(outputFile);
			}
			catch
			{
				// A failure part way through setup releases what was already set before
				// rethrowing, so no half-built encoder remains.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// 指定したプロファイルでエンコーダを生成する
		/// </summary>
		/// <param name="audioDeviceName">オーディオデバイス名</param>
		/// <param name="outputFile">出力ファイル</param>
		/// <param name="profilePath">プロファイルパス</param>
		public ScreenAudioCaptureEncoder(string audioDeviceName, string outputFile, string profilePath)
		{
			try
			{
				SetAudioInput(audioDeviceName);
				SetProfile(profilePath);
				SetFile(outputFile);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// 既定のプロファイルパスを取得する
		/// </summary>
		/// <returns>プロファイルパス</returns>
		private string GetProfilePath()
		{
			IProfileViewer viewer = new ScreenAudioCaptureProfileViewer();
			// The first entry after the name sort is the default; an empty profile folder throws
			// IndexOutOfRangeException.
			return viewer.GetProfileList()[0].FilePath;
		}
	}

	/// <summary>
	/// 画面をキャプチャするエンコーダです
	/// </summary>
	public class ScreenCaptureEncoder : AbstractScreenCaptureEncoder
	{
		/// <summary>
		/// 既定のプロファイルでエンコーダを生成する
		/// </summary>
		/// <param name="outputFile">出力ファイル</param>
		public ScreenCaptureEncoder(string outputFile)
		{
			try
			{
				// COM and the capture handler are set up before the first video capture device is
				// chosen; with no device the index access throws and the catch disposes.
				CaptureHandler.CoInitialize(System.IntPtr.Zero);
				CaptureHandler.Init();
				DeviceHandler.SetDevice(DeviceHandler.GetCaptureDeviceList(DeviceType.Video)[0]);
				SetProfile(GetProfilePath());
				SetFile(outputFile);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// 指定したプロファイルでエンコーダを生成する
		/// </summary>
		/// <param name="outputFile">出力ファイル</param>
		/// <param name="profilePath">プロファイルパス</param>
		public ScreenCaptureEncoder(string outputFile, string profilePath)
		{
			try
			{
				// The same COM, handler and device steps as the default-profile constructor.
				CaptureHandler.CoInitialize(System.IntPtr.Zero);
				CaptureHandler.Init();
				DeviceHandler.SetDevice(DeviceHandler.GetCaptureDeviceList(DeviceType.Video)[0]);
				SetProfile(profilePath);
				SetFile(outputFile);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// 既定のプロファイルパスを取得する
		/// </summary>
		/// <returns>プロファイルパス</returns>
		private string GetProfilePath()
		{
			IProfileViewer viewer = new ScreenCaptureProfileViewer();
			return viewer.GetProfileList()[0].FilePath;
		}
	}
}
