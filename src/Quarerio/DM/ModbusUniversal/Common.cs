/*
 * Shared constants and helpers for the Modbus module: logging mirrored to an optional watchdog,
 * trace-file setup, a settings reload triggered by a named system event, and conversions between
 * the stored CommandParams and the CmndParams exchange type. It also builds string dumps for logs
 * and frames commands as Modbus RTU (CRC appended) or Modbus TCP (six-byte header prepended), and
 * it decodes TCP frames. ArchiveDir and InitDir are set to the assembly's directory when the class
 * is first touched. Trace paths read Settings.AppParams, so settings must be loaded before
 * GetLogPath or SetTrace runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.IO.Ports;
using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.ModbusUniversal
{
    public static class Common
    {
        //---------------------------------------------------
        //Общие параметры
        public const ushort ModuleType = 1500;
        public const string SettingsFileName = "settings1500.xml";
        public const string TraceFileName = "trace1500.txt";
        public const string ErrorsFileName = "errors1500.txt";
        public const string TraceCacheDirectoryCE = "/Cache/ModbusUniversal/"; //для WindowsCE всегда прямой слеш и в начале слеш
        public const string TraceCacheDirectoryUX = "/var/TK16L/ModbusUniversal/"; //для Unix всегда в начале слеш
        public const int MaxCountProcessCommands = 500;
        public const int MaxAnswerLength = 300;    //макисмальный размер ответа от Modubus-устройства
        public const int MaxCountAnswerConfirm = 3;//число попыток подтверждения состояния готовности к передаче данных
        public const int MaxResetCountAnswerConfirm = 10; //после этого кол-ва попыток сбрасывается связь
        public const int PortAccessTimeout = 60000; //таймаут в мс на открытие порта
        public const ushort TKTcpPort = 4660;

        /// <summary>
        /// Both directories are resolved once, at static initialization, from the location of the
        /// executing assembly.
        /// </summary>
        public static string ArchiveDir = GetCurrentPath();
        public static string InitDir = GetCurrentPath();

        //---------------------------------------------------
        #region Log

        public static void Log(string message, ITK16_L_WatchDog watchdog)
        {
            // Each Log variant writes to the diagnostics output and, when a watchdog is given,
            // also sets it as the current action with a level prefix; a null watchdog only skips
            // that second step.
            BelrilixDiagnose.WriteLine(message);
            if (watchdog != null) watchdog.SetCurrentAction(message);
        }
        public static void LogWarning(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteWarning(message);
            if (watchdog != null) watchdog.SetCurrentAction(String.Format("WARNING: {0}", message));
        }

        public static void LogError(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteError(message);
            if (watchdog != null) watchdog.SetCurrentAction(String.Format("ERROR: {0}", message));
        }

        /// <summary>
        /// Copies field by field, with arrays shared by reference rather than cloned. Trace,
        /// CheckValue, CheckValueList, RemoteAction, CmndModbusResult and ProcessData are not
        /// carried over.
        /// </summary>
        public static CmndParams CommandParamsToCmndParams(CommandParams commandParams)
        {
            CmndParams cmndParams = new CmndParams
                                        {
                                            CmndID = commandParams.CmndID,
                                            CmndModbus = commandParams.CmndModbus,
                                            OnePoll = commandParams.OnePoll,
                                            PermanentPoll = commandParams.PermanentPoll,
                                            PollPeriod = commandParams.PollPeriod,
                                            AnswerTimeout = commandParams.AnswerTimeout,
                                            Baudrate = commandParams.Baud,
                                            Parity = commandParams.Parity,
                                            StopBits = commandParams.StopBits,
                                            DataBits = commandParams.DataBits,
                                            Mask = commandParams.Mask,
                                            MaskOffset = commandParams.MaskOffset,
                                        };
            return cmndParams;
        }

        public static void LogException(string message, Exception exception, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteException(message, exception);
            if (watchdog != null) watchdog.SetCurrentAction(String.Format("EXCEPTION: {0}, Message={1}", message, exception.Message));
        }

        #endregion

        #region Trace

        /// <summary>
        /// TraceCache sends trace output to the platform cache directory; otherwise it goes to
        /// ArchiveDir next to the assembly.
        /// </summary>
        public static string GetLogPath()
        {
            return Settings.AppParams.TraceCache ? GetCachePath() : ArchiveDir;
        }

        public static void SetTrace(bool on)
        {
            // Removing the listener first means repeated calls replace the trace file instead of
            // stacking listeners, and calling with false simply turns file tracing off.
            BelrilixTrace.RemoveFileListener();
            if (on)
            {
                string path = Path.Combine(GetLogPath(), TraceFileName);
                BelrilixTrace.AddFileListener(path, Settings.AppParams.LogFileSize);
            }
        }

        /// <summary>
        /// Remembers that the current appearance of the reload event has already been handled.
        /// </summary>
        private static bool _isReloadSettings = false;

        private static readonly SynchronizeEvent _event = new SynchronizeEvent();

        /// <summary>
        /// Returns true only on the first call that sees the event after it was absent. While the
        /// event stays open, later calls return false. Once it disappears, the flag resets, so the
        /// next appearance triggers another reload.
        /// </summary>
        public static bool ReloadSettingsCheck(ITK16_L_WatchDog watchDog)
        {
            if (_event.OpenEvent("TK16L_RELOAD_SETTINGS") == false)
            {
                _isReloadSettings = false;
                return false;
            }
            // Only the handle opened for the check is closed; the event itself belongs to whoever
            // created it.
            _event.CloseEvent();

            if (_isReloadSettings) return false;
            _isReloadSettings = true;

            // The old trace switches are saved so trace listeners are rebuilt only when one of
            // them actually changes after the load.
            bool traceFile = Settings.AppParams.TraceFile;
            bool traceCache = Settings.AppParams.TraceCache;
            bool traceTCP = Settings.AppParams.TraceTCP;
            Settings.Load(true);
            // Drops cached culture data so number and date formats reflect any system changes.
            CultureInfo.CurrentCulture.ClearCachedData();
            if (traceFile != Settings.AppParams.TraceFile || traceCache != Settings.AppParams.TraceCache || traceTCP != Settings.AppParams.TraceTCP)
            {
                // The file listener is reset whenever TraceFile or TraceCache is on; with both
                // off, SetTrace(false) just removes it.
                SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
                if (Settings.AppParams.TraceTCP) BelrilixTrace.AddTcpListener();
            }
            LogWarning("Reload settings", watchDog);
            return true;
        }

        #endregion Trace

        #region Misc

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Returns an empty string for null input. Otherwise the output starts with the count, for
        /// example "[2] ", followed by the entries separated by "; ".
        /// </summary>
        public static string StateModbusListToStr(StateModbus[] stateModbus)
        {
            if (stateModbus == null) return string.Empty;
            string str = String.Format("[{0}] ", stateModbus.Length);
            for (int i = 0; i < stateModbus.Length; i++)
            {
                if (i > 0) str += "; ";
                str += String.Format("CmndParams=({0}), DateTime={1}, ResultCode={2}, CmndModbus=({3})",
                                     LogHelper.CmndParamsToStr(stateModbus[i].CmndParams),
                                     stateModbus[i].DateTime.DateTimeToStr(),
                                     stateModbus[i].ResultCode.EnumToStr(),
                                     stateModbus[i].СmndModbus.DataToStr());
            }
            return str;
        }

        /// <summary>
        /// Reverse of CommandParamsToCmndParams: fields not in CmndParams keep their constructor
        /// defaults, and the byte arrays are shared.
        /// </summary>
        public static CommandParams CmndParamsToCommandParams(DeviceParams deviceParams, CmndParams cmndParams)
        {
            CommandParams cmdParams  = new CommandParams
            {
                CmndID = cmndParams.CmndID,
                CmndModbus = cmndParams.CmndModbus,
                OnePoll = cmndParams.OnePoll,
                PermanentPoll = cmndParams.PermanentPoll,
                PollPeriod = cmndParams.PollPeriod,
                AnswerTimeout = cmndParams.AnswerTimeout,
                Baud = cmndParams.Baudrate,
                Parity = cmndParams.Parity,
                StopBits = cmndParams.StopBits,
                DataBits = cmndParams.DataBits,
                Mask = cmndParams.Mask,
                MaskOffset = cmndParams.MaskOffset,
            };
            // Init needs the device's line type to build the RTU or TCP frame, so the result is
            // ready to send only with the right deviceParams.
            cmdParams.Init(deviceParams);
            return cmdParams;
        }

        public static string CommandParamsToStr(CommandParams commandParams)
        {
            return String.Format("CmndID={0}, CmndModbus=({1}), OnePoll={2}, PermanentPoll={3}, PollPeriod={4}, AnswerTimeout={5}, Baud={6}, Parity={7}, StopBits={8}, DataBits={9}, Mask=({10}), MaskOffset={11}",
                commandParams.CmndID, BelrilixDiagnose.DataToStr(commandParams.CmndModbus), commandParams.OnePoll, commandParams.PermanentPoll,
                commandParams.PollPeriod, commandParams.AnswerTimeout, commandParams.Baud, commandParams.Parity,
                commandParams.StopBits, commandParams.DataBits, BelrilixDiagnose.DataToStr(commandParams.Mask), commandParams.MaskOffset);
        }

        public static string CheckValueParams2ListToStr(CheckValueParams2[] checkParamsList)
        {
            return DataUtils.ObjectArrayToStr(checkParamsList, CheckValueParams2ToStr);
        }

        public static string CheckValueParams2ToStr(CheckValueParams2 checkParams)
        {
            return String.Format("CmndID={0}, CheckType={1}, OffsetValue={2}, ValueType={3}, OrderData=({4}), DeltaValue={5}, MinValue={6}, MaxValue={7}",
                                 checkParams.CmndID, SettingsAttribute.EnumToStr(checkParams.CheckType), checkParams.OffsetValue,
                                 SettingsAttribute.EnumToStr(checkParams.ValueType), SettingsAttribute.EnumToStr(checkParams.OrderData), checkParams.DeltaValue,
                                 checkParams.MinValue, checkParams.MaxValue);
        }

        public static string CheckValueParamsToStr(CheckValueParams checkParams)
        {
            return String.Format("CheckValue={0}, OffsetValue={1}, DeltaValue={2}", checkParams.CheckValue, checkParams.OffsetValue, checkParams.DeltaValue);
        }

        /// <summary>
        /// Returns null for a null command. Otherwise it returns the command bytes followed by
        /// their CRC16, so a 6-byte command becomes an 8-byte frame.
        /// </summary>
        public static byte[] GetCommandRtu(byte[] cmnd)
        {
            byte[] rtu = null;
            if (cmnd == null) return null;
            
            UInt16 res = DataUtils.CRC16(cmnd, cmnd.Length);
            int index = 0;
            DataUtils.ArrayToData(cmnd, 0, ref rtu, ref index, cmnd.Length);
            // The byte-order flag here is false, while the TCP header fields use true; Modbus RTU
            // sends the CRC low byte first.
            DataUtils.UInt16ToData(res, ref rtu, ref index, false);
            return rtu;
        }

        /// <summary>
        /// Prefixes the command with a six-byte Modbus TCP header: transaction identifier, protocol
        /// identifier 0, and length, each written with the byte-order flag set to true. The command
        /// bytes are the RTU frame without CRC.
        /// </summary>
        public static byte[] GetCommandTcp(ushort cmndId, byte[] cmnd)
        {
            ushort length = (ushort)DataUtils.Length(cmnd); 
            // For a 6-byte command, this allocates 12 bytes and writes 6 into the length field at
            // offsets 4 and 5.
            byte[] tcp = new byte[6 + length];
            int index = 0;
            DataUtils.UInt16ToData(cmndId, ref tcp, ref  index, true);  //TransactionIdentifier (уникальный для каждой транзакции - к обработке не обязательно)
            DataUtils.UInt16ToData(0, ref tcp, ref index, true);        //ProtocolIdentifier = 0
            DataUtils.UInt16ToData(length, ref tcp, ref index, true);   //Length бит
            DataUtils.ArrayToData(cmnd, 0, ref tcp, ref  index, length); //команда по протоколу RTU

            return tcp;
        }

        /// <summary>
        /// Reverses GetCommandTcp for the bytes from offset to offset + count. It returns false if
        /// a header field cannot be read, the protocol identifier is not 0, the declared length
        /// does not fill the range exactly, or the body cannot be copied. cmndId may already be set
        /// when false is returned, and cmnd stays null when any check before the copy fails.
        /// </summary>
        public static bool DecodeCommandTcp(byte[] cmndFull, int offset, int count, out ushort cmndId, out byte[] cmnd)
        {
            cmnd = null;
            int index = offset;      
            if (!DataUtils.DataToUInt16(cmndFull, ref index, true, out cmndId))   //TransactionIdentifier (уникальный для каждой транзакции - к обработке не обязательно)
                return false;

            ushort protocolIdentifier;
            if (!DataUtils.DataToUInt16(cmndFull, ref index, true, out protocolIdentifier) || protocolIdentifier != 0)  //ProtocolIdentifier = 0
                return false;


            ushort length;
            if (!DataUtils.DataToUInt16(cmndFull, ref index, true, out length))                                         //Length бит
                return false;

            // The header must be followed by exactly length bytes. With offset 0 and count 12,
            // index is 6 after the header, so length must be 6; trailing or missing bytes reject
            // the frame.
            if (index + length != offset + count)
                return false;

            if (!DataUtils.DataToArray(cmndFull, ref index, ref cmnd, 0, length))                                       //команда по протоколу RTU
                return false;

            return true; 
        }

        #endregion Misc

        /// <summary>
        /// Windows CE and Unix use their fixed absolute directories. On other systems, the CE path
        /// is made relative to the assembly directory.
        /// </summary>
        private static string GetCachePath()
        {
            if (API.IsWindowsCE())
                return TraceCacheDirectoryCE;
            if (API.IsUnix())
            {
                //в Unix отладка только в Cache
                return TraceCacheDirectoryUX;
            }
            // Example on Windows: "/Cache/ModbusUniversal/" becomes "\Cache\ModbusUniversal\",
            // trimming gives "Cache\ModbusUniversal", and that is appended to the assembly
            // directory after one separator.
            return GetCurrentPath() + Path.DirectorySeparatorChar + TraceCacheDirectoryCE.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar);
        }

        private static string GetCurrentPath()
        {
            // Uses the full path of the assembly's first module, so the result is the folder the
            // module was loaded from.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }
    }
}
