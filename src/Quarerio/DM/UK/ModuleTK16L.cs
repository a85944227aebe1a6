/*
 * Formats TK16L state records into single log lines, and plugs a module into the TK16_L kernel.
 * Init creates the init and archive directories, sets up tracing and error logging, then hands the
 * ProcessProtocol object back as the network command interface. Each DoWork call runs one protocol
 * step and, at most once per second, a settings reload check. Close disposes the protocol handler
 * and logs the shutdown.
 */
using System;
using System.IO;
using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;
using Quarerio.Public;

namespace Quarerio.DM.UK
{
    public static class LogHelper
    {
        /// <summary>
        /// Both arrays go through DataUtils.ObjectArrayToStr with a per-element formatter, and each
        /// formatted block is wrapped in parentheses.
        /// </summary>
        public static string StateParamsToStr(StateParams stateParams)
        {
            return string.Format("StateTIR=({0}), StateTIT=({1}), StateTU=({2})",
                DataUtils.ObjectArrayToStr<StateTIR>(stateParams.StateTIR, StateTIRToStr),
                DataUtils.ObjectArrayToStr<StateTIT>(stateParams.StateTIT, StateTITToStr),
                StateTUToStr(stateParams.StateTU));
        }

        public static string StateTUToStr(StateTU stateTU)
        {
            return string.Format("Mask={0}", stateTU.Mask);
        }

        /// <summary>
        /// A null element yields an empty string, so a null entry inside the TIT array prints as
        /// nothing.
        /// </summary>
        public static string StateTITToStr(StateTIT stateTIT)
        {
            if (stateTIT == null)
            {
                return string.Empty;
            }
            // Times pass through DataUtils.DateTimeToStr instead of the default DateTime
            // formatting.
            return string.Format("ParamsTIT=({0}), Number={1}, PollPhase={2}, PollPeriod={3}, LastTimePoll={4}, LastAccess={5}",
                ParamsTITToStr(stateTIT.ParamsTIT),
                stateTIT.Number,
                stateTIT.PollPhase,
                stateTIT.PollPeriod,
                DataUtils.DateTimeToStr(stateTIT.LastTimePoll),
                DataUtils.DateTimeToStr(stateTIT.LastAccess));
        }

        public static string ParamsTITToStr(ParamsTIT paramsTIT)
        {
            return string.Format("Number={0}, PollPeriod={1}, MaxADC={2}, MinADC={3}, UseAbsoluteTime={4}, ShiftTime={5}",
                paramsTIT.Number, paramsTIT.PollPeriod, paramsTIT.MaxADC, paramsTIT.MinADC,
                paramsTIT.UseAbsoluteTime, paramsTIT.ShiftTime);
        }

        /// <summary>
        /// Like the TIT formatter, this returns an empty string for a null element.
        /// </summary>
        public static string StateTIRToStr(StateTIR stateTIR)
        {
            if (stateTIR == null)
            {
                return string.Empty;
            }
            return string.Format("ParamsTIR=({0}), Number={1}, StartValue={2}, PollPhase={3}, PollPeriod={4}, LastTimePoll={5}, IsMeasure={6}, LastAccess={7}, LastValue={8}, BufferValue={9}, LastCheckOverflow={10}, PowerFail={11}",
                ParamsTIRToStr(stateTIR.ParamsTIR),
                stateTIR.Number,
                stateTIR.StartValue,
                stateTIR.PollPhase,
                stateTIR.PollPeriod,
                DataUtils.DateTimeToStr(stateTIR.LastTimePoll),
                stateTIR.IsMeasure,
                DataUtils.DateTimeToStr(stateTIR.LastAccess),
                stateTIR.LastValue,
                stateTIR.BufferValue,
                DataUtils.DateTimeToStr(stateTIR.LastCheckOverflow),
                stateTIR.PowerFail);
        }

        public static string ParamsTIRToStr(ParamsTIR paramsTIR)
        {
            return string.Format("Number={0}, MeasureTime={1}, UseAbsoluteTime={2}, ShiftTime={3}",
                paramsTIR.Number, paramsTIR.MeasureTime, paramsTIR.UseAbsoluteTime, paramsTIR.ShiftTime);
        }
    }

