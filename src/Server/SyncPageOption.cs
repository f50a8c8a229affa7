/*
 * Plain data for one page of a synchronized slide: ids, page number, size, display flag, texts and
 * URLs. SyncOption.ToXml writes each property as a child element and skips null strings.
 */
namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 同期スライドのページの情報です。
    /// </summary>
    public class SyncPageOption
    {
        public int PageId { get; set; }
        public int PageTypeId { get; set; }
        public int PageNumber { get; set; }
        /// <summary>ページが属するスライドのID</summary>
        public int RefernceSlideId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool CanDisplay { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Note { get; set; }
        public string LargeThumbnailURL { get; set; }
        public string SmallThumbnailURL { get; set; }
        public string URL { get; set; }
    }
}
