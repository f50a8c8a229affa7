using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// AudioLayer用音声データ
	/// </summary>
	[Serializable]
	public class AudioSrc
	{
		#region private変数
		/// <summary>
		/// ファイルフルパス
		/// </summary>
		private string _filePath;
		/// <summary>
		/// プロジェクト開始時刻(ms)
		/// </summary>
		private long _startTime;
		/// <summary>
		/// プロジェクト終了時刻(ms)
		/// </summary>
		private long _endTime;
		/// <summary>
		/// ソース読み込み時刻(ms)
		/// </summary>
		private long _sourceStartTime;
		/// <summary>
		/// ナレーションフラグ
		/// </summary>
		private bool _isNarration;
		#endregion
		#region constructor
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AudioSrc()
		{
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <param name="info">プロジェクト時刻情報</param>
		public AudioSrc(string path, ValidateTimeInfo info)
		{
			// Unlike the video constructor, this one takes no source data and keeps no file
			// length, and IsNarration stays false until it is set.
			FilePath = path;
			StartTime = info.StartTime;
			EndTime = info.EndTime;
			SourceStartTime = info.SourceStartTime;
		}
		#endregion

		#region プロパティ
		/// <summary>
		/// ファイルの場所
		/// </summary>
		public string FilePath
		{
			get { return _filePath; }
			set { _filePath = value; }
		}
		/// <summary>
		/// プロジェクト開始時刻(ms)
		/// </summary>
		public long StartTime
		{
			get { return _startTime; }
			set { _startTime = value; }
		}
		/// <summary>
		/// プロジェクト終了時刻(ms)
		/// </summary>
		public long EndTime
		{
			get { return _endTime; }
			set { _endTime = value; }
		}
		/// <summary>
		/// ソース読み込み初期時刻(ms)
		/// </summary>
		public long SourceStartTime
		{
			get { return _sourceStartTime; }
			set { _sourceStartTime = value; }
		}
		/// <summary>
		/// プロジェクト上の音声データ長
		/// </summary>
		public long Duration
		{
			get { return _endTime - _startTime; }
		}
		/// <summary>
		/// ナレーションであるか
		/// </summary>
		public bool IsNarration { get { return _isNarration; } set { _isNarration = value; } }
		/// <summary>
		/// プロジェクト開始時刻情報であるか
		/// </summary>
		/// <param name="startTime">開始時刻</param>
		/// <returns>TrueまたはFalse</returns>
		public bool IsTermStartTime(long startTime)
		{
			// Half-open range [StartTime, EndTime), so a start at one clip's EndTime matches only
			// the clip that begins there.
			return StartTime <= startTime && startTime < EndTime;
		}
		/// <summary>
		/// プロジェクト終了時刻情報であるか
		/// </summary>
		/// <param name="endTime">終了時刻</param>
		/// <returns>TrueまたはFalse</returns>
		public bool IsTermEndTime(long endTime)
		{
			// Range (StartTime, EndTime], so an end at one clip's StartTime matches only the clip
			// that ends there.
			return StartTime < endTime && !(endTime > EndTime);
		}
		#endregion
	}
}
