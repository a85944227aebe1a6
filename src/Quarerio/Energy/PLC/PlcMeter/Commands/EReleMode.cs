/*
 * Lists Rele modes as codes that fit in one byte.
 */
using Quarerio.Common.Shared;


namespace Quarerio.Energy.PLC.PlcMeter.Commands {
	public enum EReleMode {
		ReleOn = 0x00,
		ReleOFF = 0xAA,
		ByLimits = 0x55,
		PressButtonsEmulation = 0x5A,
	}
}
