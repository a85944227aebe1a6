/*
 * RAS service layout by modem count, where OneModem is 0 and is the default. XmlEnum pins the XML
 * text even if a member is renamed.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[Settings("Режим службы")]
	public enum ERasMode
	{
		[XmlEnum("OneModem")]
		[Settings("Один модем")]
		OneModem = 0,

		[XmlEnum("TwoModems")]
		[Settings("Два модема")]
		TwoModems = 1,

		[XmlEnum("DuoIntModems")]
		[Settings("Два встр. GPRS модема")]
		DuoIntModems = 2
	}
}
