/*
 * Static helpers for a data module. The logging methods send each message to a diagnostic sink
 * and, when a watchdog is given, also record it as that watchdog's current action. Trace-file
 * control and a settings reload are triggered by a named synchronization event. A family of
 * ...ToStr methods turns configuration, meter state, commands, events and profiles into one-line
 * text for logs. Every list formatter starts with the item count in brackets and relies on
 * IfContinue to separate items and shorten long lists. Both directory fields are computed once, at
 * type initialization, from the executing assembly's location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.PLC.M225;
using Quarerio.Public.TK_16L;

namespace Quarerio.Energy.PLC.DM
{
	public static class Common
	{
		public const UInt16 ModuleType = 0x0C14;

		/// <summary>
		/// Both directories start as the folder of the executing assembly's first module. They are
		/// public and writable, so other code can move them. GetLogPath uses ArchiveDir whenever
		/// TraceCache is off.
		/// </summary>
		public static string InitDir = GetCurrentPath();
		public static string ArchiveDir = GetCurrentPath();

		public const string SettingsFileName = "settings3092.xml";
		public const string TraceFileName = "trace3092.txt";
		public const string ErrorsFileName = "errors3092.txt";
		/// <summary>
		/// GetCachePath returns one of these two cache directories depending on the platform. On
		/// other platforms the CE path is normalized and reused as a subfolder under the assembly
		/// directory.
		/// </summary>
		public const string TraceCacheDirectoryCE = "/Cache/PLC/";
		public const string TraceCacheDirectoryUX = "/var/TK16L/PLC/";

		/// <summary>
		/// Threshold used by IfContinue. Lists longer than this print the first ten items, then "
		/// ... ", then only the final item.
		/// </summary>
		const int _maxCountList = 10;

		/// <summary>
		/// Because of the Conditional attributes, calls to Log are removed at compile time unless
		/// TRACE or DEBUG is defined where the call is made. Their argument expressions are not
		/// evaluated either. The Warning, Error and Exception variants are not conditional and
		/// always run.
		/// </summary>
		[System.Diagnostics.Conditional("TRACE")]
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Log(string message, ITK16_L_WatchDog watchdog)
		{
			BelrilixDiagnose.WriteLine(message);

			// A null watchdog is allowed; the message then goes only to the diagnostic sink.
			if (watchdog != null)
				watchdog.SetCurrentAction(message);
		}

		public static void LogWarning(string message, ITK16_L_WatchDog watchdog)
		{
			BelrilixDiagnose.WriteWarning(message);

			// The prefix lets the watchdog's current action show the severity, because it keeps
			// only a text.
			if (watchdog != null)
				watchdog.SetCurrentAction(String.Format("WARNING: {0}", message));
		}

		public static void LogError(string message, ITK16_L_WatchDog watchdog)
		{
			BelrilixDiagnose.WriteError(message);

			if (watchdog != null)
				watchdog.SetCurrentAction(String.Format("ERROR: {0}", message));
		}

		public static void LogException(string message, Exception exception, ITK16_L_WatchDog watchdog)
		{
			BelrilixDiagnose.WriteException(message, exception);

			// For message "Read failed" and an exception whose Message is "Timeout", the watchdog
			// receives "EXCEPTION: Read failed, Message=Timeout".
			if (watchdog != null)
				watchdog.SetCurrentAction(String.Format("EXCEPTION: {0}, Message={1}", message, exception.Message));
		}

		public static string GetVersion()
		{
			// Returns the executing assembly's version in System.Version dotted form.
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		public static string GetLogPath()
		{
			// Reads the loaded settings. When TraceCache is on, logs go to the platform cache
			// directory; otherwise they go to ArchiveDir.
			return Settings.AppParams.TraceCache ? GetCachePath() : ArchiveDir;
		}

		public static void SetTrace(bool on)
		{
			// The current file listener is removed first, so a call with on=true points the trace
			// file at the current GetLogPath result. A call with on=false simply leaves tracing to
			// file turned off by this method.
			BelrilixTrace.RemoveFileListener();

			if (on)
				BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), TraceFileName));
		}

		/// <summary>
		/// Latch shared by every caller of ReloadSettingsCheck, with no locking. It stays true
		/// while the named event keeps existing, so a single occurrence of the event causes only
		/// one reload. It goes back to false as soon as the event cannot be opened.
		/// </summary>
		static bool _isReloadSettings = false;
		static SynchronizeEvent _event = new SynchronizeEvent();

		/// <summary>
		/// Meant to be polled. With the event present and the latch clear, it closes the handle,
		/// sets the latch, reloads the settings and returns true. Later polls return false while
		/// the event still exists. Once the event is gone the latch resets, so the event's next
		/// appearance triggers another reload.
		/// </summary>
		public static bool ReloadSettingsCheck(ITK16_L_WatchDog watchdog)
		{
			if (!_event.OpenEvent("TK16L_RELOAD_SETTINGS"))
			{
				_isReloadSettings = false;

				return false;
			}

			// Only the event's existence matters, so the handle is released right away.
			_event.CloseEvent();

			if (_isReloadSettings)
				return false;

			_isReloadSettings = true;

			// The trace flags are captured before Load so the file listener is rebuilt only when
			// one of them actually changes.
			bool traceFile = Settings.AppParams.TraceFile;
			bool traceCache = Settings.AppParams.TraceCache;

			Settings.Load(true);
			// Drops cached culture data so that later formatting reads current culture
			// information.
			CultureInfo.CurrentCulture.ClearCachedData();

			if ((traceFile != Settings.AppParams.TraceFile) || (traceCache != Settings.AppParams.TraceCache))
			{
				// Tracing stays on if either flag is set. Where the file goes still depends on
				// TraceCache through GetLogPath.
				SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
			}

			// Logged as a warning rather than through Log, so the reload is reported even in
			// builds without TRACE or DEBUG.
			LogWarning("Reload settings", watchdog);

			return true;
		}

		/// <summary>
		/// Returns an empty string for a null config. Otherwise it combines the device list and the
		/// tariff list, each of which may be empty text when its own part is null.
		/// </summary>
		public static string ConfigToStr(PLC_DESC config)
		{
			if (config == null)
				return String.Empty;

			return
				String.Format("M225_LIST=({0}), TARIFF_LIST=({1})", DeviceListToStr(config.M225_LIST), TariffListToStr(config.TARIFF_LIST));
		}

		/// <summary>
		/// All list formatters in this class follow this shape. Null gives an empty string and zero
		/// items give "[0] ". For three items the result is "[3] a; b; c".
		/// </summary>
		public static string MeterStateListToStr(ConsumerMeterCurrentState[] meterStateList)
		{
			if (meterStateList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", meterStateList.Length);

			for (int i = 0; i < meterStateList.Length; i++)
			{
				if (IfContinue(i, meterStateList.Length, ref res))
					continue;

				res += MeterStateToStr(meterStateList[i]);
			}

			return res;
		}

		public static string MeterDrumsListToStr(ConsumerMeterDrumsContainer[] meterDrumsList)
		{
			if (meterDrumsList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", meterDrumsList.Length);

			for (int i = 0; i < meterDrumsList.Length; i++)
			{
				if (IfContinue(i, meterDrumsList.Length, ref res))
					continue;

				res +=
					String.Format("MeterSerial={0}, DrumsArray=({1})", meterDrumsList[i].MeterSerial, DrumsValueListToStr(meterDrumsList[i].DrumsArray));
			}

			return res;
		}

		public static string MeterPowerListToStr(ConsumerPowerManagementStore[] meterPowerList)
		{
			if (meterPowerList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", meterPowerList.Length);

			for (int i = 0; i < meterPowerList.Length; i++)
			{
				if (IfContinue(i, meterPowerList.Length, ref res))
					continue;

				res += MeterPowerToStr(meterPowerList[i]);
			}

			return res;
		}

		public static string MeterTariffListToStr(ConsumerMeterTariffStore[] meterTariffList)
		{
			if (meterTariffList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", meterTariffList.Length);

			for (int i = 0; i < meterTariffList.Length; i++)
			{
				if (IfContinue(i, meterTariffList.Length, ref res))
					continue;

				res += String.Format("MeterSerial={0}, CommandsStore=({1})", meterTariffList[i].MeterSerial, TariffCommandListToStr(meterTariffList[i].CommandsStore));
			}

			return res;
		}

		public static string MeterPowerToStr(ConsumerPowerManagementStore meterPower)
		{
			if (meterPower == null)
				return String.Empty;

			return String.Format("MeterSerial={0}, CommandsStore=({1})", meterPower.MeterSerial, CommandStoreListToStr(meterPower.CommandsStore));
		}

		public static string WorkStoreToStr(M225JournalWork workStore)
		{
			if (workStore == null)
				return String.Empty;

			return String.Format("M225ID={0}, EventsList=({1})", workStore.M225ID, WorkStoreEventListToStr(workStore.EventsList));
		}

		public static string MeterEventListToStr(ConsumerMeterEventBook[] meterEventList)
		{
			if (meterEventList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", meterEventList.Length);

			for (int i = 0; i < meterEventList.Length; i++)
			{
				if (IfContinue(i, meterEventList.Length, ref res))
					continue;

				res += MeterEventToStr(meterEventList[i]);
			}

			return res;
		}

		public static string MeterEventToStr(ConsumerMeterEventBook meterEvent)
		{
			if (meterEvent == null)
				return String.Empty;

			return
				String.Format("MeterSerial={0}, Event_array=({1})", meterEvent.MeterSerial, EventConsumerListToStr(meterEvent.Event_array));
		}

		public static string MeterCommandListToStr(ConsumerMeterDirectCommandsStore[] meterCommandList)
		{
			if (meterCommandList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", meterCommandList.Length);

			for (int i = 0; i < meterCommandList.Length; i++)
			{
				if (IfContinue(i, meterCommandList.Length, ref res))
					continue;

				res += MeterCommandsToStr(meterCommandList[i]);
			}

			return res;
		}

		public static string MeterCommandsToStr(ConsumerMeterDirectCommandsStore meterCommand)
		{
			if (meterCommand == null)
				return String.Empty;

			return
				String.Format("MeterSerial={0}, CommandsStore=({1})", meterCommand.MeterSerial, CommandStoreListToStr(meterCommand.CommandsStore));
		}

		public static string MeterProfileParamsListToStr(DM.Protocol.MeterProfileStoreParams[] meterList)
		{
			if (meterList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", meterList.Length);

			for (int i = 0; i < meterList.Length; i++)
			{
				if (IfContinue(i, meterList.Length, ref res))
					continue;

				res += String.Format("MeterID={0}, StartDT={1}, EndDT={2}, MaskChannels={3}", meterList[i].MeterID, meterList[i].StartDT, meterList[i].EndDT, meterList[i].MaskChannels);
			}

			return res;
		}

		/// <summary>
		/// The caller must call this for each index in order and append the item only when it
		/// returns false. Tracing 13 items: index 0 adds nothing, 1 to 9 add "; ", 10 appends " ...
		/// " and is skipped, 11 is skipped, and 12 adds "; ". The result ends with "item9 ... ;
		/// item12". With exactly 11 items, index 10 appends " ... " and then "; " and is still
		/// printed.
		/// </summary>
		public static bool IfContinue(int index, int count, ref string result)
		{
			if (index == _maxCountList)
				result += " ... ";

			if ((index >= _maxCountList) && (index < count - 1))
				return true;

			if (index > 0)
				result += "; ";

			return false;
		}

		#region Private

		/// <summary>
		/// Same list pattern, applied to meter profiles; each profile nests its day list.
		/// </summary>
		public static string MeterProfileListToStr(ConsumerMeterProfile[] meterProfileList)
		{
			if (meterProfileList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", meterProfileList.Length);

			for (int i = 0; i < meterProfileList.Length; i++)
			{
				if (IfContinue(i, meterProfileList.Length, ref res))
					continue;

				res += MeterProfileToStr(meterProfileList[i]);
			}

			return res;
		}

		/// <summary>
		/// The integration period is printed from PeriodIntegration_s under the label
		/// PeriodIntegration.
		/// </summary>
		public static string MeterProfileToStr(ConsumerMeterProfile meterProfile)
		{
			return
				String.Format("MeterSerial={0}, PeriodIntegration={1}, ArrayDayValues=({2})", meterProfile.MeterSerial,
									 meterProfile.PeriodIntegration_s, ProfileDayListToStr(meterProfile.ArrayDayValues));
		}

		/// <summary>
		/// On Windows CE this returns "/Cache/PLC/" and on Unix "/var/TK16L/PLC/". Elsewhere, with
		/// assembly directory "C:\App", the CE path becomes "\Cache\PLC\" after the separator
		/// replacement and "Cache\PLC" after trimming, giving "C:\App\Cache\PLC" with no trailing
		/// separator.
		/// </summary>
		public static string GetCachePath()
		{
			if (API.IsWindowsCE())
			{
				return TraceCacheDirectoryCE;
			}

			if (API.IsUnix())
			{
				return TraceCacheDirectoryUX;
			}

			return
				String.Format("{0}{1}{2}", GetCurrentPath(), Path.DirectorySeparatorChar, TraceCacheDirectoryCE.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Each profile day expands into its channel list, so the truncation rule applies
		/// separately at every level of nesting.
		/// </summary>
		private static string ProfileDayListToStr(List<ConsumerMeterProfileDay> profileDayList)
		{
			if (profileDayList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", profileDayList.Count);

			for (int i = 0; i < profileDayList.Count; i++)
			{
				if (IfContinue(i, profileDayList.Count, ref res))
					continue;

				res +=
					String.Format("ProfileDay={0}, ChannelsValues=({1})", profileDayList[i].ProfileDay, ChannelValueListToStr(profileDayList[i].ChannelsValues));
			}

			return res;
		}

		private static string ChannelValueListToStr(List<ConsumerMeterProfileChannel> channelsValueList)
		{
			if (channelsValueList == null)
				return String.Empty;

			string res = String.Format("[{0}]", channelsValueList.Count);

			for (int i = 0; i < channelsValueList.Count; i++)
			{
				if (IfContinue(i, channelsValueList.Count, ref res))
					continue;

				// Channel type and flags are shown as enum text through
				// SettingsAttribute.EnumToStr. The values, flags and additional values are each
				// shortened by IfContinue on their own.
				res +=
					String.Format("ChannelType={0}, DayValuesDouble=({1}), DayFlags=({2}), Additional_Day_Values=({3}), ChPeriod={4}", SettingsAttribute.EnumToStr(channelsValueList[i].ChannelType), ValueListToStr(channelsValueList[i].DayValuesDouble), FlagListToStr(channelsValueList[i].DayFlags), AdditionalValueListToStr(channelsValueList[i].Additional_Day_Values), channelsValueList[i].ChPeriod_s);
			}

			return res;
		}

		private static string AdditionalValueListToStr(List<ConsumerMeterProfileLoadAdditionalValue> additionalValueList)
		{
			if (additionalValueList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", additionalValueList.Count);

			for (int i = 0; i < additionalValueList.Count; i++)
			{
				if (IfContinue(i, additionalValueList.Count, ref res))
					continue;

				res +=
					String.Format("initRecordDateTime={0}, TimeStart={1}, TimeEnd={2}, ValueDouble={3}", additionalValueList[i].initRecordDateTime, additionalValueList[i].TimeStart, additionalValueList[i].TimeEnd, additionalValueList[i].ValueDouble);
			}

			return res;
		}

		private static string FlagListToStr(ConsumerMeterProfileChannel.ProfileFlags[] flagList)
		{
			if (flagList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", flagList.Length);

			for (int i = 0; i < flagList.Length; i++)
			{
				if (IfContinue(i, flagList.Length, ref res))
					continue;

				res += String.Format("{0}", SettingsAttribute.EnumToStr(flagList[i]));
			}

			return res;
		}

		private static string ValueListToStr(double[] valueList)
		{
			if (valueList == null)
				return String.Empty;

			string res = String.Format("[{0}]", valueList.Length);

			for (int i = 0; i < valueList.Length; i++)
			{
				if (IfContinue(i, valueList.Length, ref res))
					continue;

				res += String.Format("{0}", valueList[i]);
			}

			return res;
		}

		private static string CommandStoreListToStr(List<ConsumerMeterDirectCommand> commandStoreList)
		{
			if (commandStoreList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", commandStoreList.Count);

			for (int i = 0; i < commandStoreList.Count; i++)
			{
				if (IfContinue(i, commandStoreList.Count, ref res))
					continue;

				// The command's common fields come first, followed by its payloads rendered by
				// DataToStr. The priority is printed as an integer under the label M225Mode.
				res += String.Format("{0}, OutData=({1}), InData=({2}), M225Mode={3}", CommandToStr(commandStoreList[i]), commandStoreList[i].outData.DataToStr(), commandStoreList[i].inData.DataToStr(), (int)commandStoreList[i].priority);
			}

			return res;
		}

		private static string EventConsumerListToStr(List<ConsumerMeterEventRecord> eventConsumerList)
		{
			if (eventConsumerList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", eventConsumerList.Count);

			for (int i = 0; i < eventConsumerList.Count; i++)
			{
				if (IfContinue(i, eventConsumerList.Count, ref res))
					continue;

				res +=
					String.Format(
					"eventDt={0}, eventCode={1}, MeterSpecificEventCode={2}",
					eventConsumerList[i].eventDt, (int)eventConsumerList[i].eventCode, eventConsumerList[i].MeterSpecificEventCode);
			}

			return res;
		}

		private static string WorkStoreEventListToStr(List<M225JournalWorkItem> eventList)
		{
			if (eventList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", eventList.Count);

			for (int i = 0; i < eventList.Count; i++)
			{
				if (IfContinue(i, eventList.Count, ref res))
					continue;

				res +=
					String.Format(
					"EvtDt={0}, EvtCode={1}, EvtErrCode={2}, Parameter={3}, StrParameter={4}, Time1={5}, Time2={6}",
					eventList[i].EvtDt, (int)eventList[i].EvtCode, eventList[i].EvtErrCode, eventList[i].Parameter, eventList[i].StrParameter, eventList[i].Time1, eventList[i].Time2);
			}

			return res;
		}

		private static string TariffCommandListToStr(List<ConsumerMeterTariffCommand> tariffCommandList)
		{
			if (tariffCommandList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", tariffCommandList.Count);

			for (int i = 0; i < tariffCommandList.Count; i++)
			{
				if (IfContinue(i, tariffCommandList.Count, ref res))
					continue;

				res += TariffCommandToStr(tariffCommandList[i]);
			}

			return res;
		}

		private static string TariffCommandToStr(ConsumerMeterTariffCommand tariffCommand)
		{
			// Common command fields and CmdType are always printed. Extra fields are added only
			// for the set-intervals and set-tariffs-count subtypes; any other subtype shows just
			// the common part.
			string res = String.Format("{0}, CmdType={1}", CommandToStr(tariffCommand), (int)tariffCommand.CmdType);
            
			if (tariffCommand is ConsumerMeterTariffCommandSetIntervals)
			{
				ConsumerMeterTariffCommandSetIntervals commandSetIntervals = tariffCommand as ConsumerMeterTariffCommandSetIntervals;

				res +=
					String.Format(", TariffIntervalsList=({0}), TariffsDays={1}, TariffsMonths={2}",
									  TariffIntervalListToStr(commandSetIntervals.TariffIntervalsList),
									  (int)commandSetIntervals.TariffsDays, (int)commandSetIntervals.TariffsMonths);
			}
			else if (tariffCommand is ConsumerMeterTariffCommandSetTariffsCount)
			{
				ConsumerMeterTariffCommandSetTariffsCount commandSetIntervals = tariffCommand as ConsumerMeterTariffCommandSetTariffsCount;

				res += String.Format(", TariffsCount={0}", commandSetIntervals.TariffsCount);
			}

			return res;
		}

		private static string TariffIntervalListToStr(List<TariffInterval> tariffIntervalList)
		{
			if (tariffIntervalList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", tariffIntervalList.Count);

			for (int i = 0; i < tariffIntervalList.Count; i++)
			{
				if (IfContinue(i, tariffIntervalList.Count, ref res))
					continue;

				res +=
					String.Format("StartTime={0}, EndTime={1}, TariffNum={2}", tariffIntervalList[i].StartTime, tariffIntervalList[i].EndTime, (int)tariffIntervalList[i].TariffNum);
			}

			return res;
		}

		private static string CommandStoreListToStr(List<ConsumerPowerManagementCommand> commandStoreList)
		{
			if (commandStoreList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", commandStoreList.Count);

			for (int i = 0; i < commandStoreList.Count; i++)
			{
				if (IfContinue(i, commandStoreList.Count, ref res))
					continue;

				res += CommandStoreToStr(commandStoreList[i]);
			}

			return res;
		}

		private static string CommandStoreToStr(ConsumerPowerManagementCommand commandStore)
		{
			// The subtype checks run in order and return at the first match, each adding its own
			// limit or relay fields. A command of any other type yields only the common fields and
			// CmdType.
			string res = String.Format("{0}, CmdType={1}", CommandToStr(commandStore), (int)commandStore.CmdType);

			if (commandStore is ConsumerPowerManagementCommandSetPowerLimit)
			{
				ConsumerPowerManagementCommandSetPowerLimit commandStoreSetPowerLimit =
					commandStore as ConsumerPowerManagementCommandSetPowerLimit;

				return
					String.Format("{0}, PowerLimit={1}, LimitMode={2}", res, commandStoreSetPowerLimit.PowerLimit, commandStoreSetPowerLimit.LimitMode);
			}

			if (commandStore is ConsumerPowerManagementCommandSetEnergyMonthLimit)
			{
				ConsumerPowerManagementCommandSetEnergyMonthLimit commandSetEnergyMonthLimit =
					commandStore as ConsumerPowerManagementCommandSetEnergyMonthLimit;

				return
					String.Format("{0}, MonthEnergyLimit={1}, MonthEnergyTariffLimits=({2}), LimitMode={3}", res, commandSetEnergyMonthLimit.MonthEnergyLimit,
									  commandSetEnergyMonthLimit.MonthEnergyTariffLimits.ListToStr(), (int)commandSetEnergyMonthLimit.LimitMode);
			}

			if (commandStore is ConsumerPowerManagementCommandSetReleMode)
			{
				ConsumerPowerManagementCommandSetReleMode commandSetReleMode = commandStore as ConsumerPowerManagementCommandSetReleMode;

				return String.Format("{0}, ReleMode={1}", res, (int)commandSetReleMode.ReleMode);
			}

			return res;
		}

		/// <summary>
		/// Shared by direct, tariff and power-management commands, so the field list here appears
		/// in all three outputs. Status is printed as its integer value.
		/// </summary>
		private static string CommandToStr(ConsumerMeterCommand command)
		{
			return
				String.Format("CmdDt={0}, ServerId={1}, Tag={2}, LifeTimeDt={3}, Status={4}, DoneDt={5}", command.CmdDt, command.ServerId, command.Tag, command.LifeTimeDt, (int)command.Status, command.DoneDt);
		}

		private static string DrumsValueListToStr(List<ConsumerMeterDrum> drumsValueList)
		{
			// Unlike the other list formatters, an empty drum list also returns an empty string
			// rather than "[0] ".
			if ((drumsValueList == null) || (drumsValueList.Count == 0))
				return String.Empty;

			string res = String.Format("[{0}] ", drumsValueList.Count);

			for (int i = 0; i < drumsValueList.Count; i++)
			{
				if (IfContinue(i, drumsValueList.Count, ref res))
					continue;

				res +=
					String.Format("DateCheck={0}, DataByChannels=({1})", drumsValueList[i].DateCheck, DrumsListToStr(drumsValueList[i].DataByChannels));
			}

			return res;
		}

		private static string DrumsListToStr(List<ConsumerMeterDrumChannel> drumsList)
		{
			if (drumsList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", drumsList.Count);

			for (int i = 0; i < drumsList.Count; i++)
			{
				if (IfContinue(i, drumsList.Count, ref res))
					continue;

				res += String.Format("DrumChType={0}, DrumValue={1}", (int)drumsList[i].DrumChType,
											drumsList[i].DrumValue);
			}

			return res;
		}

		private static string MeterStateToStr(ConsumerMeterCurrentState meterState)
		{
			if (meterState == null)
				return String.Empty;

			// CurrAggValues is a single value, so it goes through TariffsValueToStr directly,
			// while CurrTariffsValues goes through the list formatter. Error codes are printed as
			// integers.
			return String.Format("MeterSerial={0}, PowerCurrState=({1}), " + "LastErrCode={2}, LastReadDt={3}, MeterClockOffset_s={4}, " + "CurrTariffsValues=({5}), " + "CurrAggValues=({6}), " + "QualityParams=({7}), " + "TariffErrCode={8}", meterState.MeterSerial, PowerStateToStr(meterState.PowerCurrState), (int)meterState.LastErrCode,
									 meterState.LastReadDt, meterState.MeterClockOffset_s, TariffsValueListToStr(meterState.CurrTariffsValues),
									 TariffsValueToStr(meterState.CurrAggValues), ParamValueListToStr(meterState.QualityParams), (int)meterState.TariffErrCode);
		}

		private static string ParamValueListToStr(Quarerio.Energy.Common.InstantaneousParameter[] paramValueList)
		{
			if (paramValueList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", paramValueList.Length);

			for (int i = 0; i < paramValueList.Length; i++)
			{
				if (IfContinue(i, paramValueList.Length, ref res))
					continue;

				res += String.Format("ParameterType={0}, ParameterValue={1}", (int)paramValueList[i].ParameterType, paramValueList[i].ParameterValue);
			}

			return res;
		}

		private static string TariffsValueListToStr(PLC.PlcMeter.Commands.PlcMeterValue[] tariffsValueList)
		{
			if (tariffsValueList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", tariffsValueList.Length);

			for (int i = 0; i < tariffsValueList.Length; i++)
			{
				if (IfContinue(i, tariffsValueList.Length, ref res))
					continue;

				res += TariffsValueToStr(tariffsValueList[i]);
			}

			return res;
		}

		private static string TariffsValueToStr(PLC.PlcMeter.Commands.PlcMeterValue tariffsValue)
		{
			if (tariffsValue == null)
				return String.Empty;

			return
				String.Format("AI={0}, AO={1}, RI={2}, RO={3}", tariffsValue.AI, tariffsValue.AO, tariffsValue.RI, tariffsValue.RO);
		}

		private static string PowerStateToStr(ConsumerPowerManagementCurrentState powerState)
		{
			if (powerState == null)
				return String.Empty;

			// Limit mode and relay mode are shown as enum text, while the month tariff limits use
			// the ListToStr extension.
			return
				String.Format("PowerLimit={0}, LimitMode={1}, MonthEnergyLimit={2}, MonthEnergyTariffLimits=({3}), MeterReleMode={4}", powerState.PowerLimit, SettingsAttribute.EnumToStr(powerState.LimitMode), powerState.MonthEnergyLimit, powerState.MonthEnergyTariffLimits.ListToStr(), SettingsAttribute.EnumToStr(powerState.MeterReleMode));
		}

		private static string TariffListToStr(TARIFF_DESC tariffList)
		{
			// A null descriptor and a null inner tariff list both produce an empty string.
			if ((tariffList == null) || (tariffList.TariffsList == null))
				return String.Empty;

			string res = String.Format("[{0}] ", tariffList.TariffsList.Count);

			for (int i = 0; i < tariffList.TariffsList.Count; i++)
			{
				if (IfContinue(i, tariffList.TariffsList.Count, ref res))
					continue;

				res +=
					String.Format("TariffID={0}, TariffZonesList=({1})", tariffList.TariffsList[i].TariffID, TariffZoneListToStr(tariffList.TariffsList[i].TariffZonesList));
			}

			return res;
		}

		private static string TariffZoneListToStr(List<TARIFF_DESC.TARIFF_ZONE> tariffList)
		{
			if (tariffList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", tariffList.Count);

			for (int i = 0; i < tariffList.Count; i++)
			{
				if (IfContinue(i, tariffList.Count, ref res))
					continue;

				res +=
					String.Format("TariffZoneNum={0}, TariffZoneIntervals={1}, TariffZoneMonthsSet={2}, TariffZoneDowSet={3}", tariffList[i].TariffZoneNum, tariffList[i].TariffZoneIntervals, (int)tariffList[i].TariffZoneMonthsSet, (int)tariffList[i].TariffZoneDowSet);
			}

			return res;
		}

		private static string DeviceListToStr(List<PLC_DESC.M225> deviceList)
		{
			if (deviceList == null)
				return String.Empty;

			string res = String.Format("[{0}] ", deviceList.Count);

			for (int i = 0; i < deviceList.Count; i++)
			{
				if (IfContinue(i, deviceList.Count, ref res))
					continue;

				// Only the number of meters is printed. A null meter list counts as 0.
				res += String.Format("Id={0}, Desc={1}, MetersListCount={2}", deviceList[i].Id, deviceList[i].Desc, deviceList[i].MetersList != null ? deviceList[i].MetersList.Count : 0);
			}

			return res;
		}

		private static string GetCurrentPath()
		{
			// Takes the directory part of the first module's full path. Both the static field
			// initializers and GetCachePath depend on this.
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		}

		#endregion Private
	}
}
