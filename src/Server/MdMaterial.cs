/*
 * Holds a material's fields and its source list, and converts them to and from XML through the
 * IXmlString methods. ToXml writes a material element with fixed child elements. When Sources is
 * not null, it also writes one source element per source, with the extra data as data elements
 * that carry a key attribute. Parse reads the same layout back through XmlUtility and parses each
 * source fragment on its own. Fields that are missing from the XML fall back to 0 or to
 * default(DateTime). Extra data loses its original type: numeric text comes back as an Int32 and
 * anything else as a string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 素材(動画素材、ドキュメント素材)の情報と、そのソースの一覧です。
    /// </summary>
    public class MdMaterial : IXmlString
    {
        public int MaterialType { get; set; }
        public int OptionFlag { get; set; }
        public long DataSize { get; set; }
        public DateTime ModifiedDateTime { get; set; }
        public MdSource[] Sources { get; set; }

        /// <summary>
        /// 素材情報をXML文字列に変換します。
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xw = XmlOption.CreateWriter(sb))
            {
                xw.WriteStartElement("material");
                XmlOption.Write(xw, "materialType", MaterialType);
                XmlOption.Write(xw, "optionFlag", OptionFlag);
                XmlOption.Write(xw, "dataSize", DataSize);
                XmlOption.Write(xw, "modifiedDateTime", ModifiedDateTime);
                // A null Sources writes no sources element, while an empty array writes an empty
                // one; Parse keeps that difference.
                if (Sources != null)
                {
                    xw.WriteStartElement("sources");
                    foreach (MdSource source in Sources)
                    {
                        xw.WriteStartElement("source");
                        XmlOption.Write(xw, "sourceId", source.SourceId);
                        XmlOption.Write(xw, "title", source.Title);
                        XmlOption.Write(xw, "description", source.Description);
                        XmlOption.Write(xw, "mimeType", source.MimeType);
                        XmlOption.Write(xw, "url", source.URL);
                        XmlOption.Write(xw, "typeId", source.TypeId);
                        foreach (string key in source.DataKeys)
                        {
                            xw.WriteStartElement("data");
                            xw.WriteAttributeString("key", key);
                            // Values are written in the invariant culture so Parse can read
                            // numbers back whatever the current culture is.
                            xw.WriteString(Convert.ToString(source.GetData(key), CultureInfo.InvariantCulture));
                            xw.WriteEndElement();
                        }
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// 素材情報のXML文字列を解析します。要素のない項目は既定値のままです。
        /// </summary>
        public void Parse(string xml)
        {
            XmlUtility xu = new XmlUtility(xml);
            MaterialType = XmlOption.ToInt(xu.GetInnerText("/material/materialType"), 0);
            OptionFlag = XmlOption.ToInt(xu.GetInnerText("/material/optionFlag"), 0);
            DataSize = XmlOption.ToLong(xu.GetInnerText("/material/dataSize"), 0);
            // When ToDate returns null, the property gets default(DateTime) instead, because this
            // property is not nullable.
            ModifiedDateTime = XmlOption.ToDate(xu.GetInnerText("/material/modifiedDateTime")) ?? default(DateTime);
            string[] sources = xu.GetOuterXmlArray("/material/sources/source");
            if (sources == null)
            {
                // With no source elements, an empty <sources/> gives "" rather than null, so
                // Sources becomes an empty array. If there is no sources element at all, Sources
                // is null.
                Sources = xu.GetInnerText("/material/sources") == null ? null : new MdSource[0];
                return;
            }
            List<MdSource> list = new List<MdSource>();
            foreach (string sourceXml in sources)
            {
                // Each source fragment is parsed again on its own, so the XPaths below start at
                // /source.
                XmlUtility su = new XmlUtility(sourceXml);
                MdSource source = new MdSource();
                source.SourceId = XmlOption.ToInt(su.GetInnerText("/source/sourceId"), 0);
                source.Title = su.GetInnerText("/source/title");
                source.Description = su.GetInnerText("/source/description");
                source.MimeType = su.GetInnerText("/source/mimeType");
                source.URL = su.GetInnerText("/source/url");
                source.TypeId = XmlOption.ToInt(su.GetInnerText("/source/typeId"), 0);
                // 付加データは数値なら Int32 として戻す(帯域などは列挙値として読まれる)
                foreach (string dataXml in su.GetOuterXmlArray("/source/data") ?? new string[0])
                {
                    XmlUtility du = new XmlUtility(dataXml);
                    string key = du.GetInnerText("/data/@key");
                    string text = du.GetInnerText("/data");
                    int number;
                    // For example, "42" becomes the int 42, while "3.5" or a number outside the
                    // Int32 range stays a string.
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        source.SetData(key, number);
                    }
                    else
                    {
                        source.SetData(key, text);
                    }
                }
                list.Add(source);
            }
            Sources = list.ToArray();
        }
    }
}
