/*
 * Holds the module's constants and folder paths, a check that reloads settings when a named event
 * appears, and formatters that turn PLC consumer command stores into log text. Every list
 * formatter prints the item count in brackets, then the items. Each one calls IfContinue per
 * index, which puts separators between items and elides long lists after the tenth item, while the
 * last item is still printed. The formatters nest: a store prints its serial and then its own
 * command list, and that inner list is shortened independently of the outer one.
 */
namespace Quarerio.DM.Energy {

	using System;
	using System.IO;
	using System.Reflection;
	using System.Globalization;
	using System.Collections.Generic;
	using Quarerio.Common.Shared;
	using PLC = Quarerio.Energy.PLC;

	/// <summary>
	/// Общие определения и данные
	/// </summary>
	public class Common {

		/// <summary>
		/// Идентификатор модуля
		/// </summary>
		public const UInt16 ModuleType = 3082;
		/// <summary>
		/// Имя файла конфигурационных настроек
		/// </summary>
		public const String SettingsFileName = @"settings3082.xml";
		/// <summary>
		/// Имя файла трассировки
		/// </summary>
		public const String TraceFileName = @"trace3082.txt";
		/// <summary>
		/// Имя файла отладки
		/// </summary>
		public const String ErrorsFileName = @"errors3082.txt";
		/// <summary>
		/// Папка базы данных (для всех библиотек)
		/// </summary>
		public static String ArchiveDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		/// <summary>
		/// Запускаемая папка (для конфигурационных файлов)
		/// </summary>
		public static String InitDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

		//**************************************************************

		private static Boolean _isReloadSettings = false;

		/// <summary>
		/// Handle used only to test whether the reload event exists; it is closed right after a
		/// successful open.
		/// </summary>
		private static SynchronizeEvent _event = new SynchronizeEvent();

		/// <summary>
		/// Проверить была ли команда перезагрузить настройки
		/// </summary>
		public static Boolean ReloadSettingsCheck() {
			// When the TK16L_RELOAD_SETTINGS event cannot be opened, no reload is pending, and the
			// flag is cleared so that the event's next appearance triggers a reload again.
			if (!_event.OpenEvent("TK16L_RELOAD_SETTINGS")) {
				_isReloadSettings = false;
				return false;
			}

			_event.CloseEvent();
			// While the event keeps existing across repeated calls, only the first call reloads;
			// later calls return false until a failed open resets the flag.
			if (_isReloadSettings) {
				return false;
			}
			_isReloadSettings = true;

			// Trace is read before Load so the old and new values can be compared after the file
			// is reread.
			Boolean trace = Settings.AppParams.Trace;
			Settings.Load();
			CultureInfo.CurrentCulture.ClearCachedData();

			// The trace file listener is added or removed only when Trace actually changed, so a
			// reload with an unchanged flag leaves the listener as it was; the file goes in
			// ArchiveDir as trace3082.txt.
			if (trace != Settings.AppParams.Trace) {
				if (Settings.AppParams.Trace) {
					BelrilixTrace.AddFileListener(Path.Combine(Common.ArchiveDir, Common.TraceFileName));
				} else {
					BelrilixTrace.RemoveFileListener();
				}
			}
			BelrilixDiagnose.WriteWarning("Reload settings");
			return true;
		}
		//**************************************************************




		public static String MeterPowerToStr(PLC.ConsumerData.ConsumerPowerManagementStore meterPower) {
			// A null store yields an empty string rather than throwing, so a null entry in an
			// array prints as nothing between separators.
			if(meterPower == null) {
				return String.Empty;
			}
			return String.Format("MeterSerial={0}, CommandsStore=({1})", 
				meterPower.MeterSerial, 
				CommandStoreListToStr(meterPower.CommandsStore));
		}

		/// <summary>
		/// Overload for power-management commands; the overload at the direct-command formatter has
		/// the same shape, and C# picks one by the list's element type.
		/// </summary>
		private static String CommandStoreListToStr(List<PLC.ConsumerData.ConsumerPowerManagementCommand> commandStoreList) {
			if(commandStoreList == null) {
				return String.Empty;
			}
			String str = String.Format("[{0}] ", commandStoreList.Count);
			for(Int32 i = 0; i < commandStoreList.Count; i++) {
				if(IfContinue(i, commandStoreList.Count, ref str)) {
					continue;
				}
				str += CommandStoreToStr(commandStoreList[i]);
			}
			return str;
		}

