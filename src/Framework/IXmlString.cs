namespace TalviTec.MediaDEPO.Framework
{
    /// <summary>
    /// XML文字列との相互変換ができるオブジェクトのインターフェイスです。
    /// </summary>
    public interface IXmlString
    {
        /// <summary>
        /// オブジェクトをXML文字列に変換します。
        /// </summary>
        string ToXml();

        /// <summary>
        /// XML文字列を解析してオブジェクトに設定します。
        /// </summary>
        void Parse(string xml);
    }
}
