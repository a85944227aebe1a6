/*
 * Serial line speeds where each member's number equals its bits per second, so casting CBR_9600 to
 * int gives 9600. XmlEnum writes the bare digits, such as "9600", and Settings shows the same
 * text. The values are not sequential, so XmlSerializer rejects an unlisted rate such as 28800
 * when reading XML. The type-level Settings attribute gives the label for the whole setting.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[Settings("Скорость")]
	public enum BaudRate
	{
		[XmlEnum(Name = "110")]
		[Settings("110")]
		CBR_110 = 110,

		[XmlEnum(Name = "300")]
		[Settings("300")]
		CBR_300 = 300,

		[XmlEnum(Name = "600")]
		[Settings("600")]
		CBR_600 = 600,

		[XmlEnum(Name = "1200")]
		[Settings("1200")]
		CBR_1200 = 1200,

		[XmlEnum(Name = "2400")]
		[Settings("2400")]
		CBR_2400 = 2400,

		[XmlEnum(Name = "4800")]
		[Settings("4800")]
		CBR_4800 = 4800,

		[XmlEnum(Name = "9600")]
		[Settings("9600")]
		CBR_9600 = 9600,

		[XmlEnum(Name = "14400")]
		[Settings("14400")]
		CBR_14400 = 14400,

		[XmlEnum(Name = "19200")]
		[Settings("19200")]
		CBR_19200 = 19200,

		[XmlEnum(Name = "38400")]
		[Settings("38400")]
		CBR_38400 = 38400,

		[XmlEnum(Name = "56000")]
		[Settings("56000")]
		CBR_56000 = 56000,

		[XmlEnum(Name = "57600")]
		[Settings("57600")]
		CBR_57600 = 57600,

		[XmlEnum(Name = "115200")]
		[Settings("115200")]
		CBR_115200 = 115200,

		[XmlEnum(Name = "128000")]
		[Settings("128000")]
		CBR_128000 = 128000,

		[XmlEnum(Name = "256000")]
		[Settings("256000")]
		CBR_256000 = 256000
	}
}
