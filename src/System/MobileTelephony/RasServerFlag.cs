/*
 * RAS server options as bit flags, with names given without the PPPSRV_FLAG_ prefix in both XML
 * and display. No member uses 0x01, so the named bits start at 0x02.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[ExcludeObfuscation]
	[Flags]
	[Settings("Параметры RAS сервера")]
	public enum RasServerFlag
	{
		[Settings("NONE")]
		[XmlEnum("NONE")]
		PPPSRV_FLAG_NONE = 0,

		/// <summary>
		/// Flags combine bitwise, e.g. REQUIRE_DATA_ENCRYPTION|NO_DATA_COMPRESSION gives 0x12,
		/// which XmlSerializer writes as both names separated by a space.
		/// </summary>
		[Settings("REQUIRE_DATA_ENCRYPTION")]
		[XmlEnum("REQUIRE_DATA_ENCRYPTION")]
		PPPSRV_FLAG_REQUIRE_DATA_ENCRYPTION = 0x02,

		[Settings("ALLOW_UNAUTHENTICATED_ACCESS")]
		[XmlEnum("ALLOW_UNAUTHENTICATED_ACCESS")]
		PPPSRV_FLAG_ALLOW_UNAUTHENTICATED_ACCESS = 0x04,

		[Settings("NO_VJ_HEADER_COMPRESSION")]
		[XmlEnum("NO_VJ_HEADER_COMPRESSION")]
		PPPSRV_FLAG_NO_VJ_HEADER_COMPRESSION = 0x08,

		[Settings("NO_DATA_COMPRESSION")]
		[XmlEnum("NO_DATA_COMPRESSION")]
		PPPSRV_FLAG_NO_DATA_COMPRESSION = 0x10,

		[Settings("ADD_CLIENT_SUBNET")]
		[XmlEnum("ADD_CLIENT_SUBNET")]
		PPPSRV_FLAG_ADD_CLIENT_SUBNET = 0x20
	}
}
