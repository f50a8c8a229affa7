/*
 * Holds the licence expiry date and converts it to and from a small XML document. The root element
 * is licence, with an optional expiredDate child. AuthorLicenceValidator.Confirm calls Deserialize
 * on the decrypted bytes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.Licence
{
	/// <summary>
	/// ライセンスの内容(有効期限)です。復号化したライセンスはXMLで表されます。
	/// </summary>
	public class LicenceInfo : ILicenceInfo
	{
		/// <summary>
		/// 有効期限。nullなら期限はありません。
		/// </summary>
		public DateTime? ExpiredDate { get; set; }

		public void Serialize(Stream stream)
		{
			// Writes UTF-8 without a byte order mark, and with no XML declaration.
			StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			using (XmlWriter xw = XmlWriter.Create(writer, settings))
			{
				xw.WriteStartElement("licence");
				if (ExpiredDate != null)
				{
					// The round-trip format "o" keeps the DateTimeKind, which Deserialize restores
					// with RoundtripKind.
					xw.WriteElementString("expiredDate", ExpiredDate.Value.ToString("o", CultureInfo.InvariantCulture));
				}
				xw.WriteEndElement();
			}
		}

		/// <summary>
		/// ライセンスを読み込みます。ライセンスでなければ例外になります。
		/// </summary>
		public void Deserialize(Stream stream)
		{
			string xml = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
			XmlUtility xu = new XmlUtility(xml);
			// Only a missing root element is rejected. An empty <licence/> gives "" and passes,
			// which leaves ExpiredDate null, meaning no expiry.
			if (xu.GetInnerText("/licence") == null)
			{
				throw new FormatException("not a licence");
			}
			string expiredDate = xu.GetInnerText("/licence/expiredDate");
			ExpiredDate = expiredDate == null
				? (DateTime?)null
				: DateTime.Parse(expiredDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
	}
}
