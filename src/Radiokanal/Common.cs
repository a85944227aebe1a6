/*
 * Static helpers for the radio-channel program: setting up trace output, reloading settings when a
 * named event signals it, and checking serial-port buffer parameters. AddTraceListners removes the
 * console, file and TCP listeners before adding them from current settings, so it can run again
 * after a reload. CheckComPortBuffer compares the registry values of the chosen COM port with
 * fixed sizes. When they differ, or a stale section exists, it rewrites the Radiokanal section of
 * an XML registry file on flash, saves it, starts a watchdog and logs a reboot. The static
 * constructor enables buffer-allocation optimisation in the shared data utilities before any
 * member is used.
 */
using System;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Common;
using Quarerio.TK_16L.Common;
using TK_16L = Quarerio.TK_16L;
using RK = Quarerio.TK_16L.RK;

namespace Radiokanal
{
    /// <summary>
    /// Вспомогательные функции.
    /// </summary>
    public static class Common
    {
        #region Private members

        /// <summary>
        /// Registry subkeys under HKEY_LOCAL_MACHINE for COM1 and COM2; any other port has no
        /// subkey and gets no parameters written.
        /// </summary>
        private const string _subKeyCOM1 = @"Drivers\BuiltIn\AT91_Serial0";
        private const string _subKeyCOM2 = @"Drivers\BuiltIn\AT91_Serial2";

        private const string _paramTxBufferSize = "txBufferSize";
        private const string _paramRxBufferSize = "rxBufferSize";
        /// <summary>
        /// The same name is used for the registry read and for building the XPath, so the two
        /// always refer to the same value.
        /// </summary>
        private const string _paramRxThreshold = "rxThresold";

        /// <summary>
        /// Expected value for both tx and rx buffer sizes. It is written to XML as hex, so 16
        /// becomes "10".
        /// </summary>
        private const UInt16 _bufferSize = 16;
        /// <summary>
        /// Expected rx threshold; written as hex "8".
        /// </summary>
        private const UInt16 _thresholdBuffer = 8;

        private const string _pathRegXml = "\\NANDFLASH\\reg.xml";
        private const string _xpathRoot = "Configuration/Radiokanal";
        /// <summary>
        /// {0} is the subkey and {1} the value name; the path selects a dword value of that key
        /// inside the Radiokanal section.
        /// </summary>
        private const string _xpathParam = "Configuration/Radiokanal/REGEDIT4X/CKEY[@path=\"HKEY_LOCAL_MACHINE\\{0}\"]/KVAL[@name=\"{1}\" and @type=\"dword\"]";
        #endregion

        public const string SettingsFileName = "settings.xml";
        public const string TraceFileName = "traceRK.txt";
        public const string ErrorsFileName = "errorsRK.txt";

        public const int PauseOnStart = 20000;
        public const string TraceCacheDirectory = "Cache/Radiokanal/";

        static Common()
        {
            // Runs once, before any member of this class is first used.
            DataUtils.OptimizeBufferAlloc = true;
        }

        /// <summary>
        /// True once a reload has been done for the current signal. It is cleared when the event
        /// can no longer be opened, so the next signal causes a new reload.
        /// </summary>
        private static bool _isReloadSettings = false;
        private static readonly SynchronizeEvent _eventReloadSettings = new SynchronizeEvent();

        
        /// <summary>
        /// Добавить слушателя отладочного вывода.
        /// </summary>
        public static void AddTraceListners(string[] args)
        {
            BelrilixTrace.RemoveConsoleListener();
            BelrilixTrace.RemoveFileListener();
            BelrilixTrace.RemoveTcpListener();
            
            
            // The file listener is enabled by the TraceFile setting, the TraceCache setting or a
            // -trace argument; in every case it writes into TraceCacheDirectory.
            if (TK_16L.Kernel.Settings.Radiokanal.TraceFile || ExistArgument(args, "-trace") || TK_16L.Kernel.Settings.Radiokanal.TraceCache)
                BelrilixTrace.AddFileListener(System.IO.Path.Combine(TraceCacheDirectory, TraceFileName));

            if (TK_16L.Kernel.Settings.Radiokanal.TraceTCP)
                BelrilixTrace.AddTcpListener();

            // Unlike the other listeners, the errors listener does not depend on settings and goes
            // to the application's trace directory.
            BelrilixDiagnose.AddErrorsListner(System.IO.Path.Combine(TK_16L.Kernel.Settings.AppParams.TraceFileDirectory, ErrorsFileName));
        }

        /// <summary>
        /// Проверить на необходимость перечитать настройки.
        /// </summary>
        /// <returns>Признак давлись настройки.</returns>
        public static bool ReloadSettingsCheck(string[] args)
        {
            // The reload is signalled only by the existence of the named event. If it cannot be
            // opened there is nothing to do, and the latch is reset.
            if (!(_eventReloadSettings.OpenEvent("TK16L_RELOAD_SETTINGS")))
            {
                _isReloadSettings = false;
                return false;
            }

            // The handle is closed at once, because only the event's existence matters here.
            _eventReloadSettings.CloseEvent();

            // While the event keeps existing, repeated calls return true once and then false.
            // After it disappears and reappears, they return true again.
            if (_isReloadSettings)
                return false;

            _isReloadSettings = true;

            // Trace flags are saved before Load, so the listeners are rebuilt only when one of the
            // three changed.
            bool traceFile = TK_16L.Kernel.Settings.Radiokanal.TraceFile;
            bool traceCache = TK_16L.Kernel.Settings.Radiokanal.TraceCache;
            bool traceTCP = TK_16L.Kernel.Settings.Radiokanal.TraceTCP;

            TK_16L.Kernel.Settings.Load();
            // Drops cached culture data so formatting uses the current regional settings
            // afterwards.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            if (traceFile != TK_16L.Kernel.Settings.Radiokanal.TraceFile || traceCache != TK_16L.Kernel.Settings.Radiokanal.TraceCache ||
                traceTCP != TK_16L.Kernel.Settings.Radiokanal.TraceTCP)
            {
                AddTraceListners(args);
            }

