using TalviTec.MediaDEPO.Author;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// XDWページ
    /// </summary>
    public class XdwPage : ImgPage
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        public XdwPage(SyncPageOption pageOption)
            : base(pageOption)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="upperPath"></param>
        public XdwPage(SyncPageOption pageOption, string upperPath)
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
        public XdwPage(int pageId, string title, string text, string note)
            : base(pageId, title, text, note)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        public XdwPage(SyncPageOption pageOption, int pageOrder)
            : base(pageOption, pageOrder)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        /// <param name="upperPath"></param>
        public XdwPage(SyncPageOption pageOption, int pageOrder, string upperPath)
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
            XdwPage clon = new XdwPage(this.GetPageOptionClone(), this.pageOrder);
            // アニメーションカウントはIMGPAGEの汎用クローンが行っている。
            clon.ProjectFolderPath = this.ProjectFolderPath;

            return clon;
        }

        /// <summary>
        /// PageTypeの情報を強制的に変更する
        /// XDYは本来ならIMGかXDW固定。でもそうじゃなかったら強制的にXDWにする
        /// </summary>
        protected override void ForceMeToSetPageType()
        {
            // IMG counts as valid because it is the restricted form set by
            // LimitsImageDeliveryType; any other type becomes XDW, so a restricted page keeps its
            // IMG type here.
            if (SlidePageType.XDW != this.PageType && SlidePageType.IMG != this.PageType)
            {
                this.pageOption.PageTypeId = (int)SlidePageType.XDW;
            }
         }

        /// <summary>
        /// 画像配信タイプを制限するよう指示する
        /// 指定された場合は制限を行う処理に変更。
        /// </summary>
        /// <param name="limitsImageDeliveryType">画像配信タイプの制限を行うならtrue。</param>
        internal override protected void LimitsImageDeliveryType(bool limitsImageDeliveryType)
        {
            // This is a two-state switch: true always gives IMG and false always gives XDW,
            // whatever the type was before. Releasing never restores any type other than XDW.
            if (limitsImageDeliveryType)
            {
                // 制限状態へ。
                this.pageOption.PageTypeId = (int)SlidePageType.IMG;
            }
            else
            {
                // 解除状態へ。
                this.pageOption.PageTypeId = (int)SlidePageType.XDW;
            }
        }
    }
}