		/// <summary>
		/// Starts with the shared command fields and the numeric CmdType, then appends extra fields
		/// chosen by the command's runtime type; a command of any other type prints only the shared
		/// part.
		/// </summary>
		private static String CommandStoreToStr(PLC.ConsumerData.ConsumerPowerManagementCommand commandStore) {
			String str = String.Format("{0}, CmdType={1}", CommandToStr(commandStore), (Int32)commandStore.CmdType);
			if (commandStore is PLC.ConsumerData.ConsumerPowerManagementCommandSetPowerLimit) {
				PLC.ConsumerData.ConsumerPowerManagementCommandSetPowerLimit limit 
					= commandStore as PLC.ConsumerData.ConsumerPowerManagementCommandSetPowerLimit;
				return String.Format("{0}, PowerLimit={1}, LimitMode={2}", 
					str, limit.PowerLimit, limit.LimitMode);
			} else if (commandStore is PLC.ConsumerData.ConsumerPowerManagementCommandSetEnergyMonthLimit) {
				PLC.ConsumerData.ConsumerPowerManagementCommandSetEnergyMonthLimit limit 
					= commandStore as PLC.ConsumerData.ConsumerPowerManagementCommandSetEnergyMonthLimit;
				return String.Format("{0}, MonthEnergyLimit={1}, MonthEnergyTariffLimits=({2}), LimitMode={3}", str, 
					limit.MonthEnergyLimit, 
					DataUtils.ListToStr(limit.MonthEnergyTariffLimits), 
					(Int32)limit.LimitMode);
			} else if (commandStore is PLC.ConsumerData.ConsumerPowerManagementCommandSetReleMode) {
				PLC.ConsumerData.ConsumerPowerManagementCommandSetReleMode releMode 
					= commandStore as PLC.ConsumerData.ConsumerPowerManagementCommandSetReleMode;
				return String.Format("{0}, ReleMode={1}", str, (Int32)releMode.ReleMode);
			} else {
				return str;
			}
		}

		public static String MeterCommandsToStr(PLC.ConsumerData.ConsumerMeterDirectCommandsStore meterCommand) {
			if(meterCommand == null) {
				return String.Empty;
			}
			return String.Format("MeterSerial={0}, CommandsStore=({1})", 
				meterCommand.MeterSerial, 
				CommandStoreListToStr(meterCommand.CommandsStore));
		}

		private static String CommandStoreListToStr(List<PLC.ConsumerData.ConsumerMeterDirectCommand> commandStoreList) {
			if (commandStoreList == null) {
				return String.Empty;
			}
			String str = String.Format("[{0}] ", commandStoreList.Count);
			for (Int32 i = 0; i < commandStoreList.Count; i++) {
				if (IfContinue(i, commandStoreList.Count, ref str)) {
					continue;
				}
				// Direct commands print their outgoing and incoming data and the priority, which
				// is logged under the label M225Mode as a number.
				str += String.Format("{0}, OutData=({1}), InData=({2}), M225Mode={3}", 
					CommandToStr(commandStoreList[i]),
					DataUtils.DataToStr(commandStoreList[i].outData), 
					DataUtils.DataToStr(commandStoreList[i].inData), 
					(Int32)commandStoreList[i].priority);
			}
			return str;
		}

		/// <summary>
		/// Formats the fields common to power, direct and tariff commands; Status is cast to Int32,
		/// so it is logged as a number rather than a name.
		/// </summary>
		private static String CommandToStr(PLC.ConsumerData.ConsumerMeterCommand command) {
			return String.Format("CmdDt={0}, ServerId={1}, Tag={2}, LifeTimeDt={3}, Status={4}, DoneDt={5}", 
				command.CmdDt, command.ServerId, command.Tag, command.LifeTimeDt, (Int32)command.Status, command.DoneDt);
		}

		/// <summary>
		/// How many leading items are printed before the rest of a list is elided.
		/// </summary>
		private const Int32 _maxCountList = 10;
		/// <summary>
		/// Returns true when the caller should skip item index, and appends separators to result.
		/// Items 0..9 are printed with "; " between them, " ... " is appended at index 10, indices
		/// from 10 to count-2 are skipped, and the last item is always printed. For 15 items the
		/// output is "[15] e0; e1; ...; e9 ... ; e14".
		/// </summary>
		public static Boolean IfContinue(Int32 index, Int32 count, ref String result) {
			if(index == _maxCountList) {
				result += " ... ";
			}
			if(index >= _maxCountList && index < count - 1) {
				return true;
			}
			if(index > 0) {
				result += "; ";
			}
			return false;
		}

