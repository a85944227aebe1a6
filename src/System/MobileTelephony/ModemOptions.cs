/*
 * Modem options as bit flags, each member one bit from 0x01 to 0x400, with None as 0.
 * XmlSerializer writes combined flags as space-separated XmlEnum names, e.g.
 * MDM_COMPRESSION|MDM_ERROR_CONTROL is 0x03 and is written "COMPRESSION ERROR_CONTROL". Settings
 * labels reuse the same text, so the XML and the display match.
 */
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace System.MobileTelephony
{
	[Flags]
	[Settings("Параметры модема")]
	public enum ModemOptions
	{
		//Параметры модема:

		[XmlEnum("NONE")]
		[Settings("NONE")]
		None = 0,

		/// <summary>
		/// Each option below doubles the previous bit, so adding one means taking 0x800.
		/// </summary>
		[XmlEnum("COMPRESSION")]
		[Settings("COMPRESSION")]
		MDM_COMPRESSION = 0x01,

		[XmlEnum("ERROR_CONTROL")]
		[Settings("ERROR_CONTROL")]
		MDM_ERROR_CONTROL = 0x02,

		[XmlEnum("FORCED_EC")]
		[Settings("FORCED_EC")]
		MDM_FORCED_EC = 0x04,

		[XmlEnum("CELLULAR")]
		[Settings("CELLULAR")]
		MDM_CELLULAR = 0x08,

		[XmlEnum("FLOWCONTROL_HARD")]
		[Settings("FLOWCONTROL_HARD")]
		MDM_FLOWCONTROL_HARD = 0x10,

		[XmlEnum("FLOWCONTROL_SOFT")]
		[Settings("FLOWCONTROL_SOFT")]
		MDM_FLOWCONTROL_SOFT = 0x20,

		[XmlEnum("CCITT_OVERRIDE")]
		[Settings("CCITT_OVERRIDE")]
		MDM_CCITT_OVERRIDE = 0x40,

		[XmlEnum("SPEED_ADJUST")]
		[Settings("SPEED_ADJUST")]
		MDM_SPEED_ADJUST = 0x80,

		[XmlEnum("TONE_DIAL")]
		[Settings("TONE_DIAL")]
		MDM_TONE_DIAL = 0x100,

		[XmlEnum("BLIND_DIAL")]
		[Settings("BLIND_DIAL")]
		MDM_BLIND_DIAL = 0x200,

		[XmlEnum("V23_OVERRIDE")]
		[Settings("V23_OVERRIDE")]
		MDM_V23_OVERRIDE = 0x400
	}
}
