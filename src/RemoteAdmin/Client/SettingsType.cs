/*
 * Lists the client settings categories as contiguous values 0 to 12, each tagged with a Settings
 * label for display. The three TK16L entries take 0 to 2, so a new category should take the next
 * free number.
 */
using Quarerio.Common.Shared;

namespace RemoteAdmin.Client
{
	public enum SettingsType
	{
		[Settings("TK16L")]
		TK16L = 0,

		[Settings("TK16L [Сброс модема]")]
		TK16L_ResetModem = 1,

		[Settings("TK16L [Синхронизация времени]")]
		TK16L_TimeSinc = 2,

		[Settings("Радиоканал")]
		Radiochannel = 3,

		[Settings("Модем")]
		Modem = 4,

		[Settings("Энергетика")]
		Energy = 5,

		[Settings("Modbus Universal")]
		ModbusUniversal = 6,

		[Settings("УК")]
		UK = 7,

		[Settings("Remote Admin")]
		RemoteAdmin = 8,

		[Settings("ТМДА")]
		TMDA = 9,

		[Settings("Ретрансляция")]
		Retranslate = 10,

		[Settings("Режим RTU")]
		RtuEmulator = 11,

		[Settings("Режим VPN")]
		VpnClient = 12
	}
}
