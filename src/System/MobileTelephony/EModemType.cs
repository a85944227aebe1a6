/*
 * Modem kind, where None is 0 for the default. XmlEnum keeps the XML text fixed to these names.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[Settings("Тип модема")]
	public enum EModemType
	{
		[XmlEnum("None")]
		[Settings("Нет")]
		None = 0,

		[XmlEnum("External")]
		[Settings("Внешний")]
		External = 1,

		[Settings("Встроенный")]
		[XmlEnum("Internal")]
		Internal = 2
	}
}
