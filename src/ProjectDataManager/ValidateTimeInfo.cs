/*
 * Describes one span of a source placed on the project timeline: StartTime and EndTime on the
 * project, SourceStartTime inside the source, with Duration and SourceEndTime derived from them.
 */
namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// 時間情報
	/// </summary>
	public class ValidateTimeInfo
	{
		#region private変数
		long _endTime;
		long _sourceStartTime;
		long _startTime;
		long _updateStartTime;
		#endregion

		#region constructor
		/// <summary>
		/// デフォルトconstructor
		/// </summary>
		public ValidateTimeInfo()
		{
			// Same as the int default; InfoId is the key GetValidateTimeInfo matches on.
			InfoId = 0;
		}
		#endregion

		#region プロパティ

		/// <summary>
		/// 参照ID
		/// </summary>
		public int InfoId
		{
			get;
			set;
		}

		/// <summary>
		/// 開始時間
		/// </summary>
		public long StartTime
		{
			get { return _startTime; }
			set { _startTime = value; }
		}
        /// <summary>
        /// 更新時の開始時間
        /// </summary>
        public long UpdateStartTime
        {
            get { return _updateStartTime; }
            set { _updateStartTime = value; }
        }
        /// <summary>
		/// 終了時間
		/// </summary>
		public long EndTime
		{
			get { return _endTime; }
			set { _endTime = value; }
		}
		/// <summary>
		/// ソース再生時間開始地点
		/// </summary>
		public long SourceStartTime
		{
			get { return _sourceStartTime; }
			set { _sourceStartTime = value; }
		}

        /// <summary>
        /// ソース再生時間終了地点
        /// </summary>
        public long SourceEndTime
        {
            // Project and source advance at the same rate: Start 1000, End 4000, SourceStart 500
            // give Duration 3000 and SourceEndTime 3500; nothing checks that EndTime exceeds
            // StartTime, so a reversed span yields a negative Duration.
            get { return _sourceStartTime + Duration; }
        }

		/// <summary>
		/// 再生時間
		/// </summary>
		public long Duration
		{
			get { return _endTime - _startTime; }
		}

		#endregion

        public ValidateTimeInfo Clone()
       {
           // UpdateStartTime is not copied, so the clone has it at 0.
           return new ValidateTimeInfo
               {
                   InfoId = this.InfoId,
                   StartTime = this.StartTime,
                   EndTime = this.EndTime,
                   SourceStartTime = this.SourceStartTime
               };
       }
	}
}
