/*
 * Holds a material's metadata as five text fields and thirteen user fields: two integers, eight
 * strings and three dates. It converts these to and from a metaData XML element. ToXml writes the
 * fields in a fixed order, naming the user fields user1 to user13 by their position. Parse reads
 * each element by its path and leaves a field null when its element is missing, so unset fields
 * stay null after a round trip.
 */
using System;
using System.Text;
using System.Xml;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 素材のメタデータ(タイトル、作成者、著作権、概要、キーワード、ユーザー定義項目)です。
    /// </summary>
    [Serializable]
    public class MetaDataItem : IXmlString
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Copyright { get; set; }
        public string Description { get; set; }
        public string Keywords { get; set; }
        public int? User1 { get; set; }
        public int? User2 { get; set; }
        public string User3 { get; set; }
        public string User4 { get; set; }
        public string User5 { get; set; }
        public string User6 { get; set; }
        public string User7 { get; set; }
        public string User8 { get; set; }
        public string User9 { get; set; }
        public string User10 { get; set; }
        public DateTime? User11 { get; set; }
        public DateTime? User12 { get; set; }
        public DateTime? User13 { get; set; }

        /// <summary>
        /// メタデータをXML文字列に変換します。nullの項目は書き出しません。
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xw = XmlOption.CreateWriter(sb))
            {
                xw.WriteStartElement("metaData");
                XmlOption.Write(xw, "title", Title);
                XmlOption.Write(xw, "author", Author);
                XmlOption.Write(xw, "copyright", Copyright);
                XmlOption.Write(xw, "description", Description);
                XmlOption.Write(xw, "keywords", Keywords);
                // Boxing a null int? or DateTime? gives a null object, so unset nullable fields
                // reach Write as null, just like unset strings.
                object[] users = { User1, User2, User3, User4, User5, User6, User7, User8, User9, User10, User11, User12, User13 };
                for (int i = 0; i < users.Length; i++)
                {
                    // The element name comes from the array position, so the array order must
                    // match User1 to User13. For example, index 10 is User11 and is written as
                    // user11.
                    XmlOption.Write(xw, "user" + (i + 1), users[i]);
                }
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// XML文字列を解析します。要素のない項目はnullになります。
        /// </summary>
        public void Parse(string xml)
        {
            XmlUtility xu = new XmlUtility(xml);
            Title = xu.GetInnerText("/metaData/title");
            Author = xu.GetInnerText("/metaData/author");
            Copyright = xu.GetInnerText("/metaData/copyright");
            Description = xu.GetInnerText("/metaData/description");
            Keywords = xu.GetInnerText("/metaData/keywords");
            string user1 = xu.GetInnerText("/metaData/user1");
            string user2 = xu.GetInnerText("/metaData/user2");
            // A present element is passed to XmlOption.ToInt with 0 as its fallback; only an
            // absent element gives null.
            User1 = user1 == null ? (int?)null : XmlOption.ToInt(user1, 0);
            User2 = user2 == null ? (int?)null : XmlOption.ToInt(user2, 0);
            User3 = xu.GetInnerText("/metaData/user3");
            User4 = xu.GetInnerText("/metaData/user4");
            User5 = xu.GetInnerText("/metaData/user5");
            User6 = xu.GetInnerText("/metaData/user6");
            User7 = xu.GetInnerText("/metaData/user7");
            User8 = xu.GetInnerText("/metaData/user8");
            User9 = xu.GetInnerText("/metaData/user9");
            User10 = xu.GetInnerText("/metaData/user10");
            // ToDate's nullable result is assigned directly, with no fallback as in MdMaterial.
            User11 = XmlOption.ToDate(xu.GetInnerText("/metaData/user11"));
            User12 = XmlOption.ToDate(xu.GetInnerText("/metaData/user12"));
            User13 = XmlOption.ToDate(xu.GetInnerText("/metaData/user13"));
        }
    }
}
