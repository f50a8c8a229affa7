/*
 * Turns a URL into a slide: builds a SyncSlide holding one UrlPage whose title, text, note and URL
 * are all the given URL, and returns it without touching any project state.
 */
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// Url追加クラス
    /// </summary>
    public class UrlImporter : ISlideImporter
    {
        #region ISlideImporter メンバ

        /// <summary>
        /// スライド追加処理
        /// </summary>
        /// <param name="syncSlide"></param>
        /// <param name="maxCount"></param>
        /// <returns></returns>
        public ISyncSlide Import(ISyncSlide syncSlide, int maxCount)
        {
            // Both counters are fixed at 1, so the result always has slide ID 1 and a single page
            // numbered 1. maxCount is not consulted.
            int slideNo = 1;

            int pageNo = 1;

            //syncslide objectをつくる
            SyncSlideOption option = new SyncSlideOption();

            option.SlideId = slideNo;
            option.CanDownload = false;
            option.PageCount = slideNo;
            option.SlideTypeId = 3;
            option.Title = syncSlide.Title;
            option.URL = syncSlide.Url;

            SyncSlide addSlide = new SyncSlide(option);

            SyncPageOption pageOption = new SyncPageOption();

            pageOption.PageId = pageNo;
            pageOption.CanDisplay = true;
            // Width and height stay 0, and both thumbnail URLs are empty strings.
            pageOption.Height = 0;
            pageOption.LargeThumbnailURL = "";
            pageOption.Note = syncSlide.Url;
            pageOption.PageNumber = pageNo;
            pageOption.PageTypeId = 3;
            pageOption.RefernceSlideId = 1;
            pageOption.SmallThumbnailURL = "";
            pageOption.Text = syncSlide.Url;
            pageOption.Title = syncSlide.Url;
            pageOption.URL = syncSlide.Url;
            pageOption.Width = 0;                        

            //UrlPageオブジェクトを生成する
            ISyncPage addPage = new UrlPage(pageOption, pageNo);
            // The page is registered under its PageNumber, 1, matching the PageCount set on the
            // slide option.
            addSlide.AddSyncPage(pageOption.PageNumber, addPage);

            return addSlide;
        }

        #endregion
    }
}
