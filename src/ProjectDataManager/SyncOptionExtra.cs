/*
 * Holds per-page extra settings (page id, animation count, page order) and turns them into XML
 * shaped as sync/pages/page and back again. ToXml builds the text with XmlDocument, and Parse
 * rebuilds the array from text through XmlUtility. Init resets the array to empty, and it runs at
 * construction, at the start of every Parse and after any parse error. Because of this, a failed
 * Parse leaves an empty array and never a partly filled one.
 */
using System;
using System.IO;
using System.Xml;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// 同期システムのオプション
    /// IXmlStringを継承しているので、XML化をサポートしている。
    /// 独自タグを持つのでExtraと命名してある。
    /// </summary>
    public class SyncOptionExtra : IXmlString
    {
        /// <summary>
        /// ページ
        /// </summary>
        private SyncPageExtra[] _pageExtras;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public SyncOptionExtra()
        {
            // 初期化を行う
            this.Init();
        }

        #region プロパティ

        /// <summary>
        /// ページ
        /// </summary>
        public SyncPageExtra[] PageExtras
        {
            get
            {
                return this._pageExtras;
            }
            set
            {
                // The array is stored as given, not copied, so changes the caller makes to its
                // elements later are seen by ToXml.
                this._pageExtras = value;
            }
        }
        #endregion

        #region IXmlString メンバ

        /// <summary>
        /// XML形式を返す
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            string buf = null;
            StringWriter strWriter = new StringWriter();
            XmlDocument doc = new XmlDocument();

            try
            {
                // Creating the root with the document as parent makes "sync" the document element,
                // and "pages" hangs below it.
                XmlElement syncTagElement = this.AddChild(doc, doc, "sync");
                XmlElement pagesTagElement = this.AddChild(doc, syncTagElement, "pages");

                // One page element is written per array entry, in array order. An empty array
                // yields an empty pages element.
                for (int i = 0; i < this.PageExtras.Length; i++)
                {
                    // 自分用タグをいれる
                    XmlElement eleme1_1 = this.AddChild(doc, pagesTagElement, "page");
                    // AddChild writes each value's ToString text, so an id of 12 becomes the text
                    // "12".
                    this.AddChild(doc, eleme1_1, "pageId", this.PageExtras[i].PageId);

                    // IMG配信アニメーションの情報
                    this.AddChild(doc, eleme1_1, "animationCount", this.PageExtras[i].AnimationCount);

                    // PageTypeでの順番の情報
                    this.AddChild(doc, eleme1_1, "pageOrder", this.PageExtras[i].PageOrder);
                }

                doc.Save(strWriter);
                buf = strWriter.ToString();
            }
            finally
            {
                if (strWriter != null)
                {
                    // Closing happens in finally, so the writer is released even if building or
                    // saving the XML throws.
                    strWriter.Close();
                }
            }

            return (buf);
        }

        /// <summary>
        /// XML形式から情報をセットする。
        /// </summary>
        /// <param name="xml"></param>
        public void Parse(string xml)
        {
            // Resetting first means nothing from an earlier Parse or assignment survives the call.
            Init();

            try
            {
                XmlUtility xu = new XmlUtility(xml);

                // まずはページ解析
                string[] xmlPageList = xu.GetOuterXmlArray("/sync/pages/page");

                // When GetOuterXmlArray returns null, PageExtras stays the empty array set by
                // Init.
                if (xmlPageList != null)
                {
                    // 存在するページの数だけ配列を作成。
                    this.PageExtras = new SyncPageExtra[xmlPageList.Length];

                    for (int i = 0; i < xmlPageList.Length; i++)
                    {
                        // A field missing from the XML keeps whatever value a new SyncPageExtra
                        // starts with.
                        SyncPageExtra extra = new SyncPageExtra();
                        // Each page's outer XML is loaded on its own, which is why the paths below
                        // are rooted at /page.
                        XmlUtility xuPageList = new XmlUtility(xmlPageList[i]);

                        string tmpPageId = xuPageList.GetInnerText("/page/pageId");

                        string tmpAnimationCount = xuPageList.GetInnerText("/page/animationCount");

                        string tmpPageOrder = xuPageList.GetInnerText("/page/pageOrder");

                        // 下記、すべてがnullでなければ上書きする。
                        if (tmpPageId != null)
                        {
                            // Non-numeric text such as "abc" makes int.Parse throw. The catch
                            // below then calls Init, which drops every page, not only the bad one.
                            extra.PageId = int.Parse(tmpPageId);
                        }

                        if (tmpAnimationCount != null)
                        {
                            extra.AnimationCount = int.Parse(tmpAnimationCount);
                        }

                        if (tmpPageOrder != null)
                        {
                            extra.PageOrder = int.Parse(tmpPageOrder);
                        }

                        // 格納
                        this.PageExtras[i] = extra;
                    }
                }
            }
            catch (Exception)
            {
                // なにかエラーがあったらルールを初期化しておく
                Init();
            }
        }

        #endregion

        #region 内部メソッド

        /// <summary>
        /// 初期化を行う
        /// </summary>
        private void Init()
        {
            // An empty array rather than null lets ToXml loop zero times instead of failing on a
            // fresh object.
            this._pageExtras = new SyncPageExtra[0];
        }

        /// <summary>
        /// 子供を追加する
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private XmlElement AddChild(XmlDocument doc, XmlNode parent, string nodeName)
        {
            // An empty string is not null, so the overload below always creates the element, which
            // suits container elements with no text.
            return AddChild(doc, parent, nodeName, string.Empty);
        }

        /// <summary>
        /// 子供を追加する
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <param name="nodeName"></param>
        /// <param name="innerText"></param>
        /// <returns></returns>
        private XmlElement AddChild(XmlDocument doc, XmlNode parent, string nodeName, object innerText)
        {
            XmlElement element = null;
            // With null text no element is created or appended, and the caller gets null back.
            if (innerText != null)
            {
                element = doc.CreateElement(nodeName);
                // Setting InnerText escapes markup characters, so the value is stored as text
                // rather than parsed as XML.
                element.InnerText = innerText.ToString();
                parent.AppendChild(element);
            }

            return (element);
        }

        #endregion
    }
}
