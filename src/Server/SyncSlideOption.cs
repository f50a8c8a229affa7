/*
 * Plain data for one synchronized slide, written by SyncOption.ToXml as a slide element; pages
 * refer back to it through its SlideId.
 */
namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 同期スライドの情報です。
    /// </summary>
    public class SyncSlideOption
    {
        public int SlideId { get; set; }
        public int SlideTypeId { get; set; }
        public int PageCount { get; set; }
        public bool CanDownload { get; set; }
        public string Title { get; set; }
        public string URL { get; set; }
    }
}