            BelrilixDiagnose.WriteWarning("Reload settings");
            return true;
        }

        /// <summary>
        /// Проверить правильность установки параметров buffer size COM порта и сбросить после изменения.
        /// </summary>
        public static void CheckComPortBuffer(RK.RK_Modem_Support.eRK_Modem_Type modemType, BelrilixComName comName, RK.RK_Modem_Support.ModemBaudRate baudRate)
        {
            try
            {
                BelrilixDiagnose.WriteLine("Common.CheckComPortBuffer, ModemType={0}, ComName={1}, BaudRate={2}", SettingsAttribute.EnumToStr(modemType), SettingsAttribute.EnumToStr(comName),
                    SettingsAttribute.EnumToStr(baudRate));

                bool writeParams = false;
                XPathXml xpathXml = new XPathXml(_pathRegXml);
                string subKey = string.Empty;

                // Only a Classic modem on a named port at 1200 baud needs the fixed buffer values.
                // For any other setup, the Radiokanal section is expected to be absent.
                if (modemType == RK.RK_Modem_Support.eRK_Modem_Type.Classic && comName != BelrilixComName.None && baudRate == RK.RK_Modem_Support.ModemBaudRate.br1200)
                {
                    if (comName == BelrilixComName.COM1)
                        subKey = _subKeyCOM1;
                    else if (comName == BelrilixComName.COM2)
                        subKey = _subKeyCOM2;

                    if (!string.IsNullOrEmpty( subKey))
                    {
                        // Opened read-only. If the key is missing, writeParams stays false and
                        // nothing is written.
                        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, false);
                        if (rk != null)
                        {
                            // A missing value reads as 0, which differs from the expected size and
                            // forces a rewrite.
                            UInt16 txBufferSize = Convert.ToUInt16(rk.GetValue(_paramTxBufferSize, 0));
                            if (txBufferSize != _bufferSize)
                                writeParams = true;

                            UInt16 rxBufferSize = Convert.ToUInt16(rk.GetValue(_paramRxBufferSize, 0));
                            if (rxBufferSize != _bufferSize)
                                writeParams = true;

                            UInt16 rxThreshold = Convert.ToUInt16(rk.GetValue(_paramRxThreshold, 0));
                            if (rxThreshold != _thresholdBuffer)
                                writeParams = true;

                            rk.Close();

                            BelrilixDiagnose.WriteLine( string.Format("Common.CheckComPortBuffer, TxBufferSize={0}, RxBufferSize={1}, RxThreshold={2}", txBufferSize, rxBufferSize, rxThreshold));
                        }
                    }
                }
                else
                {
                    // In the other setups, a leftover Radiokanal section counts as a mismatch. It
                    // is removed below, and nothing new is added because subKey is empty.
                    if (xpathXml.GetNode(_xpathRoot, false) != null)
                        writeParams = true;
                }

                if (!writeParams)
                {
                    BelrilixDiagnose.WriteLine("Common.CheckComPortBuffer - OK");
                    return;
                }

                // The whole section is cleared first, so entries for the other port do not remain.
                xpathXml.RemoveValues(_xpathRoot);

                if (!string.IsNullOrEmpty(subKey))
                {
                    string xpath = string.Format(_xpathParam, subKey, _paramTxBufferSize);
                    WriteXmlParam(xpathXml, xpath, _bufferSize.ToString("X"));

                    xpath = string.Format(_xpathParam, subKey, _paramRxBufferSize);
                    WriteXmlParam(xpathXml, xpath, _bufferSize.ToString("X"));

                    xpath = string.Format(_xpathParam, subKey, _paramRxThreshold);
                    WriteXmlParam(xpathXml, xpath, _thresholdBuffer.ToString("X"));
                }

                // Reached only when something must change; saving is followed by the watchdog
                // start and a warning announcing a reboot.
                xpathXml.SaveSettings();

                TTK16L_WatchDog watchDog = new TTK16L_WatchDog("Radiokanal_SetParams_Watchdog", 3000);
                watchDog.Start();

                BelrilixDiagnose.WriteWarning(string.Format("Common.CheckComPortBuffer - OK, Set COM params, ModemType={0}, ComName={1}, Reboot ...", SettingsAttribute.EnumToStr(modemType),
                         SettingsAttribute.EnumToStr(comName)));
            }
            catch (Exception ex)
            {
                // Any registry or XML failure is logged and swallowed; the caller receives no
                // result.
                BelrilixDiagnose.WriteException("Common.CheckComPortBuffer", ex);
            }
        }

        // Записать в XML параметр. //
        private static void WriteXmlParam(XPathXml xpathXml, string xpath, string value)
        {
            // Queried with true, unlike the false used for the existence check above; a null node
            // is skipped.
            System.Xml.XmlNode node = xpathXml.GetNode(xpath, true);
            if (node != null)
            {
                // An element takes the text as its content; an attribute or other node takes it as
                // its value.
                if ( node.NodeType == System.Xml.XmlNodeType.Element)
                    node.InnerText = value;
                else
                    node.Value = value;
            }
        }

        // Существует ли указанный аргумент в командной строке. //
        private static bool ExistArgument(string[] args, string arg)
        {
            // A whole argument must match exactly, case included. args must not be null, since its
            // Length is read.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == arg)
                    return true;
            }

            return false;
        }
    }
}
