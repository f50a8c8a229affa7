/*
 * Wraps one parsed XmlDocument and answers XPath queries against it. The document is loaded once
 * in the constructor, and each getter reads from that same tree.
 */
using System.Xml;

namespace TalviTec.MediaDEPO.Framework
{
    /// <summary>
    /// XML文字列からXPathで値を取り出すユーティリティです。
    /// </summary>
    public class XmlUtility
    {
        private XmlDocument _document;

        /// <summary>
        /// XML文字列を読み込みます。整形式でないXMLは例外になります。DTDは解決しません。
        /// </summary>
        public XmlUtility(string xml)
        {
            _document = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the XML is
            // loaded.
            _document.XmlResolver = null;
            _document.LoadXml(xml);
        }

        /// <summary>
        /// XPathに一致する最初のノードの内部テキストを取得します。ノードがなければnullです。
        /// </summary>
        public string GetInnerText(string xpath)
        {
            XmlNode node = _document.SelectSingleNode(xpath);
            // The InnerText of an empty element is "", so null here means only that no node
            // matched.
            return node == null ? null : node.InnerText;
        }

        /// <summary>
        /// XPathに一致するノードの外部XMLを配列で取得します。一致がなければnullです。
        /// </summary>
        public string[] GetOuterXmlArray(string xpath)
        {
            XmlNodeList nodes = _document.SelectNodes(xpath);
            // Returns null rather than an empty array, so callers must check for null; MdMaterial
            // does this with ??.
            if (nodes == null || nodes.Count == 0)
            {
                return null;
            }
            string[] result = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                result[i] = nodes[i].OuterXml;
            }
            return result;
        }
    }
}
