/*
 * Keeps a list of time index entries and converts it to and from XML of the form
 * timeIndexes/timeIndex. ToXml writes the entries in array order through XmlOption. Parse rebuilds
 * the whole array from such a string and replaces the old entries only after every item has been
 * read. The array is never null, since it starts empty and the setter turns null into an empty
 * array, so Count and ToXml need no checks.
 */
using System.Text;
using System.Xml;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 目次の一覧です。
    /// </summary>
    public class TimeIndexTableOption : IXmlString
    {
        private TimeIndexOption[] _indexes = new TimeIndexOption[0];

        public TimeIndexOption[] Indexes
        {
            get { return _indexes; }
            set { _indexes = value ?? new TimeIndexOption[0]; }
        }

        /// <summary>
        /// 目次の件数です。
        /// </summary>
        public int Count
        {
            get { return _indexes.Length; }
        }

        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xw = XmlOption.CreateWriter(sb))
            {
                xw.WriteStartElement("timeIndexes");
                foreach (TimeIndexOption index in _indexes)
                {
                    xw.WriteStartElement("timeIndex");
                    XmlOption.Write(xw, "indexId", index.IndexId);
                    XmlOption.Write(xw, "title", index.Title);
                    XmlOption.Write(xw, "description", index.Description);
                    XmlOption.Write(xw, "position", index.Position);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        public void Parse(string xml)
        {
            // A null result from GetOuterXmlArray becomes an empty array, so Parse then clears the
            // list and Count is 0.
            string[] items = new XmlUtility(xml).GetOuterXmlArray("/timeIndexes/timeIndex") ?? new string[0];
            TimeIndexOption[] indexes = new TimeIndexOption[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                XmlUtility xu = new XmlUtility(items[i]);
                indexes[i] = new TimeIndexOption();
                // Null text gives 0 through ToInt and ToLong. Non-numeric text throws, and in that
                // case the previous entries stay, because _indexes is assigned only after the
                // loop.
                indexes[i].IndexId = XmlOption.ToInt(xu.GetInnerText("/timeIndex/indexId"), 0);
                indexes[i].Title = xu.GetInnerText("/timeIndex/title");
                indexes[i].Description = xu.GetInnerText("/timeIndex/description");
                indexes[i].Position = XmlOption.ToLong(xu.GetInnerText("/timeIndex/position"), 0);
            }
            _indexes = indexes;
        }
    }
}
