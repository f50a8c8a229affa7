using System.Diagnostics.CodeAnalysis;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// 表示用動画のビットレートの種類を表します。
	/// </summary>
	public enum BandWidthType
	{
		/// <summary>高</summary>
		Broad	= 0,
		/// <summary>中</summary>
		Middle	= 1,
		/// <summary>低</summary>
		Narrow	= 2,
	}
}
