/*
 * Serial parity codes from 0 to 4, stored in a byte so each fits a one-byte field. The XML and
 * display text use plain English names.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[Settings("Четность")]
	public enum Parity : byte
	{
		[XmlEnum("None")]
		[Settings("None")]
		NOPARITY = 0,

		[XmlEnum("Odd")]
		[Settings("Odd")]
		ODDPARITY = 1,

		[XmlEnum("Even")]
		[Settings("Even")]
		EVENPARITY = 2,

		[XmlEnum("Mark")]
		[Settings("Mark")]
		MARKPARITY = 3,

		[XmlEnum("Space")]
		[Settings("Space")]
		SPACEPARITY = 4
	}
}
