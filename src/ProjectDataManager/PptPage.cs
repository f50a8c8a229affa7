/*
 * A page kind derived from ImgPage that also implements IPptPage, whose page type can only end up
 * as PPT or IMG. Its constructors forward to the base class, and the animation-count ones set that
 * field after chaining. PPTFramePath builds the path of a numbered frame file next to the page URL
 * inside the project folder. Clone rebuilds a page from a copied option, its order and its
 * animation count, while the two type methods pick between PPT and IMG.
 */
using System.IO;
using TalviTec.MediaDEPO.Author;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// PPTページ
    /// </summary>
    public class PptPage : ImgPage, IPptPage
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        public PptPage(SyncPageOption pageOption)
            : base(pageOption)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="upperPath"></param>
        public PptPage(SyncPageOption pageOption, string upperPath)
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
        public PptPage(int pageId, string title, string text, string note)
            : base(pageId, title, text, note)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        public PptPage(SyncPageOption pageOption, int pageOrder)
            : base(pageOption, pageOrder)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        /// <param name="upperPath"></param>
        public PptPage(SyncPageOption pageOption, int pageOrder, string upperPath)
            : base(pageOption, pageOrder, upperPath)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        /// <param name="animationCount"></param>
        public PptPage(SyncPageOption pageOption, int pageOrder, int animationCount)
            : this(pageOption, pageOrder)
        {
            // The base constructor takes no animation count, so the value is stored after the
            // chained constructor has run.
            this.animationCount = animationCount;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageOption"></param>
        /// <param name="pageOrder"></param>
        /// <param name="animationCount"></param>
        /// <param name="upperPath"></param>
        public PptPage(SyncPageOption pageOption, int pageOrder, int animationCount, string upperPath)
            : this(pageOption, pageOrder, animationCount)
        {
            // The chained constructor never receives upperPath, so the project folder is written
            // afterwards.
            this.projectFolderPath = upperPath;
        }

        #region プロパティ
        /// <summary>
        /// PPTページを構成するフレームファイルのパスを返す。
        /// </summary>
        public string PPTFramePath
        {
            // The path is rebuilt from the current option values on every read, so later changes
            // to PageNumber or URL show up at once.
            get
            {
                // For PageNumber 3 this gives "frame3.htm".
                string fileName = string.Format("frame{0}.htm", pageOption.PageNumber);
                // For URL "slides/slide3.htm" the directory is "slides", so the relative path is
                // "slides" joined with "frame3.htm". A URL without a directory gives an empty
                // directory, which leaves just the file name.
                string relativePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pageOption.URL), fileName);
                // Joined with a project folder of "C:\proj", the result is
                // "C:\proj\slides\frame3.htm".
                return System.IO.Path.Combine(projectFolderPath, relativePath);
            }
        }
        #endregion

        /// <summary>
        /// ページ情報をクローンして返す。
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The option is cloned rather than shared, so later edits on either page do not reach
            // the other. The folder path is copied separately through the property.
            PptPage clon = new PptPage(this.GetPageOptionClone(), this.pageOrder, this.animationCount);
            // アニメーションカウントは今回は個別にいれたのでここではしていない。
            clon.ProjectFolderPath = this.ProjectFolderPath;

            return clon;
        }

        /// <summary>
        /// PageTypeの情報を強制的に変更する
        /// PPTは本来ならIMGかPPT固定。でもそうじゃなかったら強制的にPPTにする
        /// </summary>
        protected override void ForceMeToSetPageType()
        {
            // A page typed IMG keeps IMG, which is the limited delivery state, and a page typed
            // PPT is left alone. Any other type, such as URL, falls to the next line.
            if (SlidePageType.PPT != this.PageType && SlidePageType.IMG != this.PageType)
            {
                this.pageOption.PageTypeId = (int)SlidePageType.PPT;
            }
        }

        /// <summary>
        /// 画像配信タイプを制限するよう指示する
        /// 指定された場合は制限を行う処理に変更。
        /// </summary>
        /// <param name="limitsImageDeliveryType">画像配信タイプの制限を行うならtrue。</param>
        internal override protected void LimitsImageDeliveryType(bool limitsImageDeliveryType)
        {
            // The current type is overwritten either way: true gives IMG, and false brings back
            // PPT even on a page that was never limited.
            if (limitsImageDeliveryType)
            {
                // 制限状態へ。
                this.pageOption.PageTypeId = (int)SlidePageType.IMG;
            }
            else
            {
                // 解除状態へ。
                this.pageOption.PageTypeId = (int)SlidePageType.PPT;
            }
        }
    }
}
