/*
 * Holds synchronization data as three arrays (slides, pages and commands) and writes them as one
 * XML string; reading the string back is left to derived classes through the abstract Parse. ToXml
 * walks the arrays in that fixed order and builds a sync root with slides, pages and commands
 * children, one element per entry. Each field goes through XmlOption.Write, which skips null
 * values, so a missing title or URL leaves out its element. Pages point to slides by
 * RefernceSlideId and commands point to pages by ReferencePageId, but nothing here checks that
 * those ids exist.
 */
using System.Text;
using System.Xml;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 同期データ(スライド、ページ、コマンド)です。解析は派生クラスが行います。
    /// </summary>
    public abstract class SyncOption : IXmlString
    {
        /// <summary>
        /// The arrays start empty, so ToXml writes empty slides, pages and commands elements when
        /// nothing was set. Callers must assign non-null arrays with non-null entries, because
        /// ToXml enumerates them and reads each entry directly.
        /// </summary>
        private SyncSlideOption[] _slides = new SyncSlideOption[0];
        private SyncPageOption[] _pages = new SyncPageOption[0];
        private SyncCommandOption[] _commands = new SyncCommandOption[0];

        public SyncSlideOption[] Slides
        {
            get { return _slides; }
            set { _slides = value; }
        }

        public SyncPageOption[] Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        public SyncCommandOption[] Commands
        {
            get { return _commands; }
            set { _commands = value; }
        }

        /// <summary>
        /// 同期データを /sync/slides/slide、/sync/pages/page、/sync/commands/command の要素に書き出します。
        /// </summary>
        public virtual string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            // The writer comes indented and without an XML declaration. Disposing it at the end of
            // the using block flushes the pending output into sb, so sb is read only after the
            // block.
            using (XmlWriter xw = XmlOption.CreateWriter(sb))
            {
                xw.WriteStartElement("sync");
                xw.WriteStartElement("slides");
                foreach (SyncSlideOption slide in _slides)
                {
                    xw.WriteStartElement("slide");
                    XmlOption.Write(xw, "slideId", slide.SlideId);
                    XmlOption.Write(xw, "typeId", slide.SlideTypeId);
                    XmlOption.Write(xw, "pageCount", slide.PageCount);
                    // Booleans go through Convert.ToString with the invariant culture, so they
                    // appear as True or False.
                    XmlOption.Write(xw, "download", slide.CanDownload);
                    XmlOption.Write(xw, "title", slide.Title);
                    XmlOption.Write(xw, "url", slide.URL);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
                xw.WriteStartElement("pages");
                foreach (SyncPageOption page in _pages)
                {
                    xw.WriteStartElement("page");
                    XmlOption.Write(xw, "pageId", page.PageId);
                    XmlOption.Write(xw, "typeId", page.PageTypeId);
                    XmlOption.Write(xw, "pageNumber", page.PageNumber);
                    // Several element names differ from the property names (typeId, referSlide,
                    // display, and referPage for commands), so a Parse override has to match these
                    // element names, not the property names.
                    XmlOption.Write(xw, "referSlide", page.RefernceSlideId);
                    XmlOption.Write(xw, "width", page.Width);
                    XmlOption.Write(xw, "height", page.Height);
                    XmlOption.Write(xw, "display", page.CanDisplay);
                    XmlOption.Write(xw, "title", page.Title);
                    XmlOption.Write(xw, "text", page.Text);
                    XmlOption.Write(xw, "note", page.Note);
                    XmlOption.Write(xw, "largeThumbnailURL", page.LargeThumbnailURL);
                    XmlOption.Write(xw, "smallThumbnailURL", page.SmallThumbnailURL);
                    XmlOption.Write(xw, "url", page.URL);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
                xw.WriteStartElement("commands");
                foreach (SyncCommandOption command in _commands)
                {
                    xw.WriteStartElement("command");
                    XmlOption.Write(xw, "commandId", command.CommandId);
                    XmlOption.Write(xw, "referPage", command.ReferencePageId);
                    XmlOption.Write(xw, "position", command.Position);
                    XmlOption.Write(xw, "name", command.Name);
                    XmlOption.Write(xw, "argument", command.Argument);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// 同期データのXML文字列を解析します。
        /// </summary>
        public abstract void Parse(string xml);
    }
}