    public class ModuleTK16L : TK16_L_Kernel_Device_Support_Module, IDisposable
    {
        /// <summary>
        /// This timer starts at construction and measures the time since the last settings reload
        /// check.
        /// </summary>
        private readonly Stopwatch _measureReload = Stopwatch.StartNew();
        /// <summary>
        /// This is the minimum gap, in milliseconds, between settings reload checks in DoWork.
        /// </summary>
        private const int _periodReload = 1000;//[msec]
        private readonly ProcessProtocol _processProtocol;
        private ITK16_L_KDSM_Server_Protocol_Callback _serverCallback;
        /// <summary>
        /// Every constructor call overwrites this field, so This returns the most recently
        /// constructed instance, or null before any instance exists.
        /// </summary>
        private static ModuleTK16L _this;

        /// <summary>
        /// The instance is stored as This before the protocol handler is built, and the handler
        /// receives this module.
        /// </summary>
        public ModuleTK16L()
        {
            _this = this;
            _processProtocol = new ProcessProtocol(this);
        }

        public void Dispose()
        {}

        public static ModuleTK16L This
        {
            get
            {
                return _this;
            }
        }

        /// <summary>
        /// The file names errors37.txt and settings37.xml carry the same number.
        /// </summary>
        public override ushort ModuleType()
        {
            return 37;
        }

        internal ProcessProtocol ProcessProtocol
        {
            get
            {
                return _processProtocol;
            }
        }

        public override void Init(ITK16_L_Kernel_Serial_Ports_Functions kernelInterface, out ITK16_L_KDSM_Server_Protocol_Support networkCommandsInterface,
            ITK16_L_KDSM_Server_Protocol_Callback serverCallback, string initializationDataDirectory, string archiveDataDirectory, ITK16_L_WatchDog watchdog)
        {
            // The base Init runs first, and the next line overwrites its out value. Kernel network
            // commands therefore go to ProcessProtocol.
            base.Init(kernelInterface, out networkCommandsInterface, serverCallback, initializationDataDirectory, archiveDataDirectory, watchdog);
            networkCommandsInterface = _processProtocol;
            _serverCallback = serverCallback;

            // Common directories must be set before the error listener below, whose path is built
            // from Common.ArchiveDir.
            Common.InitDir = initializationDataDirectory;
            Common.ArchiveDir = archiveDataDirectory;
            if (!Directory.Exists(initializationDataDirectory))
            {
                Directory.CreateDirectory(initializationDataDirectory);
            }
            if (!Directory.Exists(archiveDataDirectory))
            {
                Directory.CreateDirectory(archiveDataDirectory);
            }
            // Tracing is on when either file tracing or cache tracing is enabled in the settings.
            Common.SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
            BelrilixDiagnose.AddErrorsListner(Path.Combine(Common.ArchiveDir, "errors37.txt"));
            Common.Log("", watchdog);
            Common.LogWarning(string.Format("******** START (version {0}) ********", Common.GetVersion()), watchdog);
            Common.Log(string.Format("Init, initDir={0}, archiveDir={1}", initializationDataDirectory, archiveDataDirectory), watchdog);
            // The protocol handler is initialised last, after logging is configured.
            _processProtocol.Init(watchdog);
        }

        public override void DoWork(ITK16_L_WatchDog watchdog)
        {
            _processProtocol.DoWork(watchdog);
            // For example, with calls at 400, 800 and 1200 ms, only the 1200 ms call checks. The
            // timer restarts before the check, so the next one falls due at about 2200 ms.
            if (_measureReload.ElapsedMilliseconds >= _periodReload)
            {
                _measureReload.Restart();
                Common.ReloadSettingsCheck(watchdog);
            }
        }

        public override void Close()
        {
            // The protocol handler is released before the final "Close" warning is logged with no
            // watchdog.
            _processProtocol.Dispose();
            Dispose();
            Common.LogWarning("Close", null);
        }

        public bool StartWatchdog(string name, uint refreshPeriod, out ITK16_L_WatchDog watchdog)
        {
            // Init must run first, because _serverCallback is only assigned there.
            return _serverCallback.StartModuleWatchDog(out watchdog, name, refreshPeriod);
        }

        public override string FileDescription()
        {
            // The path depends on Common.InitDir, which Init sets.
            return Path.Combine(Common.InitDir, "settings37.xml");
        }
    }
}
