/*
 * How two built-in modems are used. Gsm1Gsm2 is 3, which equals Gsm1|Gsm2 in bits, though the enum
 * is not marked Flags.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[Settings("Режим  двух встр. модемов")]
	public enum EDuoModemsMode
	{
		[Settings("Нет")]
		[XmlEnum("None")]
		None = 0,

		[Settings("Исп. только GSM1")]
		[XmlEnum("Gsm1")]
		Gsm1 = 1,

		[Settings("Исп. только GSM2")]
		[XmlEnum("Gsm2")]
		Gsm2 = 2,

		[Settings("Исп. GSM1 + GSM2")]
		[XmlEnum("Gsm1Gsm2")]
		Gsm1Gsm2 = 3
	}
}
