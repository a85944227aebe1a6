/*
 * Byte-sized stop-bit codes, not counts. TWOSTOPBITS is 2, but ONE5STOPBITS is 1, so the value
 * cannot be used as the number of bits.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[Settings("Стоп-биты")]
	public enum StopBits : byte
	{
		[XmlEnum("One")]
		[Settings("One")]
		ONESTOPBIT = 0,

		[XmlEnum("OnePointFive")]
		[Settings("OnePointFive")]
		ONE5STOPBITS = 1,

		[XmlEnum("Two")]
		[Settings("Two")]
		TWOSTOPBITS = 2
	}
}
