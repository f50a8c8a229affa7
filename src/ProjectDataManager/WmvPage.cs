using TalviTec.MediaDEPO.Author;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// WMVページ
    /// </summary>
    public class WmvPage : ImgPage
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        public WmvPage(SyncPageOption pageOption)
            : base(pageOption)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="upperPath"></param>
        public WmvPage(SyncPageOption pageOption, string upperPath)
            : base(pageOption, upperPath)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="note"></param>
        public WmvPage(int pageId, string title, string text, string note)
            : base(pageId, title, text, note)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        public WmvPage(SyncPageOption pageOption, int pageOrder)
            : base(pageOption, pageOrder)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        /// <param name="upperPath"></param>
        public WmvPage(SyncPageOption pageOption, int pageOrder, string upperPath)
            : base(pageOption, pageOrder, upperPath)
        {
        }

        /// <summary>
        /// ページ情報をクローンして返す。
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The (option, order) constructor takes no folder path, so the project folder path is
            // copied after construction.
            WmvPage clon = new WmvPage(this.GetPageOptionClone(), this.pageOrder);
            // アニメーションカウントはIMGPAGEの汎用クローンが行っている。
            clon.ProjectFolderPath = this.ProjectFolderPath;

            return clon;
        }

        /// <summary>
        /// PageTypeの情報を強制的に変更する
        /// WMVは本来ならIMGかWMV固定。でもそうじゃなかったら強制的にWMVにする
        /// </summary>
        protected override void ForceMeToSetPageType()
        {
            // IMG counts as valid because it is the restricted form set by
            // LimitsImageDeliveryType; any other type becomes WMV, so a restricted page keeps its
            // IMG type here.
            if (SlidePageType.WMV != this.PageType && SlidePageType.IMG != this.PageType)
            {
                this.pageOption.PageTypeId = (int)SlidePageType.WMV;
            }
         }

        /// <summary>
        /// 画像配信タイプを制限するよう指示する
        /// 指定された場合は制限を行う処理に変更。
        /// </summary>
        /// <param name="limitsImageDeliveryType">画像配信タイプの制限を行うならtrue。</param>
        internal override protected void LimitsImageDeliveryType(bool limitsImageDeliveryType)
        {
            // This is a two-state switch: true always gives IMG and false always gives WMV,
            // whatever the type was before. Releasing never restores any type other than WMV.
            if (limitsImageDeliveryType)
            {
                // 制限状態へ。
                this.pageOption.PageTypeId = (int)SlidePageType.IMG;
            }
            else
            {
                // 解除状態へ。
                this.pageOption.PageTypeId = (int)SlidePageType.WMV;
            }
        }
    }
}
