/*
 * Holds the shared constants and static helpers for module type 403, plus the file names that
 * carry the same number. Log calls go to the diagnose output and, when a watchdog is given, also
 * set its current action. The trace file listener lives in a folder chosen by the TraceCache
 * setting, and ReloadSettingsCheck re-applies that choice when a named event signals a settings
 * reload. The rest finds per-channel entries by number, measures time from the start of a month
 * and builds log strings for parameters and state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.DM.TMDA.Protocol;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.TMDA
{
	public static class Common
	{
		public const UInt16 ModuleType = 403;
		public const string SettingsFileName = "settings403.xml";
		public const string TraceFileName = "trace403.txt";
		public const string ErrorsFileName = "errors403.txt";
		/// <summary>
		/// Both folders are set when the type is initialised, to the folder of the executing
		/// assembly's first module.
		/// </summary>
		public static string InitDir = GetCurrentPath();
		public static string ArchiveDir = GetCurrentPath();
		public const string TraceCacheDirectoryCE = "/Cache/TMDA/";
		public const string TraceCacheDirectoryUX = "/var/TK16L/TMDA/";
		/// <summary>
		/// Read on each call, so after a settings reload the trace listener is placed by the
		/// current TraceCache flag, not the one at startup.
		/// </summary>
		public static string GetLogPath()
		{
			if (Settings.AppParams.TraceCache)
				return GetCachePath();
			else
				return ArchiveDir;
		}
		public const int MaxAnswerLength = 300;
		public const int CountTS = 16;
		public const int CountTIR = 16;
		public const int CountTIT = 8;

		#region Trace

		/// <summary>
		/// The existing file listener is removed first, so repeated calls never stack listeners;
		/// with on false, no trace file listener remains.
		/// </summary>
		public static void SetTrace(bool on)
		{
			BelrilixTrace.RemoveFileListener();
			if (on)
				BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), Common.TraceFileName));
		}

		/// <summary>
		/// A null watchdog is allowed and only skips the current-action update.
		/// </summary>
		public static void Log(string message, ITK16_L_WatchDog watchdog)
		{
			BelrilixDiagnose.WriteLine(message);
			if (watchdog != null)
				watchdog.SetCurrentAction(message);
		}

		public static void LogWarning(string message, ITK16_L_WatchDog watchdog)
		{
			BelrilixDiagnose.WriteWarning(message);
			if (watchdog != null)
				watchdog.SetCurrentAction(string.Format("WARNING: {0}", message));
		}

		public static void LogError(string message, ITK16_L_WatchDog watchdog)
		{
			BelrilixDiagnose.WriteError(message);
			if (watchdog != null)
				watchdog.SetCurrentAction(string.Format("ERROR: {0}", message));
		}

		/// <summary>
		/// When a watchdog is passed, exception must not be null, since its Message is read for the
		/// action text.
		/// </summary>
		public static void LogException(string message, Exception exception, ITK16_L_WatchDog watchdog)
		{
			BelrilixDiagnose.WriteException(message, exception);
			if (watchdog != null)
				watchdog.SetCurrentAction(string.Format("EXCEPTION: {0}, Message={1}", message, exception.Message));
		}

		public static void LogCondition(string info, bool warning, ITK16_L_WatchDog watchdog)
		{
			if (warning)
				LogWarning(info, watchdog);
			else
				Log(info, watchdog);
		}
		#endregion

		public static string GetVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		/// <summary>
		/// Linear scan that returns the first entry whose Number matches, so with duplicate numbers
		/// later ones are never seen; null covers a null deviceParams, a null array and no match.
		/// </summary>
		public static ParamsTS? GetParamsTS(DeviceParams deviceParams, Byte number)
		{
			if (deviceParams != null && deviceParams.ParamsTS != null)
				for (Int32 i = 0; i < deviceParams.ParamsTS.Length; i++)
					if (deviceParams.ParamsTS[i].Number == number)
						return deviceParams.ParamsTS[i];
			return null;
		}

		public static ParamsTIR? GetParamsTIR(DeviceParams deviceParams, Byte number)
		{
			if (deviceParams != null && deviceParams.ParamsTIR != null)
				for (Int32 i = 0; i < deviceParams.ParamsTIR.Length; i++)
					if (deviceParams.ParamsTIR[i].Number == number)
						return deviceParams.ParamsTIR[i];
			return null;
		}

		public static ParamsTIT? GetParamsTIT(DeviceParams deviceParams, Byte number)
		{
			if (deviceParams != null && deviceParams.ParamsTIT != null)
				for (Int32 i = 0; i < deviceParams.ParamsTIT.Length; i++)
					if (deviceParams.ParamsTIT[i].Number == number)
						return deviceParams.ParamsTIT[i];
			return null;
		}

		/// <summary>
		/// Same lookup as the parameter finders, but over the processing state in Data, so Data
		/// must also be non-null to find anything.
		/// </summary>
		public static StateTIR? GetStateTIR(DeviceParams deviceParams, Byte number)
		{
			if (deviceParams != null && deviceParams.Data != null && deviceParams.Data.StateTIR != null)
				for (Int32 i = 0; i < deviceParams.Data.StateTIR.Length; i++)
					if (deviceParams.Data.StateTIR[i].Number == number)
						return deviceParams.Data.StateTIR[i];
			return null;
		}

		public static StateTIT? GetStateTIT(DeviceParams deviceParams, Byte number)
		{
			if (deviceParams != null && deviceParams.Data != null && deviceParams.Data.StateTIT != null)
				for (Int32 i = 0; i < deviceParams.Data.StateTIT.Length; i++)
					if (deviceParams.Data.StateTIT[i].Number == number)
						return deviceParams.Data.StateTIT[i];
			return null;
		}

		/// <summary>
		/// Order of the arguments does not matter; the absolute span is truncated to whole
		/// milliseconds, e.g. 10:00:00.000 and 10:00:01.500 give 1500.
		/// </summary>
		public static Int64 MilliSecondsBetween(DateTime dateTime1, DateTime dateTime2)
		{
			return (Int64)Math.Abs((dateTime1 - dateTime2).TotalMilliseconds);
		}

		/// <summary>
		/// Drops the fractional second, then measures from month start; e.g. day 3 at 02:00:05.700
		/// gives 2*86400000 + 7200000 + 5000 = 180005000.
		/// </summary>
		public static Int64 ShiftTime(DateTime dateTime)
		{
			return MilliSecondsBetween(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
				dateTime.Hour, dateTime.Minute, dateTime.Second), BeginTime(dateTime));
		}

		/// <summary>
		/// Midnight on day 1 of the same month and year, with the time part and Kind not carried
		/// over.
		/// </summary>
		public static DateTime BeginTime(DateTime dateTime)
		{
			return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0);
		}

		private static readonly SynchronizeEvent _event = new SynchronizeEvent();

		/// <summary>
		/// Latch that makes one signalled event cause one reload; it resets only when a poll finds
		/// the event cannot be opened.
		/// </summary>
		private static Boolean _isReloadSettings = false;

		/// <summary>
		/// Meant to be polled: it returns true only on the call that actually reloaded, and false
		/// while the event is absent or was already handled.
		/// </summary>
		public static bool ReloadSettingsCheck(ITK16_L_WatchDog watchdog)
		{
			#region Reload settings
			if (!_event.OpenEvent("TK16L_RELOAD_SETTINGS"))
			{
				_isReloadSettings = false;
				return false;
			}
			// Only the event's existence matters, so the handle is closed at once.
			_event.CloseEvent();
			if (_isReloadSettings)
				return false;
			_isReloadSettings = true;

			// Old trace flags are captured before Load so a change can be detected after it.
			Boolean traceFile = Settings.AppParams.TraceFile;
			Boolean traceCache = Settings.AppParams.TraceCache;
			Settings.Load(true);
			// Drops cached culture and time zone data, so later formatting and local time use the
			// system's current settings.
			CultureInfo.CurrentCulture.ClearCachedData();//! Обязательно
			// The listener is rebuilt only when a trace flag changed; either flag being set keeps
			// file tracing on.
			if (traceFile != Settings.AppParams.TraceFile || traceCache != Settings.AppParams.TraceCache)
				SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
			LogWarning("Reload settings", watchdog);
			return true;
			#endregion Reload settings
		}

		#region Common methods

		/// <summary>
		/// Null-tolerant length: a null array counts as 0.
		/// </summary>
		public static Int32 Length<T>(T[] array)
		{
			Int32 result = 0;
			if (array != null)
				result = array.Length;
			return result;
		}

		/// <summary>
		/// The link state is printed under the StateDeviceUK label, and each value list gets its
		/// count in brackets first.
		/// </summary>
		public static string StateTMDAToStr(StateTMDA stateTMDA)
		{
			return string.Format("StateDeviceUK={0}, ValuesTS=({1}), ValuesTIT=({2}), ValuesTIR=({3})",
				SettingsAttribute.EnumToStr(stateTMDA.StateLink),
				ListValueTSToStr(stateTMDA.ValuesTS), ListValueTITToStr(stateTMDA.ValuesTIT),
				ListValueTIRToStr(stateTMDA.ValuesTIR));
		}

		/// <summary>
		/// A null device gives an empty string rather than an exception.
		/// </summary>
		public static string DeviceParamsToStr(DeviceParams deviceParams)
		{
			if (deviceParams == null)
				return string.Empty;
			return string.Format("DeviceID={0}, LineAddress=({1}), BaseAddress={2}, PeriodPollTS={3}, PeriodPollTIR={4}, ParamsTS=({5}), ParamsTIR=({6}), ParamsTIT=({7})",
				deviceParams.DeviceID, LineAddressToStr(deviceParams.LineAddress), deviceParams.BaseAddress, deviceParams.PeriodPollTS, deviceParams.PeriodPollTIR,
				ParamsToStr(deviceParams.ParamsTS),
				ParamsToStr(deviceParams.ParamsTIR),
				ParamsToStr(deviceParams.ParamsTIT));
		}

		/// <summary>
		/// Prefix is the full count, but output stops after 101 entries (i from 0 to 100); e.g. 150
		/// entries print "[150]", 101 entries, then " ...". A null array gives "[0]".
		/// </summary>
		private static string ParamsToStr(ParamsTS[] paramsTS)
		{
			Int32 count = 0;
			if (paramsTS != null)
				count = paramsTS.Length;
			string result = string.Format("[{0}]", count);
			if (paramsTS != null)
				for (Int32 i = 0; i < paramsTS.Length; i++)
				{
					if (i > 100)
					{
						result = result + " ...";
						break;
					}
					if (i > 0)
						result = result + ";";
					result = result + string.Format(" Number={0}, MinDelayImpulse={1}",
						paramsTS[i].Number, paramsTS[i].MinDelayImpulse);
				}
			return result;
		}

		private static string ParamsToStr(ParamsTIR[] paramsTIR)
		{
			Int32 count = 0;
			if (paramsTIR != null)
				count = paramsTIR.Length;
			string result = string.Format("[{0}]", count);
			if (paramsTIR != null)
				for (Int32 i = 0; i < paramsTIR.Length; i++)
				{
					if (i > 100)
					{
						result = result + " ...";
						break;
					}
					if (i > 0)
						result = result + ";";
					result = result + string.Format(" Number={0}, MeasureTime={1}, UseAbsoluteTime={2}, ShiftTime={3}, MinDelayImpulse={4}",
						paramsTIR[i].Number, paramsTIR[i].MeasureTime,
						paramsTIR[i].UseAbsoluteTime, paramsTIR[i].ShiftTime, paramsTIR[i].MinDelayImpulse);
				}
			return result;
		}

		private static string ParamsToStr(ParamsTIT[] paramsTIT)
		{
			Int32 count = 0;
			if (paramsTIT != null)
				count = paramsTIT.Length;
			string result = string.Format("[{0}]", count);
			if (paramsTIT != null)
				for (Int32 i = 0; i < paramsTIT.Length; i++)
				{
					if (i > 100)
					{
						result = result + " ...";
						break;
					}
					if (i > 0)
						result = result + ";";
					result = result + string.Format(" Number={0}, PollPeriod={1}, UseAbsoluteTime={2}, ShiftTime={3}, KoeffGain={4}, KoeffCalibr={5}, MaxMaxADC={6}, MaxADC={7}, MinADC={8}, MinMinADC={9}",
						paramsTIT[i].Number, paramsTIT[i].PollPeriod, paramsTIT[i].UseAbsoluteTime,
						paramsTIT[i].ShiftTime, paramsTIT[i].KoeffGain, paramsTIT[i].KoeffCalibr,
						paramsTIT[i].MaxMaxADC, paramsTIT[i].MaxADC, paramsTIT[i].MinADC, paramsTIT[i].MinMinADC);
				}
			return result;
		}

		/// <summary>
		/// Enum fields are cast to Int32 so their numeric values, not names, go into the log.
		/// </summary>
		private static string LineAddressToStr(LineAddress lineAddress)
		{
			string result = string.Format("LineType={0}, RS485Number={1}, IPAddress={2}, TcpPort={3}, IP485LineNumber={4}, RS232Number={5}, Baud={6}, Parity={7}, StopBits={8}, DataBits={9}",
				(Int32)lineAddress.LineType, lineAddress.RS485Number, lineAddress.IPAddress, lineAddress.TcpPort, lineAddress.IP485LineNumber,
				lineAddress.RS232Number, lineAddress.Baud, (Int32)lineAddress.Parity, (Int32)lineAddress.StopBits, lineAddress.DataBits);
			return result;
		}

		/// <summary>
		/// Unlike the parameter formatters, the value lists have no entry cap and use "; " between
		/// entries.
		/// </summary>
		private static string ListValueTSToStr(ValueTS[] valueTS)
		{
			if (valueTS == null)
				return "[0]";
			string result = string.Format("[{0}] ", valueTS.Length);
			for (Int32 i = 0; i < valueTS.Length; i++)
			{
				if (i > 0)
					result = result + "; ";
				result = result + string.Format("Number={0}, Value={1}", valueTS[i].Number, valueTS[i].Value);
			}
			return result;
		}

		private static string ListValueTITToStr(ValueTIT[] valueTIT)
		{
			if (valueTIT == null)
				return "[0]";
			string result = string.Format("[{0}] ", valueTIT.Length);
			for (Int32 i = 0; i < valueTIT.Length; i++)
			{
				if (i > 0)
					result = result + "; ";
				result = result + string.Format("Number={0}, Value={1}", valueTIT[i].Number, valueTIT[i].Value);
			}
			return result;
		}

		private static string ListValueTIRToStr(ValueTIR[] valueTIR)
		{
			if (valueTIR == null)
				return "[0]";
			string result = string.Format("[{0}] ", valueTIR.Length);
			for (Int32 i = 0; i < valueTIR.Length; i++)
			{
				if (i > 0)
					result = result + "; ";
				result = result + string.Format("Number={0}, Value={1}", valueTIR[i].Number, valueTIR[i].Value);
			}
			return result;
		}

		#endregion Common methods

		#region GetPath

		/// <summary>
		/// Windows CE and Unix use fixed absolute folders; elsewhere the CE path is rebuilt under
		/// the assembly folder with native separators and trimmed, giving the assembly folder plus
		/// Cache and TMDA.
		/// </summary>
		private static string GetCachePath()
		{
			if (API.IsWindowsCE())
				return TraceCacheDirectoryCE;
			else if (API.IsUnix())
				return TraceCacheDirectoryUX;
			return string.Format("{0}{1}{2}",
				GetCurrentPath(),
				Path.DirectorySeparatorChar,
				Common.TraceCacheDirectoryCE.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).
					Trim(Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Folder of the file behind the executing assembly's first module.
		/// </summary>
		private static string GetCurrentPath()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		}
		#endregion GetPath

	}
}
