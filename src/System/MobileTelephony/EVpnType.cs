/*
 * VPN protocol choice. No member is 0, so an unset value matches neither protocol.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[Settings("Тип VPN")]
	public enum EVpnType
	{
		[XmlEnum("Pptp")]
		[Settings("PPTP")]
		Pptp = 1,

		[XmlEnum("L2Tp")]
		[Settings("L2TP")]
		L2Tp = 2
	}
}
