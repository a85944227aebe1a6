/*
 * The TK-16L kernel module for this protocol, reporting module type 1500 and the settings1500.xml
 * description file. The constructor records the instance in a static for This and creates the
 * ProcessProtocol, which Init then hands back to the kernel as the network commands interface.
 * Init must run before DoWork. It fixes the directories in Common, creates them if absent, sets up
 * tracing and error logging, and then initialises the protocol. DoWork checks settings for reload
 * at most once per interval and drives the protocol on every call, while Close disposes the
 * protocol.
 */
namespace Quarerio.DM.ModbusUniversal {
	using System;
	using System.IO;
	using Quarerio.Common.Shared;
	using Quarerio.Public;
	using Quarerio.Public.TK_16L;

	/// <summary>
	/// Модуль обмена протокола ModbusUniversal для ТК-16L
	/// </summary>
	public class ModuleTK16L : TK16_L_Kernel_Device_Support_Module, IDisposable {
		/// <summary>
		/// Minimum milliseconds between settings reload checks in DoWork.
		/// </summary>
		private const int _periodReload = 1000;
		private readonly ProcessProtocol _protocol;
		private readonly Stopwatch _measureReload = Stopwatch.StartNew();
		/// <summary>
		/// Holds the most recently constructed instance; constructing a second one replaces it.
		/// </summary>
		private static ModuleTK16L _this;

		/// <summary>
		/// Модуль обмена протокола ModbusUniversal для ТК-16L
		/// </summary>
		public ModuleTK16L() {
			_this = this;
			this._protocol = new ProcessProtocol();
		}

		/// <summary>
		/// Уничтожить объект
		/// </summary>
		public void Dispose() {
		}

		/// <summary>
		/// Этот модуль
		/// </summary>
		public static ModuleTK16L This { get { return _this; } }

		/// <summary>
		/// Получить тип модуля
		/// </summary>
		public override ushort ModuleType() {
			return 1500;
		}

		/// <summary>
		/// Настроить контроллер обмена
		/// </summary>
		public override void Init(ITK16_L_Kernel_Serial_Ports_Functions kernelInterface, out ITK16_L_KDSM_Server_Protocol_Support networkCommandsInterface, ITK16_L_KDSM_Server_Protocol_Callback serverCallback, string initializationDataDirectory, string archiveDataDirectory, ITK16_L_WatchDog watchdog) {
			base.Init(kernelInterface, out networkCommandsInterface, serverCallback, initializationDataDirectory, archiveDataDirectory, watchdog);
			// Directories are stored in Common first, because the error listener path and
			// FileDescription are built from them.
			Common.InitDir = initializationDataDirectory;
			Common.ArchiveDir = archiveDataDirectory;
			// Overrides whatever base.Init put in the out parameter, so the kernel sends network
			// commands to the ProcessProtocol.
			networkCommandsInterface = this._protocol;

			if (!Directory.Exists(initializationDataDirectory))
				Directory.CreateDirectory(initializationDataDirectory);
			if (!Directory.Exists(archiveDataDirectory))
				Directory.CreateDirectory(archiveDataDirectory);

			// File or cache tracing turns tracing on; TCP tracing is a separate switch.
			Common.SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
			if (Settings.AppParams.TraceTCP)
				BelrilixTrace.AddTcpListener();
			Quarerio.Common.Shared.BelrilixDiagnose.AddErrorsListner(Path.Combine(Common.ArchiveDir, "errors1500.txt"));
			Common.Log(string.Empty, watchdog);

			Common.LogWarning(string.Format("******** START (version {0}) ********", Common.GetVersion()), watchdog);
			Common.Log(string.Format("Init, initDir={0}, archiveDir={1}", initializationDataDirectory, archiveDataDirectory), watchdog);
			// Runs last, after directories and logging are ready.
			this._protocol.Init(watchdog);
		}

		/// <summary>
		/// Выполнить обмен для приема-передачи данных
		/// </summary>
		public override void DoWork(ITK16_L_WatchDog watchdog) {
			// Example: with calls 400 ms apart, the checks at 400 and 800 ms are skipped, and the
			// call at 1200 ms reloads and restarts the stopwatch.
			if (this._measureReload.ElapsedMilliseconds >= _periodReload) {
				this._measureReload.Restart();
				Common.ReloadSettingsCheck(watchdog);
			}
			// The protocol is driven on every call, whether or not a reload check ran.
			this._protocol.DoWork(watchdog);
		}

		/// <summary>
		/// Закрыть модуль обмена
		/// </summary>
		public override void Close() {
			// The protocol is disposed before the module itself, and the closing entry is logged
			// with a null watchdog.
			this._protocol.Dispose();
			this.Dispose();
			Common.LogWarning("ModuleTK16L.Close", null);
		}

		/// <summary>
		/// Получить имя XML-файла, содержащего описание настроек модуля
		/// </summary>
		public override string FileDescription() {
			// Built from Common.InitDir, so it has the intended directory only after Init.
			return Path.Combine(Common.InitDir, "settings1500.xml");
		}

		internal ProcessProtocol Protocol {
			get { return this._protocol; }
		}
	}
}
