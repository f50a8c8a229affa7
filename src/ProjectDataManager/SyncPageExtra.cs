/*
 * A plain holder for a page's id, animation count and order, all starting at 0.
 */
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	public class SyncPageExtra {
		public SyncPageExtra()
		{
			this.PageId = 0;
			this.AnimationCount = 0;
			this.PageOrder = 0;
		}
		public int PageId { get; set; }
		public int AnimationCount { get; set; }
		public int PageOrder { get; set; }
	}
}
