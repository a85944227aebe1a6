/*
 * Formats protocol settings and exchange records as single-line key=value strings for the log.
 * Several methods are used as delegates: ClientModule passes SynchronizeDescriptionToStr and
 * SynchronizeDescriptionResultToStr to DataUtils.ObjectArrayToStr. DeviceParamsToStr nests
 * LineAddressToStr, and RemoteAddressToStr hands its route to the channel-level LogHelper.
 */
namespace Quarerio.DM.ModbusUniversal {
	using Quarerio.Common.Shared;
	using Quarerio.DM.Channel;
	using Quarerio.Public;
	using Quarerio.Public.Exceptions;
	using Settings = Quarerio.DM.ModbusUniversal.Settings;
	using ChannelLogHelper = Quarerio.DM.Channel.LogHelper;

	/// <summary>
	/// Класс-хелпер для ведения журнала событий
	/// </summary>
	public static class LogHelper {

		/// <summary>
		/// Преобразовать ParamsDevice тип в строку
		/// </summary>
		public static string DeviceParamsToStr(DeviceParams deviceParams) {
			// Null yields an empty string. LineAddressToStr, CmndParamsToStr and the two
			// Synchronize formatters have no such check and dereference their argument directly.
			if (deviceParams == null)
				return string.Empty;
			return string.Format("DeviceID={0}, LineAddress=({1})", deviceParams.DeviceID, LineAddressToStr(deviceParams.LineAddress));
		}

		/// <summary>
		/// Преобразовать LineAddress тип в строку
		/// </summary>
		public static string LineAddressToStr(LineAddress lineAddress) {
			// LineType goes through SettingsAttribute.EnumToStr; the remaining fields are written
			// with their default formatting.
			return string.Format("LineType={0}, Rs485Number={1}, IPAddress={2}, TcpPort={3}, IP485LineNumber={4}, RS232Number={5}", SettingsAttribute.EnumToStr(lineAddress.LineType), lineAddress.Rs485Number, lineAddress.IPAddress, lineAddress.TcpPort, lineAddress.IP485LineNumber, lineAddress.RS232Number);
		}

		/// <summary>
		/// Преобразовать CmndParams тип в строку
		/// </summary>
		public static string CmndParamsToStr(CmndParams cmndParams) {
			// The byte arrays CmndModbus and Mask go through DataUtils.DataToStr and are wrapped
			// in parentheses; the scalar settings are written as they are.
			return string.Format("CmndID={0}, CmndModbus=({1}), OnePoll={2}, PermanentPoll={3}, PollPeriod={4}, AnswerTimeout={5}, Baudrate={6}, Parity={7}, StopBits={8}, DataBits={9}, Mask=({10}), MaskOffset={11}", cmndParams.CmndID, DataUtils.DataToStr(cmndParams.CmndModbus), cmndParams.OnePoll, cmndParams.PermanentPoll, cmndParams.PollPeriod, cmndParams.AnswerTimeout, cmndParams.Baudrate, cmndParams.Parity, cmndParams.StopBits, cmndParams.DataBits, DataUtils.DataToStr(cmndParams.Mask), cmndParams.MaskOffset);
		}

		/// <summary>
		/// Преобразовать RemoteAddress тип в строку
		/// </summary>
		public static string RemoteAddressToStr(RemoteAddress remoteAddress) {
			if (remoteAddress == null)
				return string.Empty;
			return string.Format("UseRemoteAddress={0}, IpAddress={1}, TcpPort={2}, Route=({3})", remoteAddress.UseRemoteAddress, remoteAddress.IpAddress, remoteAddress.TcpPort, ChannelLogHelper.RouteParamsToStr(remoteAddress.Route));
		}

		/// <summary>
		/// Преобразовать SynchronizeDescription тип в строку
		/// </summary>
		public static string SynchronizeDescriptionToStr(SynchronizeDescription config) {
			// DeviceID and InitializeData use two different helpers, DataToString and DataToStr.
			return string.Format("DeviceID={0}, InitializeData=({1})", DataUtils.DataToString(config.DeviceID), DataUtils.DataToStr(config.InitializeData));
		}

		/// <summary>
		/// Преобразовать SynchronizeDescriptionResult тип в строку
		/// </summary>
		public static string SynchronizeDescriptionResultToStr(SynchronizeDescriptionResult writeResult) {
			// The two enums go through DataUtils.EnumToStr and the byte arrays through DataUtils
			// helpers, in the same layout as SynchronizeDescriptionToStr.
			return string.Format("DeviceID={0}, Operation={1}, Result={2}, AdditionalData=({3})", DataUtils.DataToString(writeResult.DeviceID), DataUtils.EnumToStr(writeResult.Operation), DataUtils.EnumToStr(writeResult.Result), DataUtils.DataToStr(writeResult.AdditionalData));
		}
		
	}
}
