using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// VideoLayer用動画データ
	/// </summary>
	[Serializable]
	public class VideoSrc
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
		/// 読み込み元動画ファイルの時間
		/// </summary>
		private long _originalDuration;
		#endregion
		#region constructor
		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public VideoSrc()
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <param name="info">プロジェクト時刻情報</param>
		/// <param name="source">ソース読み込み時刻情報</param>
		public VideoSrc(string path, ValidateTimeInfo info, SourceData source)
		{
			FilePath = path;
			// Only the times are copied from info; later changes to info do not reach this object.
			StartTime = info.StartTime;
			EndTime = info.EndTime;
			SourceStartTime = info.SourceStartTime;
			// OriginalDuration is the length of the whole source file, while Duration is only the
			// length on the project timeline.
			OriginalDuration = source.Duration;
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
		/// 読み込み元動画ファイルの時間
		/// </summary>
		public long OriginalDuration
		{
			get { return _originalDuration; }
			set { _originalDuration = value; }
		}

		/// <summary>
		/// プロジェクト上の動画データ長
		/// </summary>
		public long Duration
		{
			get { return _endTime - _startTime; }
		}
        /// <summary>
        /// プロジェクト開始時刻情報であるか
        /// </summary>
        /// <param name="startTime">開始時刻</param>
        /// <returns>TrueまたはFalse</returns>
        public bool IsTermStartTime(long startTime)
        {
            // Half-open range [StartTime, EndTime): a start equal to EndTime belongs to the next
            // clip, not this one. For a clip from 1000 to 3000, 1000 is inside and 3000 is not.
            return StartTime <= startTime && startTime < EndTime;
        }
        /// <summary>
        /// プロジェクト終了時刻情報であるか
        /// </summary>
        /// <param name="endTime">終了時刻</param>
        /// <returns>TrueまたはFalse</returns>
        public bool IsTermEndTime(long endTime)
        {
            // Range (StartTime, EndTime]: an end equal to StartTime is excluded and an end equal
            // to EndTime is included, which mirrors IsTermStartTime. For a clip from 1000 to 3000,
            // 3000 is inside and 1000 is not.
            return StartTime < endTime && !(endTime > EndTime);
        }
		#endregion
	}
}
