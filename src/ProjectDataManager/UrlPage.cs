using TalviTec.MediaDEPO.Author;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// URLページ。
    /// </summary>
    public class UrlPage : SyncPage
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        public UrlPage(SyncPageOption pageOption)
            : base(pageOption)
        {
            // The type is overwritten with URL whatever the incoming option carried, so a URL page
            // built from an option always reports URL.
            this.pageOption.PageTypeId = (int)SlidePageType.URL;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="note"></param>
        /// <param name="url"></param>
        public UrlPage(int pageId, string title, string text, string note, string url)
            : base(pageId, title, text, note)
        {
            // The URL is stored as given, with no check, so null or empty values pass through.
            this.pageOption.URL = url;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        public UrlPage(SyncPageOption pageOption, int pageOrder)
            : base(pageOption, pageOrder)
        {
        }

        /// <summary>
        /// PageTypeの情報を強制的に変更する
        /// URLページなので、URL固定。
        /// </summary>
        protected override void ForceMeToSetPageType()
        {
            // A URL page has no image-delivery form, so unlike the image-based pages there is no
            // IMG alternative and the type is always reset to URL.
            this.pageOption.PageTypeId = (int)SlidePageType.URL;
        }

        /// <summary>
        /// ページ情報をクローンして返す。
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The (option, order) constructor does not reassign the type, so the clone keeps the
            // type carried by the option.
            return new UrlPage(this.GetPageOptionClone(), this.pageOrder);
        }

        /// <summary>
        /// 画像配信タイプを制限するよう指示する
        /// 指定された場合は制限を行う処理に変更。
        /// </summary>
        /// <param name="limitsImageDeliveryType">画像配信タイプの制限を行うならtrue。</param>
        internal override protected void LimitsImageDeliveryType(bool limitsImageDeliveryType)
        {
            // URLに、画像配信タイプの制限・解除は存在しない。
            // 何もしない
        }

        /// <summary>
        /// URLを変更する。
        /// </summary>
        /// <param name="url"></param>
        internal protected void SetPageUrl(string url)
        {
            // Only the URL changes; the page type is left as it is.
            this.pageOption.URL = url;
        }
    }
}