		/// <summary>
		/// Each store's own command list is shortened separately inside the outer shortened array.
		/// </summary>
		public static String MeterCommandListToStr(PLC.ConsumerData.ConsumerMeterDirectCommandsStore[] meterCommandList) {
			if(meterCommandList == null) {
				return String.Empty;
			}
			String str = String.Format("[{0}] ", meterCommandList.Length);
			for(Int32 i = 0; i < meterCommandList.Length; i++) {
				if(IfContinue(i, meterCommandList.Length, ref str)) {
					continue;
				}
				str += MeterCommandsToStr(meterCommandList[i]);
			}
			return str;
		}

		public static String MeterTariffListToStr(PLC.ConsumerData.ConsumerMeterTariffStore[] meterTariffList) {
			if(meterTariffList == null) {
				return String.Empty;
			}
			String str = String.Format("[{0}] ", meterTariffList.Length);
			for(Int32 i = 0; i < meterTariffList.Length; i++) {
				if(IfContinue(i, meterTariffList.Length, ref str)) {
					continue;
				}
				str += String.Format("MeterSerial={0}, CommandsStore=({1})", 
					meterTariffList[i].MeterSerial, 
					TariffCommandListToStr(meterTariffList[i].CommandsStore));
			}			
			return str;
		}

		private static String TariffCommandListToStr(List<PLC.ConsumerData.ConsumerMeterTariffCommand> tariffCommandList) {
			if(tariffCommandList == null) {
				return String.Empty;
			}
			String str = String.Format("[{0}] ", tariffCommandList.Count);
			for(Int32 i = 0; i < tariffCommandList.Count; i++) {
				if(IfContinue(i, tariffCommandList.Count, ref str)) {
					continue;
				}
				str += TariffCommandToStr(tariffCommandList[i]);
			}
			return str;
		}

		/// <summary>
		/// Unlike the power-command formatter, it appends the type-specific fields to the common
		/// part and returns once; other command types keep only the common part.
		/// </summary>
		private static String TariffCommandToStr(PLC.ConsumerData.ConsumerMeterTariffCommand tariffCommand) {
			String str = String.Format("{0}, CmdType={1}", CommandToStr(tariffCommand), (Int32)tariffCommand.CmdType);

			if (tariffCommand is PLC.ConsumerData.ConsumerMeterTariffCommandSetIntervals) {
				PLC.ConsumerData.ConsumerMeterTariffCommandSetIntervals limit 
					= tariffCommand as PLC.ConsumerData.ConsumerMeterTariffCommandSetIntervals;
				str += String.Format(", TariffIntervalsList=({0}), TariffsDays={1}, TariffsMonths={2}", 
					TariffIntervalListToStr(limit.TariffIntervalsList),
					(Int32)limit.TariffsDays,
					(Int32)limit.TariffsMonths);
			} else if (tariffCommand is PLC.ConsumerData.ConsumerMeterTariffCommandSetTariffsCount) {
				PLC.ConsumerData.ConsumerMeterTariffCommandSetTariffsCount limit
					= tariffCommand as PLC.ConsumerData.ConsumerMeterTariffCommandSetTariffsCount;
				str += String.Format(", TariffsCount={0}", limit.TariffsCount);
			}

			return str;
		}

		/// <summary>
		/// TariffNum is cast to Int32, so it is logged as a number.
		/// </summary>
		private static String TariffIntervalListToStr(List<PLC.ConsumerData.TariffInterval> tariffIntervalList) {
			if(tariffIntervalList == null) {
				return String.Empty;
			}
			String str = String.Format("[{0}] ", tariffIntervalList.Count);
			for(Int32 i = 0; i < tariffIntervalList.Count; i++) {
				if(IfContinue(i, tariffIntervalList.Count, ref str)) {
					continue;
				}
				str += String.Format("StartTime={0}, EndTime={1}, TariffNum={2}", 
					tariffIntervalList[i].StartTime, 
					tariffIntervalList[i].EndTime, 
					(Int32)tariffIntervalList[i].TariffNum);
			}
			return str;
		}

		public static String MeterPowerListToStr(PLC.ConsumerData.ConsumerPowerManagementStore[] meterPowerList) {
			if(meterPowerList == null) {
				return String.Empty;
			}
			String str = String.Format("[{0}] ", meterPowerList.Length);
			for (Int32 i = 0; i < meterPowerList.Length; i++) {
				if (IfContinue(i, meterPowerList.Length, ref str)) {
					continue;
				}
				str += MeterPowerToStr(meterPowerList[i]);
			}
			return str;
		}

	}
}
