/*
 * Bundles a source file's SourceData and optional NarrationData with its list of ValidateTimeInfo
 * spans, and scans that list for the latest end time, the highest InfoId, or the span with a given
 * InfoId.
 */
using System.Collections.Generic;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// ソース追加情報
	/// </summary>
	public class SourceInfo
	{
		/// <summary>
		/// Both start non-null, but the setters accept null; the query methods below iterate the
		/// list directly, so it must be non-null when they run.
		/// </summary>
		private SourceData sourceData = new SourceData();
		private List<ValidateTimeInfo> validateTimeInfoList = new List<ValidateTimeInfo>();

		#region プロパティ

		/// <summary>
		/// ソースデータ
		/// </summary>
        public SourceData SourceData
        {
            get { return sourceData; }
            set { sourceData = value; }
        }

        /// <summary>
        /// ナレーションデータ
        /// </summary>
        public NarrationData NarrationData
        {
            get;
            set;
        }

        /// <summary>
		/// 時間情報
		/// </summary>
        public List<ValidateTimeInfo> ValidateTimeInfoList
        {
            get { return validateTimeInfoList; }
            set { validateTimeInfoList = value; }
        }

		/// <summary>
		/// 最終Index取得
		/// </summary>
		/// <returns></returns>
		public long GetMaxValidateEndTime()
		{
			// Starting at 0 makes an empty list return 0; ends 3000, 8000, 5000 give 8000.
			long maxTime = 0;
			foreach(ValidateTimeInfo info in validateTimeInfoList)
			{
				if (maxTime < info.EndTime)
				{
					maxTime = info.EndTime;
				}
			}
			return maxTime;

		}

        /// <summary>
        /// 最終InfoId取得
        /// </summary>
        /// <returns></returns>
        public int GetMaxInfoId()
        {
            // Same scan for InfoId: ids 3, 7, 5 give 7; an empty list gives 0.
            int maxIndex = 0;
            foreach (ValidateTimeInfo info in validateTimeInfoList)
            {
                if (maxIndex < info.InfoId)
                {
                    maxIndex = info.InfoId;
                }
            }
            return maxIndex;
        }

        /// <summary>
        /// 指定したInfoIdのValidateTimeInfoを取得する
        /// </summary>
        /// <param name="infoId"></param>
        /// <returns></returns>
        public ValidateTimeInfo GetValidateTimeInfo(int infoId)
        {
            foreach (ValidateTimeInfo validateTimeInfo in validateTimeInfoList)
            {
                // The first match in list order wins; a copy is returned, so edits by the caller
                // leave the stored span unchanged; null means no match.
                if (validateTimeInfo.InfoId == infoId) 
                    return validateTimeInfo.Clone();
            }
            return null;
        }

		#endregion
	}
}
