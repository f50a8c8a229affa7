/*
 * Shared helpers for the server's XML values: one creates the writer, Write emits a single
 * element, and the To methods parse element text back. Both directions use the invariant culture,
 * and dates use the round-trip "o" format with RoundtripKind, so the text reads back the same
 * whatever the machine locale.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 素材データのXMLを読み書きする共通処理です。
    /// </summary>
    internal static class XmlOption
    {
        /// <summary>
        /// XMLを書き出すライターを作成します。
        /// </summary>
        internal static XmlWriter CreateWriter(StringBuilder sb)
        {
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;
            ws.OmitXmlDeclaration = true;
            return XmlWriter.Create(sb, ws);
        }

        /// <summary>
        /// 値がnullでなければ要素を書き出します。
        /// </summary>
        internal static void Write(XmlWriter xw, string name, object value)
        {
            // A null value, such as an unset string, writes no element at all, so a reader finds
            // the element absent rather than empty.
            if (value == null)
            {
                return;
            }
            if (value is DateTime)
            {
                xw.WriteElementString(name, ((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
            }
            else
            {
                xw.WriteElementString(name, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        internal static int ToInt(string text, int defaultValue)
        {
            // Null text gives the default; empty or non-numeric text throws a FormatException from
            // int.Parse.
            return text == null ? defaultValue : int.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static long ToLong(string text, long defaultValue)
        {
            return text == null ? defaultValue : long.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static DateTime? ToDate(string text)
        {
            if (text == null)
            {
                return null;
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
