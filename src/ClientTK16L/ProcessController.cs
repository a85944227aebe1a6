/*
 * Scans a range of IPv4 addresses for controllers and collects, for each one that answers, its
 * connection settings plus the configuration of each device module it hosts. SearchControllers
 * packs its inputs into an ArgumentsSearchControllers object and hands it to RunTask. RunTask
 * shows a modal progress dialog on the UI thread while a BackgroundWorker runs
 * SearchControllersThread. That worker pings each address, connects through the shared
 * _controllerParams, reads a folder path from the remote registry, lists that folder and, for each
 * module DLL family found, calls a ReadConfig* method. Each ReadConfig* method sends an
 * asynchronous request and blocks on _eventReadConfig until its On* callback stores the result in
 * shared fields and signals it.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using RemoteAdmin.Client;
using RemoteAdmin.Protocol;
using Quarerio.Common.Shared;
using Quarerio.Energy;
using Quarerio.Energy.IO;
using Quarerio.Energy.PLC.IO;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.DM.UK;
using Quarerio.DM.TMDA;
using Quarerio.DM.PIKA16;
using System.Collections.Generic;
using Quarerio.DM.RadioPort;
using Quarerio.DM.ModbusUniversal;

namespace ClientTK16L
{
    /// <summary>
    /// Holds one ControllerParams connection that is disconnected and re-pointed at every scanned
    /// address in turn, plus the result fields filled by the module callbacks; Dispose releases
    /// that connection.
    /// </summary>
    public class ProcessController : IDisposable
    {
        /// <summary>
        /// State passed to the background worker. Header titles the progress dialog, and RunTask
        /// sets ProcessShow before the worker starts. Silent suppresses the error dialog in the
        /// worker's outer catch. Result is written by the worker and read by the caller after
        /// RunTask returns.
        /// </summary>
        public class Arguments
        {
            public String Header = String.Empty;
            public String IpAddress = "127.0.0.1";
            public Int32 Port;
            public IQuarerioProcessShow ProcessShow;
            public Boolean Silent;
            public Boolean Result;
        }

        /// <summary>
        /// Single connection shared by the search loop and all ReadConfig* methods, so module reads
        /// always target the address currently being scanned.
        /// </summary>
        private readonly ControllerParams _controllerParams = new ControllerParams();
        /// <summary>
        /// Result fields written by the On* callbacks and read by the ReadConfig* method waiting on
        /// _eventReadConfig; _resultErrorCode and _resultException are shared by every module type,
        /// so each callback overwrites both.
        /// </summary>
        private ENERGY_STRUCTURE _resultEnergy;
        private ErrorCode _resultErrorCode;
        private TMy_Exception _resultException;
        private Quarerio.DM.UK.DeviceParams _resultDeviceParamsUK;
        private Quarerio.DM.TMDA.DeviceParams[] _resultDevicesParamsTMDA;
        private Quarerio.DM.PIKA16.DeviceParams[] _resultDevicesParamsPIKA16;
        private Quarerio.DM.RadioPort.DeviceParams[] _resultDevicesParamsRP;
        private Quarerio.DM.ModbusUniversal.DeviceParams[] _resultDevicesParamsModbus;
        private PLC_DESC _resultConfigPLC;
        /// <summary>
        /// Starts unsignalled and is reset before each configuration request, so a wait returns
        /// true only after a callback signals it, and false when the timeout expires first.
        /// </summary>
        private readonly ManualResetEvent _eventReadConfig = new ManualResetEvent(false);

        public ProcessController()
        {
            IsCancel = false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            _controllerParams.Dispose();
        }

        #endregion

        /// <summary>
        /// Reset to false by RunTask at the start of each operation and set to true by Cancel when
        /// the progress dialog reports a cancel, so callers can tell a cancelled search from a
        /// failed one after SearchControllers returns.
        /// </summary>
        public Boolean IsCancel { get; set; }

        #region Поиск контроллеров

        /// <summary>
        /// Search-specific inputs plus SearchResult, which the worker creates if null and fills
        /// with one entry per address that answered ping and accepted a connection.
        /// </summary>
        private class ArgumentsSearchControllers : Arguments
        {
            public Int32 PortRemoteAdmin;
            public Int32 PortTK16L;
            public UInt16 PingTimeout;
            public UInt16 Timeout;
            public List<SearchControllerResult> SearchResult;
            public String StartIpAddress = String.Empty;
            public String EndIpAddress = String.Empty;
            public String Password = String.Empty;

            public ArgumentsSearchControllers()
            {
            }
        }

        /// <summary>
        /// Blocks the caller until the search has finished, then returns the worker's Result and
        /// list. Result stays false after any exception or cancellation. Timeout and pingTimeout
        /// are both used as millisecond waits.
        /// </summary>
        public Boolean SearchControllers(Form owner, String startIpAddress, String endIpAddress, int portTK16L,
                                         Int32 portRemoteAdmin, String password, UInt16 timeout, UInt16 pingTimeout,
                                         Boolean silent, out List<SearchControllerResult> searchResult)
        {
            var arguments = new ArgumentsSearchControllers
            {
                Header = "Поиск контроллеров TK16L",
                StartIpAddress = startIpAddress,
                EndIpAddress = endIpAddress,
                PortTK16L = portTK16L,
                PortRemoteAdmin = portRemoteAdmin,
                Password = password,
                Timeout = timeout,
                PingTimeout = pingTimeout,
                Silent = silent,
                Result = false
            };

            // RunTask returns when the modal progress dialog closes; the worker calls
            // ProcessShow.Completed in its finally block, and only then are SearchResult and
            // Result read here.
            RunTask(arguments, SearchControllersThread);

            searchResult = arguments.SearchResult;

            return arguments.Result;
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. A failure tied to one address (no ping reply,
        /// refused connection, or a failed registry or folder read) skips that address and moves
        /// on. An exception from any step stops the whole scan with Result false. If the user has
        /// cancelled, either catch returns without logging the exception.
        /// </summary>
        private void SearchControllersThread(object sender, DoWorkEventArgs e)
        {
            var arguments = (ArgumentsSearchControllers) e.Argument;
            arguments.Result = false;

            // Reuses a caller-supplied list if present; clearing it drops entries from any earlier
            // run.
            if (arguments.SearchResult == null)
            {
                arguments.SearchResult = new List<SearchControllerResult>();
            }

            arguments.SearchResult.Clear();

            var commandInfo = String.Format("StartIpAddress={0}, EndIpAddress={1}, PortTK16L={2}, PortRemoteAdmin={3}, Timeout={4}",
              arguments.StartIpAddress, arguments.EndIpAddress, arguments.PortTK16L, arguments.PortRemoteAdmin, arguments.Timeout);

            try
            {
                Boolean result = true;
                // Addresses are turned into integers so the range can be walked with ++; an
                // address that does not parse converts to 0.
                int StartIpAddressInt = StrIpToInt(arguments.StartIpAddress);
                int EndIpAddressInt = StrIpToInt(arguments.EndIpAddress);
                // One Ping instance is reused for every address in the range.
                Ping pingSender = new Ping();

                for (Int32 ipAddress = StartIpAddressInt; ipAddress <= EndIpAddressInt; ipAddress++)
                {
                    string IpAddress = IntIpToStr(ipAddress);
                    String commandInfoIpAddress = String.Format("Сканирование {0}", IpAddress);
                    String commandInfoDevice = String.Format("IpAddress={0}, PortTK16L={1}, PortRemoteAdmin={2}, Timeout={3}",
                                                             IpAddress, arguments.PortTK16L, arguments.PortRemoteAdmin, arguments.Timeout);

                    try
                    {
                        Int32 value = 0;
                        if (StartIpAddressInt != EndIpAddressInt)
                        {
                            value = ((ipAddress - StartIpAddressInt) * 100) / (EndIpAddressInt - StartIpAddressInt);
                        }
                        arguments.ProcessShow.ShowInfo(commandInfoIpAddress, value);

                        SearchControllerResult searchItemResult = new SearchControllerResult();

                        Common.Log(String.Format("Ping ... , {0}", commandInfoDevice));
                        // PingTimeout is the reply wait in milliseconds; an address without a
                        // successful reply is skipped before any connection is attempted.
                        PingReply reply = pingSender.Send(IpAddress, arguments.PingTimeout);
                        if ((reply == null) || (reply.Status != IPStatus.Success))
                        {
                            Common.Log(String.Format("Ping - Fail , {0}", commandInfoDevice));
                            continue;
                        }
                        Common.Log(String.Format("Ping - OK , {0}", commandInfoDevice));

                        Common.Log(String.Format("Подключение ..., {0}", commandInfoDevice));
                        // Drops any connection left open by a previous address that ended with
                        // continue, before the shared connection is re-pointed.
                        _controllerParams.Disconnect();
                        _controllerParams.IPAddress = IpAddress;
                        _controllerParams.PortTK16L = arguments.PortTK16L;
                        _controllerParams.PortRemoteAdmin = arguments.PortRemoteAdmin;
                        // A failed connection skips the address, so only controllers that accept a
                        // connection appear in the results.
                        if (!(_controllerParams.Connect(false)))
                        {
                            Common.LogWarning(String.Format("Подключение - Fail, {0}", commandInfoDevice));
                            continue;
                        }
                        // Connection settings are recorded before module detection, so an entry is
                        // added even if no module configuration can be read.
                        searchItemResult.IpAddress = _controllerParams.IPAddress;
                        searchItemResult.PortTK16L = arguments.PortTK16L;
                        searchItemResult.PortRemoteAdmin = arguments.PortRemoteAdmin;
                        searchItemResult.Timeout = arguments.Timeout;
                        Common.Log(String.Format("Подключение - ОК, {0}", commandInfoDevice));

                        RegistryValueType registyValueType;
                        Object value1;
                        // The remote registry value names the folder holding the controller's
                        // application modules; its listing decides which configuration readers
                        // run.
                        if (!_controllerParams.ProcessProtocol.ReadRegistryKey("Чтение списка модулей", RegistryRoot.HKEY_LOCAL_MACHINE,
                            @"Software\NPF QUARERIO\TK16L", "StartUpFolder", true, out registyValueType, out value1))
                        {
                            Common.LogError(String.Format("Ошибка чтения списка модулей, {0}", commandInfoDevice));
                            continue;
                        }

                        String folder = Convert.ToString(value1);
                        Common.Log(String.Format("Чтение каталога приложений - OK, ValueType={0}, Value={1}", SettingsAttribute.EnumToStr(registyValueType), value1));

                        String files;
                        if (!(_controllerParams.ProcessProtocol.Browse(folder, false, 1024, true, true, out files)))
                        {
                            Common.LogError(String.Format("Ошибка чтения списка модулей, {0}", commandInfoDevice));
                            continue;
                        }

                        // Each module family is detected by any of its DLL variants, and matching
                        // families are read in this fixed order. Each successful read appends one
                        // params object to searchItemResult.Params. A failing reader only logs, so
                        // the entry is still added.
                        ICollection<String> compontents = Common.GetFiles(files);

                        if (compontents.Contains("Quarerio.DM.Energy.dll") || compontents.Contains("Quarerio.DM.Energy.CF35.dll") ||
                            compontents.Contains("Quarerio.DM.Energy.MONO.dll") || compontents.Contains("Quarerio.DM.Energy.PKE.dll") ||
                            compontents.Contains("Quarerio.DM.Energy.INCOTEX.M250.dll") || compontents.Contains("Quarerio.DM.Energy.M234.dll"))
                        {
                            ReadConfigEnergy(commandInfoDevice, arguments.Timeout, ref searchItemResult);
                        }
                        if (compontents.Contains("Quarerio.DM.UK.dll") || compontents.Contains("Quarerio.DM.UK.CF35.dll") ||
                            compontents.Contains("Quarerio.DM.UK.MONO.dll"))
                        {
                            ReadConfigUK(commandInfoDevice, arguments.Timeout, ref searchItemResult);
                        }
                        if (compontents.Contains("Quarerio.DM.TMDA.dll") || compontents.Contains("Quarerio.DM.TMDA.CF35.dll") ||
                            compontents.Contains("Quarerio.DM.TMDA.MONO.dll"))
                        {
                            ReadConfigTMDA(commandInfoDevice, arguments.Timeout, ref searchItemResult);
                        }
                        if (compontents.Contains("Quarerio.DM.PIKA16.dll") || compontents.Contains("Quarerio.DM.PIKA16.CF35.dll") ||
                            compontents.Contains("Quarerio.DM.PIKA16.MONO.dll"))
                        {
                            ReadConfigPIKA16(commandInfoDevice, arguments.Timeout, ref searchItemResult);
                        }
                        if (compontents.Contains("Quarerio.DM.RadioPort.dll") || compontents.Contains("Quarerio.DM.RadioPort.CF35.dll") ||
                            compontents.Contains("Quarerio.DM.RadioPort.MONO.dll"))
                        {
                            ReadConfigRP(commandInfoDevice, arguments.Timeout, ref searchItemResult);
                        }
                        if (compontents.Contains("Quarerio.DM.ModbusUniversal.dll") || compontents.Contains("Quarerio.DM.ModbusUniversal.CF35.dll") ||
                            compontents.Contains("Quarerio.DM.ModbusUniversal.MONO.dll"))
                        {
                            ReadConfigModbus(commandInfoDevice, arguments.Timeout, ref searchItemResult);
                        }
                        if (compontents.Contains("Quarerio.DM.PLC.dll") || compontents.Contains("Quarerio.DM.PLC.CF35.dll") ||
                            compontents.Contains("Quarerio.DM.PLC.MONO.dll") || compontents.Contains("Quarerio.DM.PLC.INCOTEX.M250.dll"))
                        {
                            ReadConfigPLC(commandInfoDevice, arguments.Timeout, ref searchItemResult);
                        }

                        // Disconnects before adding the entry, so the next address starts from a
                        // closed connection.
                        _controllerParams.Disconnect();
                        arguments.SearchResult.Add(searchItemResult);
                    }
                    catch (ThreadAbortException)
                    {
                        Cancel(arguments.ProcessShow);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Disconnects first so a failed address never leaves the shared connection
                        // open. If the user had requested cancel, the exception is treated as the
                        // cancel and not logged. Otherwise the scan stops at this address, and the
                        // entries found so far stay in SearchResult.
                        _controllerParams.Disconnect();
                        if (Cancel(arguments.ProcessShow))
                        {
                            return;
                        }
                        Common.LogException(String.Format("{0}, {1}", commandInfoIpAddress, commandInfoDevice), ex);
                        result = false;
                        break;
                    }
                }

                // Reached when the loop ends normally or after break; the progress shows 100 in
                // both cases.
                arguments.ProcessShow.ShowInfo("Поиск контроллеров TK16L", 100);
                arguments.Result = result;
                if (result)
                {
                    Common.Log(String.Format("{0} - OK, {1}", "Поиск контроллеров TK16L", commandInfo));
                }
                else
                {
                    Common.LogWarning(String.Format("{0} - Fail, {1}", "Поиск контроллеров TK16L", commandInfo));
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-address try, such as converting the addresses or
                // creating the Ping object; the exception is passed to ShowException with its show
                // flag set to the inverse of Silent.
                _controllerParams.Disconnect();
                if (Cancel(arguments.ProcessShow))
                {
                    return;
                }
                Common.ShowException(Main.This, String.Format("{0}, {1}", "Поиск контроллеров TK16L", commandInfo), ex, !arguments.Silent);
            }
            finally
            {
                // Runs on every exit path, including cancellation, so the progress dialog is
                // always told the work is over.
                arguments.ProcessShow.Completed();
            }
        }

        /// <summary>
        /// Registers the callback, resets the event, sends the request with the portion size from
        /// Common.GetMaxPortionSize, then waits up to timeout milliseconds. Any outcome other than
        /// a signalled OK result with no exception only logs and returns, leaving searchResult
        /// unchanged. The other ReadConfig* methods follow the same steps.
        /// </summary>
        private void ReadConfigPLC(String commandInfoDevice, UInt16 timeout, ref SearchControllerResult searchResult)
        {
            _controllerParams.OnReadConfigPLCHnd = OnReadConfigPLC;
            // The reset must come before the request; resetting after it could erase a signal from
            // a callback that had already arrived.
            _eventReadConfig.Reset();
            if (!(_controllerParams.ClientPLC.ReadConfig(Common.GetMaxPortionSize(_controllerParams))))
            {
                Common.LogError(String.Format("Ошибка чтения конфигурации PLC, {0}", commandInfoDevice));
                return;
            }
            // The UInt16 timeout is used as milliseconds, so the longest possible wait is 65535
            // ms, about 65 seconds.
            if (!(_eventReadConfig.WaitOne(timeout, false)))
            {
                Common.LogError(String.Format("Нет ответа на чтение конфигурации PLC, {0}", commandInfoDevice));
                return;
            }
            // A result counts as good only when the code is OK and no exception was reported.
            if ((_resultErrorCode != ErrorCode.OK) || (_resultException != null))
            {
                Common.LogWarning(String.Format("Ошибка чтения конфигурации PLC, {0}, ProcessError={1}, Exception={2}", commandInfoDevice,
                    ((Int32)_resultErrorCode), (_resultException == null ? "" : _resultException.Message)));
                return;
            }
            var searchItem = new ClientTK16L.Modules.PLC.PLCParams
            {
                Config = _resultConfigPLC
            };
            searchResult.Params.Add(searchItem);
            Common.Log(String.Format("Чтение конфигурации PLC - ОК, {0}", commandInfoDevice));
        }

        /// <summary>
        /// Uses the same request, wait and check sequence as ReadConfigPLC, for the Modbus client;
        /// on success the whole device array from the callback is stored as one ModbusParams item.
        /// </summary>
        private void ReadConfigModbus(string commandInfoDevice, UInt16 timeout, ref SearchControllerResult searchResult)
        {
            _controllerParams.OnReadConfigModbusHnd = OnReadConfigModbus;
            _eventReadConfig.Reset();
            if (!(_controllerParams.ClientModbus.ReadConfig(Common.GetMaxPortionSize(_controllerParams))))
            {
                Common.LogError(String.Format("Ошибка чтения конфигурации ModbusUniversal, {0}", commandInfoDevice));
                return;
            }
            if (!(_eventReadConfig.WaitOne(timeout, false)))
            {
                Common.LogError(String.Format("Нет ответа на чтение конфигурации ModbusUniversal, {0}", commandInfoDevice));
                return;
            }
            if ((_resultErrorCode != ErrorCode.OK) || (_resultException != null))
            {
                Common.LogWarning(String.Format("Ошибка чтения конфигурации ModbusUniversal, {0}, ProcessError={1}, Exception={2}", commandInfoDevice,
                    (Int32)_resultErrorCode, (_resultException == null ? "" : _resultException.Message)));
                return;
            }
            var searchItem = new ModbusParams
            {
                DevicesParams = _resultDevicesParamsModbus
            };
            searchResult.Params.Add(searchItem);
            Common.Log(String.Format("Чтение конфигурации ModbusUniversal - ОК, {0}", commandInfoDevice));
        }

        /// <summary>
        /// Uses the same sequence for the radio port client; the callback's device array becomes
        /// one RadioPortParams item.
        /// </summary>
        private void ReadConfigRP(string commandInfoDevice, UInt16 timeout, ref SearchControllerResult searchResult)
        {
            _controllerParams.OnReadConfigRPHnd = OnReadConfigRP;
            _eventReadConfig.Reset();
            if (!(_controllerParams.ClientRP.ReadConfig(Common.GetMaxPortionSize(_controllerParams))))
            {
                Common.LogError(String.Format("Ошибка чтения конфигурации РП, {0}", commandInfoDevice));
                return;
            }
            if (!(_eventReadConfig.WaitOne(timeout, false)))
            {
                Common.LogError(String.Format("Нет ответа на чтение конфигурации РП, {0}", commandInfoDevice));
                return;
            }
            if ((_resultErrorCode != ErrorCode.OK) || (_resultException != null))
            {
                Common.LogWarning(String.Format("Ошибка чтения конфигурации РП, {0}, ProcessError={1}, Exception={2}", commandInfoDevice,
                    (Int32)_resultErrorCode, (_resultException == null ? "" : _resultException.Message)));
                return;
            }
            var searchItem = new RadioPortParams
            {
                DevicesParams = _resultDevicesParamsRP
            };
            searchResult.Params.Add(searchItem);

            Common.Log(String.Format("Чтение конфигурации РП - ОК, {0}", commandInfoDevice));
        }

        /// <summary>
        /// Uses the same sequence for the TMDA client; the callback's device array becomes one
        /// TMDAParams item.
        /// </summary>
        private void ReadConfigTMDA(string commandInfoDevice, UInt16 timeout, ref SearchControllerResult searchResult)
        {
            _controllerParams.OnReadConfigTMDAHnd = OnReadConfigTMDA;
            _eventReadConfig.Reset();
            if (!(_controllerParams.ClientTMDA.ReadConfig(Common.GetMaxPortionSize(_controllerParams))))
            {
                Common.LogError(String.Format("Ошибка чтения конфигурации ТМДА, {0}", commandInfoDevice));
                return;
            }
            if (!(_eventReadConfig.WaitOne(timeout, false)))
            {
                Common.LogError(String.Format("Нет ответа на чтение конфигурации ТМДА, {0}", commandInfoDevice));
                return;
            }
            if ((_resultErrorCode != ErrorCode.OK) || (_resultException != null))
            {
                Common.LogWarning(String.Format("Ошибка чтения конфигурации ТМДА, {0}, ProcessError={1}, Exception={2}", commandInfoDevice,
                    (Int32)_resultErrorCode, (_resultException == null ? "" : _resultException.Message)));
                return;
            }
            var searchItem = new ClientTK16L.Modules.TMDA.TMDAParams
            {
                DevicesParams = _resultDevicesParamsTMDA
            };
            searchResult.Params.Add(searchItem);

            Common.Log(String.Format("Чтение конфигурации ТМДА - ОК, {0}", commandInfoDevice));
        }

        /// <summary>
        /// Uses the same sequence for the PIKA16 client; the callback's device array becomes one
        /// PIKA16Params item.
        /// </summary>
        private void ReadConfigPIKA16(string commandInfoDevice, UInt16 timeout, ref SearchControllerResult searchResult)
        {
            _controllerParams.OnReadConfigPIKA16Hnd = OnReadConfigPIKA16;
            _eventReadConfig.Reset();
            if (!(_controllerParams.ClientPIKA16.ReadConfig(Common.GetMaxPortionSize(_controllerParams))))
            {
                Common.LogError(String.Format("Ошибка чтения конфигурации ПИКА16, {0}", commandInfoDevice));
                return;
            }
            if (!(_eventReadConfig.WaitOne(timeout, false)))
            {
                Common.LogError(String.Format("Нет ответа на чтение конфигурации ПИКА16, {0}", commandInfoDevice));
                return;
            }
            if ((_resultErrorCode != ErrorCode.OK) || (_resultException != null))
            {
                Common.LogWarning(String.Format("Ошибка чтения конфигурации ПИКА16, {0}, ProcessError={1}, Exception={2}", commandInfoDevice,
                    (Int32)_resultErrorCode, (_resultException == null ? "" : _resultException.Message)));
                return;
            }
            var searchItem = new ClientTK16L.Modules.PIKA16.PIKA16Params
            {
                DevicesParams = _resultDevicesParamsPIKA16
            };
            searchResult.Params.Add(searchItem);

            Common.Log(String.Format("Чтение конфигурации ПИКА16 - ОК, {0}", commandInfoDevice));
        }

        /// <summary>
        /// Uses the same sequence for the UK client, whose callback delivers a single DeviceParams
        /// rather than an array.
        /// </summary>
        private void ReadConfigUK(String commandInfoDevice, UInt16 timeout, ref SearchControllerResult searchResult)
        {
            _controllerParams.OnReadConfigUKHnd = OnReadConfigUK;
            _eventReadConfig.Reset();
            if (!(_controllerParams.ClientUK.ReadConfig(Common.GetMaxPortionSize(_controllerParams))))
            {
                Common.LogError(String.Format("Ошибка чтения конфигурации УК, {0}", commandInfoDevice));
                return;
            }
            if (!(_eventReadConfig.WaitOne(timeout, false)))
            {
                Common.LogError(String.Format("Нет ответа на чтение конфигурации УК, {0}", commandInfoDevice));
                return;
            }
            if ((_resultErrorCode != ErrorCode.OK) || (_resultException != null))
            {
                Common.LogWarning(String.Format("Ошибка чтения конфигурации УК, {0}, ProcessError={1}, Exception={2}", commandInfoDevice,
                    (Int32)_resultErrorCode, (_resultException == null ? "" : _resultException.Message)));
                return;
            }
            var searchItem = new UKParams
            {
                DeviceParams = _resultDeviceParamsUK
            };
            searchResult.Params.Add(searchItem);

            Common.Log(String.Format("Чтение конфигурации УК - ОК, {0}", commandInfoDevice));
        }

        /// <summary>
        /// Calls GetModuleDescription with the OnReadInitHnd callback in place of a ReadConfig
        /// call, but waits and checks the result the same way.
        /// </summary>
        private void ReadConfigEnergy(String commandInfoDevice, UInt16 timeout, ref SearchControllerResult searchResult)
        {
            _controllerParams.OnReadInitHnd = OnReadInit;
            _eventReadConfig.Reset();
            if (!(_controllerParams.ClientEnergy.GetModuleDescription(Common.GetMaxPortionSize(_controllerParams))))
            {
                Common.LogError(String.Format("Ошибка чтения конфигурации энергетики, {0}", commandInfoDevice));
                return;
            }
            if (!(_eventReadConfig.WaitOne(timeout, false)))
            {
                Common.LogError(String.Format("Нет ответа на чтение конфигурации энергетики, {0}", commandInfoDevice));
                return;
            }
            if ((_resultErrorCode != ErrorCode.OK) || (_resultException != null))
            {
                Common.LogWarning(String.Format("Ошибка чтения конфигурации энергетики, {0}, ProcessError={1}, Exception={2}", commandInfoDevice,
                    (Int32)_resultErrorCode, (_resultException == null ? "" : _resultException.Message)));
                return;
            }
            var searchItem = new ClientTK16L.Modules.Energy.EnergyParams
            {
                InitEnergy = _resultEnergy
            };
            searchResult.Params.Add(searchItem);

            Common.Log(String.Format("Чтение конфигурации энергетики - ОК, {0}", commandInfoDevice));
        }

        /// <summary>
        /// Each callback stores its results before calling Set, so the waiting thread sees them
        /// once WaitOne returns true. This one takes its parameters as description, code,
        /// exception, unlike the exception-first order of the others.
        /// </summary>
        private void OnReadInit(ENERGY_STRUCTURE moduleDesc, ErrorCode processErr, TMy_Exception exc)
        {
            _resultEnergy = moduleDesc;
            _resultErrorCode = processErr;
            _resultException = exc;
            _eventReadConfig.Set();
        }

        /// <summary>
        /// Uses the same store-then-signal pattern; like every callback, it also overwrites the
        /// shared error code and exception.
        /// </summary>
        private void OnReadConfigUK(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.UK.DeviceParams deviceParams)
        {
            _resultException = exc;
            _resultErrorCode = errorCode;
            _resultDeviceParamsUK = deviceParams;
            _eventReadConfig.Set();
        }

        private void OnReadConfigTMDA(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.TMDA.DeviceParams[] devicesParams)
        {
            _resultException = exc;
            _resultErrorCode = errorCode;
            _resultDevicesParamsTMDA = devicesParams;
            _eventReadConfig.Set();
        }

        private void OnReadConfigPIKA16(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.PIKA16.DeviceParams[] devicesParams)
        {
            _resultException = exc;
            _resultErrorCode = errorCode;
            _resultDevicesParamsPIKA16 = devicesParams;
            _eventReadConfig.Set();
        }

        private void OnReadConfigRP(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.RadioPort.DeviceParams[] devicesParams)
        {
            _resultException = exc;
            _resultErrorCode = errorCode;
            _resultDevicesParamsRP = devicesParams;
            _eventReadConfig.Set();
        }

        private void OnReadConfigModbus(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams)
        {
            _resultException = exc;
            _resultErrorCode = errorCode;
            _resultDevicesParamsModbus = devicesParams;
            _eventReadConfig.Set();
        }

        private void OnReadConfigPLC(TMy_Exception exc, ErrorCode errorCode, PLC_DESC config)
        {
            _resultException = exc;
            _resultErrorCode = errorCode;
            _resultConfigPLC = config;
            _eventReadConfig.Set();
        }

        #endregion

        /// <summary>
        /// Logs the header with OK or Fail and, unless silent, shows a message box with an
        /// information or warning icon to match.
        /// </summary>
        private void ShowResult(String header, Boolean result, Boolean silent)
        {
            String text;

            if (result)
            {
                text = String.Format("{0} - OK", header);
                Common.Log(text);
                if (!(silent))
                {
                    MessageBox.Show(text, "Выполнение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                }
            }
            else
            {
                text = String.Format("{0} - Fail", header);
                Common.Log(text);
                if (!(silent))
                {
                    MessageBox.Show(text, "Выполнение", MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                }
            }
        }

        /// <summary>
        /// Polls the dialog's cancel flag; on cancel it closes the connection, records IsCancel and
        /// returns true. It returns false when no cancel was requested, letting callers continue
        /// their own error handling.
        /// </summary>
        private Boolean Cancel(IQuarerioProcessShow processShow)
        {
            if (processShow.IsCancel)
            {
                _controllerParams.Disconnect();
                IsCancel = true;
                Common.Log("Отмена операции");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches RunTask's signature so RunTask can be marshalled through Control.Invoke.
        /// </summary>
        private delegate void RunWorkHandler(Arguments arguments, DoWorkEventHandler doWork);

        /// <summary>
        /// Must run on the UI thread because it shows a modal dialog. When called from another
        /// thread, it re-invokes itself on Main.This and blocks until that call finishes.
        /// </summary>
        private void RunTask(Arguments arguments, DoWorkEventHandler doWork)
        {
            if (!Main.This.InvokeRequired)
            {
                using (var processShow = new FrmProcessSplash(arguments.Header))
                {
                    using (var worker = new BackgroundWorker())
                    {
                        // ProcessShow and IsCancel are set before RunWorkerAsync so the worker
                        // sees them from its first line.
                        arguments.ProcessShow = processShow;
                        IsCancel = false;
                        worker.DoWork += doWork;
                        worker.RunWorkerAsync(arguments);
                        // ShowDialog blocks here while the worker runs; the worker and the dialog
                        // are disposed only after the dialog closes.
                        processShow.ShowDialog();
                    }
                }
            }
            else
            {
                // вызов самого себя в контексте UI-потока
                var runWork = new RunWorkHandler(RunTask);
                Main.This.Invoke(runWork, new Object[] {arguments, doWork});
            }
        }

        private int StrIpToInt(string ipAddress)
        {
            IPAddress oIpAddress;
            if (IPAddress.TryParse(ipAddress, out oIpAddress) == false)
            {
                return 0;
            }
            else
            {
                byte[] bytes = oIpAddress.GetAddressBytes();
                Array.Reverse(bytes);
                return BitConverter.ToInt32(bytes, 0);
            }
        }

        /// <summary>
        /// Works as the inverse of StrIpToInt: 167772165 gives little-endian bytes 5,0,0,10, which
        /// reverse to 10,0,0,5, so the result is 10.0.0.5.
        /// </summary>
        private String IntIpToStr(int ipAddress)
        {
            byte[] bytes = BitConverter.GetBytes(ipAddress);
            Array.Reverse(bytes);
            var oIpAddress = new IPAddress(bytes);
            return oIpAddress.ToString();
        }
    }
}
