/*
 * Entry point through which the kernel drives the radio port module. The constructor stores the
 * instance in a static field and creates the protocol processor. Init hands that processor back as
 * the network command handler, creates the data directories, starts tracing and the errors log,
 * then initializes the processor. DoWork runs the processor on each call and checks for a settings
 * reload at most once per second; Close disposes the processor.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using Quarerio.Protocols.TK16L;
using Quarerio.Public.Exceptions;
using System.Net.Sockets;
using FPT = Quarerio.Common.Shared.BelrilixDiagnose;
using Quarerio.Public.TK_16L;
using Quarerio.DM.RadioPort;
using Quarerio.Common.Shared;


namespace Quarerio.DM.RadioPort
{
    public class ModuleTK16L : TK16_L_Kernel_Device_Support_Module, IDisposable
    {
        /// <summary>
        /// Minimum interval between settings reload checks, in milliseconds.
        /// </summary>
        private const int _periodReload = 1000;

        public ModuleTK16L()
        {
            // Exposed through This; each new instance replaces the stored one.
            _this = this;

            _processProtocol = new ProcessProtocol();
        }

        public void Dispose()
        {
        }

        public static ModuleTK16L This
        {
            get { return _this; }
        }

        public override ushort ModuleType()
        {
            return Common.ModuleType;
        }

        internal ProcessProtocol ProcessProtocol
        {
            get { return _processProtocol; }
        }

        public override void Init(
            ITK16_L_Kernel_Serial_Ports_Functions kernelInterface, 
            out ITK16_L_KDSM_Server_Protocol_Support networkCommandsInterface, 
            ITK16_L_KDSM_Server_Protocol_Callback serverCallback,
            string initializationDataDirectory,
            string archiveDataDirectory,
            ITK16_L_WatchDog watchdog
            )
        {
            base.Init(kernelInterface, out networkCommandsInterface, serverCallback, initializationDataDirectory, archiveDataDirectory, watchdog);

            // Overwrites what the base set, so network commands from the server go to the protocol
            // processor.
            networkCommandsInterface = _processProtocol;
            _serverCallback = serverCallback;

            // Directories from the kernel replace the assembly-folder defaults and are created if
            // absent, before the trace and errors files are opened inside them.
            Common.InitDir = initializationDataDirectory;
            Common.ArchiveDir = archiveDataDirectory;
            if(!Directory.Exists(initializationDataDirectory))
            {
                Directory.CreateDirectory(initializationDataDirectory);
            }
            if(!Directory.Exists(archiveDataDirectory))
            {
                Directory.CreateDirectory(archiveDataDirectory);
            }
            Common.SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
            BelrilixDiagnose.AddErrorsListner(Path.Combine(Common.ArchiveDir, Common.ErrorsFileName));
            
            Common.Log("", watchdog);
            Common.LogWarning(string.Format("******** START (version {0}) ********", Common.GetVersion()), watchdog);
            Common.Log(string.Format("Init, InitDir={0}, ArchiveDir={1}", initializationDataDirectory, archiveDataDirectory), watchdog);

            _processProtocol.Init(watchdog);
        }

        public override void DoWork(ITK16_L_WatchDog watchdog)
        {
            _processProtocol.DoWork(watchdog);

            // The stopwatch runs from construction, so the first check can come on the first
            // DoWork call; restarting it before the check measures the next interval from here.
            if (_measureReload.ElapsedMilliseconds >= _periodReload)
            {
                _measureReload.Restart();

                Common.ReloadSettingsCheck(watchdog);
            }
        }

        public override void Close()
        {
            _processProtocol.Dispose();
            this.Dispose();
            Common.LogWarning("Close", null);
        }

        /// <summary>
        /// Uses the server callback saved in Init, so it must not be called before Init.
        /// </summary>
        public bool StartWatchdog(string name, uint refreshPeriod, out ITK16_L_WatchDog watchdog)
        {
            return _serverCallback.StartModuleWatchDog(out watchdog, name, refreshPeriod);
        }

        public override string FileDescription()
        {
            return Path.Combine(Common.InitDir, Common.SettingsFileName);
        }

        private Quarerio.Public.Stopwatch _measureReload = Quarerio.Public.Stopwatch.StartNew();

        private ProcessProtocol _processProtocol;
        private ITK16_L_KDSM_Server_Protocol_Callback _serverCallback;

        private static ModuleTK16L _this;
    }
}
