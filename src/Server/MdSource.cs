/*
 * Holds one source's fields plus a string-keyed dictionary of extra data. MdMaterial writes and
 * reads that data as data elements.
 */
using System.Collections.Generic;

namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 素材に含まれるソース(配信ファイル、ドキュメント)の情報です。
    /// </summary>
    public class MdSource
    {
        /// <summary>
        /// Values are stored as object. After an XML round trip through MdMaterial, each value is
        /// either an Int32 or a string.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public int SourceId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string MimeType { get; set; }
        public string URL { get; set; }
        public int TypeId { get; set; }

        /// <summary>
        /// 付加データを取得します。登録されていないキーはnullです。
        /// </summary>
        public object GetData(string key)
        {
            object value;
            // A missing key gives null instead of a KeyNotFoundException. A key stored with a null
            // value also gives null, so the two cases look the same.
            return _data.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// 付加データを設定します。
        /// </summary>
        public void SetData(string key, object value)
        {
            // Indexer assignment adds or overwrites, so setting a key twice keeps the last value.
            _data[key] = value;
        }

        /// <summary>
        /// 付加データのキーの一覧です。
        /// </summary>
        internal IEnumerable<string> DataKeys
        {
            get { return _data.Keys; }
        }
    }
}
