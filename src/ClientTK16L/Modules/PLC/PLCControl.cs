/*
 * Hosts the PLC settings page: a property grid for tariff schedules plus Read and Write buttons
 * that talk to the controller asynchronously. A read sends a request, then OnReadConfig stores the
 * returned descriptor and rebuilds the device and meter tree through FillDevicesPLC. A write first
 * rebuilds the descriptor from that tree in GetConfig, sends it, and on success chains a
 * session-id update whose callback shows the final message. Each sent request arms tmTimeout, and
 * whichever path ends the operation (callback, send failure, cancel or timeout) calls Complete to
 * restore the buttons, detach callbacks and disconnect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ClientTK16L.PropertyGrid;
using Quarerio.Energy.PLC.IO;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using RemoteAdmin.Client;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.TkClient;
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.PLC
{
    public partial class PLCControl : UserControl
    {
        /// <summary>
        /// Signatures matching the controller callbacks, used only to re-invoke those callbacks on
        /// the UI thread when they arrive from another thread.
        /// </summary>
        private delegate void OnReadConfigHandler(TMy_Exception exc, ErrorCode errorCode, PLC_DESC config);
        private delegate void OnWriteConfigHandler(TMy_Exception exc, ErrorCode errorCode, InitResult[] initResult);
        private delegate void OnSessionIdUpdateHandler(TMy_Exception exc, ErrorCode errorCode);

        /// <summary>
        /// One shared instance: the static ShowData moves this same control between owners instead
        /// of creating a new page each time.
        /// </summary>
        private static readonly PLCControl _plcControl = new PLCControl();

        private PLCParams _plcParams = new PLCParams();
        private ControllerBase _controller = null;
        private IUpdateParams _updateParams;
        /// <summary>
        /// Progress window shown only while reading; StopTimeout disposes it and sets this back to
        /// null.
        /// </summary>
        private FrmProcessSplash _frmProcessSplash = null;
        /// <summary>
        /// Success text of a write, held until the session-id update finishes so OnSessionIdUpdate
        /// can show it.
        /// </summary>
        private string _messageComplete = string.Empty;

        /// <summary>
        /// Set by OnCancel so that a read result which still arrives afterwards is logged and
        /// dropped instead of applied.
        /// </summary>
        bool _isCancel = false;
        /// <summary>
        /// Editor object bound to the property grid; ParamsToEdit fills it from _plcParams and
        /// EditToParams copies it back.
        /// </summary>
        EditTariffList _editPLCParams = new EditTariffList();

        /// <summary>
        /// Title of the running operation, used for the progress window and the protocol-version
        /// message.
        /// </summary>
        private string _headerProcess = string.Empty;

        public PLCControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing happens if either owner or params is null; otherwise every existing child of the
        /// owner is removed before the shared control is docked into it.
        /// </summary>
        public static void ShowData(Control ownerControl, ref PLCParams plcParams, IUpdateParams updateParams)
        {
            if (ownerControl == null || plcParams == null)
            {
                return;
            }

            ownerControl.Controls.Clear();

            ownerControl.Controls.Add(_plcControl);
            _plcControl.Dock = DockStyle.Fill;
            _plcControl.Init(ref plcParams, updateParams);
        }

        public void ShowData(ref PLCParams plcParams, IUpdateParams updateParams)
        {
            Init(ref plcParams, updateParams);
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            // Stays false on every early return or exception, so the finally block calls Complete
            // and the buttons come back; once the request is sent, completion is left to
            // OnReadConfig or the timeout.
            bool isResOK = false;
            try
            {
                Common.Log(string.Format("Чтение конфигурации PLC, LineInfoTK16L={0}, AnswerTimeout={1}, MaxPortionSize={2}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout, Common.GetMaxPortionSize(_controller)));

                // Both buttons stay disabled until Complete runs, which prevents a second request
                // from overlapping the first.
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnWrite, false);

                if (!_controller.Connected)
                {
                    if (!_controller.Connect(true))
                    {
                        return;
                    }
                }

                _headerProcess = "Чтение конфигурации PLC";

                // Reading is refused below protocol version 1.30; the user is told to update the
                // controller software.
                if (!Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"))
                {
                    MessageBoxLink.Show(string.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже " +
                        "{1}. Обновите ПО контроллера.", _headerProcess, "1.30"), _headerProcess, "http://www.vendor.example/support/download/");
                    return;
                }

                // The handler is attached before the request is sent so that a quick reply is not
                // missed; Complete clears it again.
                _controller.OnReadConfigPLCHnd = new ControllerBase.OnReadConfigPLCHandler(OnReadConfig);

                if (!_controller.ClientPLC.ReadConfig(Common.GetMaxPortionSize(_controller), new GetModuleDescProgressDelegate(OnProgress)))
                {
                    Common.LogError("Ошибка чтения конфигурации PLC");
                    return;
                }

                // Passing true also opens the progress window with a cancel button.
                RestartTimeout(true);

                isResOK = true;
            }
            catch (Exception exc)
            {
                Common.ShowException("Чтение конфигурации PLC", exc);
            }
            finally
            {
                if (!isResOK)
                {
                    Complete();
                }
            }
        }

        private void btnWrite_Click(object sender, EventArgs e)
        {
            // Nothing is disabled or sent unless the user confirms with OK.
            if (MessageBox.Show("Сохранить конфигурацию PLC в TK16L ?", "Сохранение", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
            {
                return;
            }

            bool isResOK = false;

            try
            {
                Common.Log(string.Format("Сохранение конфигурации PLC, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnWrite, false);

                // Built before connecting, so the descriptor reflects the current device tree even
                // if connecting then fails.
                PLC_DESC config = GetConfig();

                if (!_controller.Connected)
                {
                    if (!_controller.Connect(true))
                    {
                        return;
                    }
                }

                _controller.OnWriteConfigPLCHnd = new ControllerBase.OnWriteConfigPLCHandler(OnWriteConfig);

                if (!_controller.ClientPLC.WriteConfig(config))
                {
                    Common.LogError("Ошибка сохранения конфигурации PLC");
                    return;
                }

                // No progress window for writing, only the answer timeout.
                RestartTimeout(false);

                isResOK = true;
            }
            catch (Exception exc)
            {
                Common.ShowException("Сохранение конфигурации PLC", exc);
                // Unlike the read path, an exception here also disconnects explicitly before
                // Complete runs.
                _controller.Disconnect();
            }
            finally
            {
                if (!isResOK)
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// Each progress report restarts the timeout, so the timer measures silence between
        /// portions rather than the whole transfer; for example 30 of 120 portions gives 25
        /// percent.
        /// </summary>
        private void OnProgress(int readed, int total)
        {
            if (InvokeRequired)
            {
                Invoke(new GetModuleDescProgressDelegate(OnProgress), new object[] { readed, total });
                return;
            }

            RestartTimeout(false);

            int procent = (readed * 100) / total;

            ProgressProcent(procent);
        }

        /// <summary>
        /// Called by the progress window's cancel action; it stops the timer, drops the connection
        /// and restores the buttons without waiting for the controller.
        /// </summary>
        private void OnCancel()
        {
            _isCancel = true;
            StopTimeout();

            if (_controller.ClientManager.Connected)
            {
                _controller.Disconnect();
            }

            Complete();
        }

        private void OnReadConfig(TMy_Exception exc, ErrorCode errorCode, PLC_DESC config)
        {
            if (InvokeRequired)
            {
                OnReadConfigHandler hnd = new OnReadConfigHandler(OnReadConfig);
                Invoke(hnd, new object[] { exc, errorCode, config });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение чтения конфигурации PLC, Exception={0}, ErrorCode={1}, Config=({2})",
                    (exc != null) ? exc.Message : "", (int)errorCode, Quarerio.Energy.PLC.DM.Common.ConfigToStr(config)));

                // Stopped first so the timer cannot fire a second Complete while the result is
                // being handled.
                StopTimeout();

                if (_isCancel)
                {
                    Common.Log("Чтение конфигурации PLC - OK, Отмена операции");
                    return;
                }

                if (exc != null)
                {
                    Common.ShowException("Чтение конфигурации PLC", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения конфигурации PLC, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка чтения конфигурации PLC.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // The new descriptor replaces the stored one before the tree is rebuilt from it.
                _plcParams.Config = config;

                FillDevicesPLC(config, _controller);

                // A freshly read configuration matches the device, so the changed flag is cleared.
                Common.SetChangeParams(false, _plcParams, ItemType.PLC);
                if (_updateParams != null)
                {
                    _updateParams.UpdateParams();
                }

                // Saving the local configuration is enabled because the tree now holds new data.
                Config.SaveEnabled = true;

                int devCount = 0;
                if (config != null && config.M225_LIST != null)
                {
                    devCount = config.M225_LIST.Count;
                }

                Common.ShowInfo(string.Format("Чтение конфигурации PLC - OK.\r\nКол-во концентраторов={0}", devCount));
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение конфигурации PLC", ex);
            }
            finally
            {
                // Always runs, so the read operation ends here whatever the outcome.
                Complete();
            }
        }

        private void OnWriteConfig(TMy_Exception exc, ErrorCode errorCode, InitResult[] initResult)
        {
            if (InvokeRequired)
            {
                OnWriteConfigHandler hnd = new OnWriteConfigHandler(OnWriteConfig);
                Invoke(hnd, new object[] { exc, errorCode, initResult });
                return;
            }

            // On success the operation is not finished yet: SessionIdUpdate takes over and its
            // callback calls Complete, so Complete runs here only on failure.
            bool isResOK = false;
            try
            {
                Common.Log(string.Format("Завершение записи конфигурации PLC, Exception={0}, ErrorCode={1}, InitResult=({2})",
                    (exc != null) ? exc.Message : "", (int)errorCode, InitResultListToStr(initResult)));

                StopTimeout();

                if (exc != null)
                {
                    Common.ShowException("Запись конфигурации PLC", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка записи конфигурации PLC, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка записи конфигурации PLC.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // A null array is accepted as success; any entry other than OK fails the whole
                // write.
                if (initResult != null)
                {
                    for(int i = 0; i < initResult.Length; i++)
                    {
                        if (initResult[i] != InitResult.OK)
                        {
                            Common.ShowError("Ошибка записи конфигурации PLC.\r\nНекорректный результат инициализации.");
                            return;
                        }
                    }
                }

                Common.SetChangeParams(false, _plcParams, ItemType.PLC);
                if (_updateParams != null)
                {
                    _updateParams.UpdateParams();
                }

                int devCount = 0;
                if (initResult != null)
                {
                    // The reported count is the number of initialization results, one per entry
                    // the controller returned.
                    devCount = initResult.Length;
                }

                string messageOK;
                messageOK = string.Format("Запись конфигурации PLC - OK.\r\nКол-во концентраторов={0}", devCount);
                Common.Log(messageOK);
                SessionIdUpdate(messageOK);
                isResOK = true;

            }
            catch (Exception ex)
            {
                Common.ShowException("Запись конфигурации PLC", ex);
            }
            finally
            {
                if (!isResOK)
                {
                    Complete();
                }
            }
        }

        private void SessionIdUpdate(string messageComplete)
        {
            bool isResOK = false;

            try
            {
                // The session id is built from a fixed prefix and the current local time to the
                // millisecond.
                string sessionID = string.Format("ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}", DateTime.Now);

                Common.Log(string.Format("Обновление идентификатора сессии, LineInfoTK16L={0}, AnswerTimeout={1}, SessionID={2}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout, sessionID));

                _messageComplete = messageComplete;

                // Replaces the write callback as the active step; if sending fails, the finally
                // block ends the operation.
                _controller.OnUpdateSessionIDPLCHnd = new ControllerBase.OnUpdateSessionIDPLCHandler(OnSessionIdUpdate);

                if (!_controller.ClientPLC.UpdateSessionID(sessionID))
                {
                    Common.LogError("Ошибка обновления идентификатора сессии");
                    return;
                }

                RestartTimeout(false);

                isResOK = true;
            }
            catch (Exception exc)
            {
                Common.ShowException("Обновление идентификатора сессии", exc);
            }
            finally
            {
                if (!isResOK)
                {
                    Complete();
                }
            }
        }

        private void OnSessionIdUpdate(TMy_Exception exc, ErrorCode errorCode)
        {
            if (InvokeRequired)
            {
                OnSessionIdUpdateHandler hnd = new OnSessionIdUpdateHandler(OnSessionIdUpdate);
                Invoke(hnd, new object[] { exc, errorCode });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение обновления идентификатора сессии, Exception={0}, ErrorCode={1}",
                    (exc != null) ? exc.Message : "", (int)errorCode));

                StopTimeout();

                if (exc != null)
                {
                    Common.ShowException("Обновление идентификатора сессии", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка обновления идентификатора сессии, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка обновления идентификатора сессии.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                Common.Log("Обновление идентификатора сессии - OK");

                // The stored write message is shown only after the session id has been updated
                // too.
                Common.ShowInfo(_messageComplete);
            }
            catch (Exception ex)
            {
                Common.ShowException("Обновление идентификатора сессии", ex);
            }
            finally
            {
                // Final step of the write chain, so Complete always runs here.
                Complete();
            }
        }

        /// <summary>
        /// Fires when no answer or progress arrived within AnswerTimeout plus one second; it
        /// reports no answer and ends the operation.
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            StopTimeout();
            if (_controller == null)
            {
                return;
            }
            
            Common.ShowError("Нет ответа");
            Complete();
        }

        private void propsDeviceParams_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only real value changes copy the editor back into the descriptor and mark the module
            // changed; the grid is refreshed in either case.
            if (Common.IsValueChanged(e))
            {
                EditToParams(_editPLCParams, ref _plcParams);
                SetChangeParams(true);
                Config.SaveEnabled = true;
            }
            
            propsDeviceParams.Refresh();
        }

        /// <summary>
        /// Rebuilds the PLC branch of the configuration tree from a descriptor: the controller's
        /// item, then its PLC child, is cleared and refilled with one item per M225_LIST device and
        /// child items for that device's meters.
        /// </summary>
        public static void FillDevicesPLC(PLC_DESC config, ControllerBase controller)
        {
            if (config == null || controller == null)
            {
                return;
            }

            Item item = Common.GetChildItem(Config.Params.RootItem, controller);
            item = Common.GetChildItem(item, ItemType.PLC);
            if (item == null)
            {
                return;
            }

            // Old devices are removed even when the new descriptor has no device list, leaving an
            // empty branch.
            item.Items.Clear();

            if (config.M225_LIST == null)
            {
                return;
            }

            for (int i = 0; i < config.M225_LIST.Count; i++)
            {
                DevicePLCParams devParams = new DevicePLCParams();
                devParams.DeviceParams = config.M225_LIST[i];
                Item devItem;
                // Meters are added only under a device whose item was created.
                if (Common.AddDevicePLC(item, devParams, false, out devItem))
                {
                    if (config.M225_LIST[i].MetersList != null)
                    {
                        for (int j = 0; j < config.M225_LIST[i].MetersList.Count; j++)
                        {
                            MeterPLCParams meterParams = new MeterPLCParams();
                            meterParams.DeviceParams = config.M225_LIST[i].MetersList[j];
                            Item meterItem;
                            Common.AddMeterPLC(devItem, meterParams, false, out meterItem);
                        }
                        // After the meters become tree items, the descriptor's own meter list is
                        // emptied; GetConfig refills it from the tree before a write.
                        devParams.DeviceParams.MetersList.Clear();
                    }
                }
            }

            Main.This.ShowConfig();
        }

        /// <summary>
        /// Clamps to 0..100 before updating the progress window; with no window open this does
        /// nothing.
        /// </summary>
        private void ProgressProcent(int procent)
        {
            if (procent < 0)
            {
                procent = 0;
            }

            if (procent > 100)
            {
                procent = 100;
            }

            if (_frmProcessSplash != null)
			{
                _frmProcessSplash.ShowInfo(_headerProcess, procent);
            }
        }

        private void RestartTimeout(bool startProgress)
        {
            tmTimeout.Enabled = false;
            // For example an AnswerTimeout of 5000 gives a 6000 ms interval; disabling first
            // restarts the countdown instead of keeping the old one.
            tmTimeout.Interval = _controller.AnswerTimeout + 1000;
            tmTimeout.Enabled = true;

            if (startProgress)
            {
                // A new read clears any earlier cancel flag.
                _isCancel = false;

                if (_frmProcessSplash != null)
                {
                    _frmProcessSplash.Dispose();
                }
                // Any earlier window is disposed first; the new one calls OnCancel when the user
                // cancels.
                _frmProcessSplash = new FrmProcessSplash(string.Empty, new FrmProcessSplash.CompleteHandler(OnCancel));
                _frmProcessSplash.ShowInfo(_headerProcess, 0);
                _frmProcessSplash.Show(Main.This, false);
            }
        }

        private void StopTimeout()
        {
            tmTimeout.Enabled = false;

            if (_frmProcessSplash != null)
            {
                _frmProcessSplash.Dispose();
            }
            _frmProcessSplash = null;
        }

        private void SetChangeParams(bool isChange)
        {
            Common.SetChangeParams(isChange, _plcParams, ItemType.PLC);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        private void ShowParamsPLC()
        {
            ParamsToEdit(_plcParams, ref _editPLCParams);

            // The static handler lets changes made inside collection editors reach the same
            // handler as direct grid edits.
            NotifyCollectionEditor.PropertyValueChanged = new PropertyValueChangedEventHandler(propsDeviceParams_PropertyValueChanged);
            propsDeviceParams.SelectedObject = _editPLCParams;
        }

        /// <summary>
        /// Fills the grid editor from the descriptor: the device count comes from the tree, the
        /// tariff list is cleared and rebuilt, and nothing more is added when the descriptor or its
        /// tariff lists are null.
        /// </summary>
        private void ParamsToEdit(PLCParams plcParams, ref EditTariffList editPLCParams)
        {
            if (editPLCParams == null || editPLCParams.TariffList == null)
            {
                return;
            }

            List<Item> devList = new List<Item>();
            Item item = Common.GetChildItem(Config.Params.RootItem, _plcParams);
            Common.GetChildItemList(item, ItemType.DevicePLC, devList);
            editPLCParams.CountDevices = devList.Count;

            editPLCParams.TariffList.Clear();

            if (plcParams == null || plcParams.Config == null)
            {
                return;
            }
            if (plcParams.Config.TARIFF_LIST == null)
            {
                return;
            }
            if (plcParams.Config.TARIFF_LIST.TariffsList == null)
            {
                return;
            }

            for (int i = 0; i < plcParams.Config.TARIFF_LIST.TariffsList.Count; i++)
            {
                EditTariffList.EditTariff editTariff = new EditTariffList.EditTariff()
                {
                    TatiffID = plcParams.Config.TARIFF_LIST.TariffsList[i].TariffID
                };
                
                if(plcParams.Config.TARIFF_LIST.TariffsList[i].TariffZonesList != null)
                {
                    for (int j = 0; j < plcParams.Config.TARIFF_LIST.TariffsList[i].TariffZonesList.Count; j++)
                    {
                        EditTariffList.EditTariffZone editTariffZone = new EditTariffList.EditTariffZone()
                        {
                            TariffNumber = (EditTariffList.TariffNumber)Enum.ToObject(typeof(EditTariffList.TariffNumber), plcParams.Config.TARIFF_LIST.TariffsList[i].TariffZonesList[j].TariffZoneNum) 
                        };

                        // The zone's 64-bit interval mask becomes a list of start/end half-hour
                        // periods.
                        TariffPeriodToEdit(plcParams.Config.TARIFF_LIST.TariffsList[i].TariffZonesList[j].TariffZoneIntervals, editTariffZone.TariffPeriodList);

                        editTariffZone.TariffMonths = plcParams.Config.TARIFF_LIST.TariffsList[i].TariffZonesList[j].TariffZoneMonthsSet;
                        editTariffZone.TariffMonthsPeriod = EditTariffList.TariffMonthsPeriod.Select;
                        // The months choice shows as All only when every defined month flag is
                        // set; any missing month leaves it as Select with the stored set.
                        ETariffMonths allMonths = (ETariffMonths)Common.GetAllEnumValues(typeof(ETariffMonths));
                        if ((editTariffZone.TariffMonths & allMonths) == allMonths)
                        {
                            editTariffZone.TariffMonthsPeriod = EditTariffList.TariffMonthsPeriod.All;
                        }

                        editTariffZone.TariffDaysOfWeek = plcParams.Config.TARIFF_LIST.TariffsList[i].TariffZonesList[j].TariffZoneDowSet;
                        // Same rule as for months: all day flags present shows All, otherwise
                        // Select.
                        ETariffDaysOfWeek allDaysOfWeek = (ETariffDaysOfWeek)Common.GetAllEnumValues(typeof(ETariffDaysOfWeek));
                        editTariffZone.TariffDaysOfWeekPeriod = EditTariffList.TariffDaysOfWeekPeriod.Select;
                        if ((editTariffZone.TariffDaysOfWeek & allDaysOfWeek) == allDaysOfWeek)
                        {
                            editTariffZone.TariffDaysOfWeekPeriod = EditTariffList.TariffDaysOfWeekPeriod.All;
                        }


                        editTariff.TariffZoneList.Add(editTariffZone);
                    }

                    
                }
                editPLCParams.TariffList.Add(editTariff);

            }
        }

        /// <summary>
        /// Reverse of ParamsToEdit: rebuilds the descriptor's tariffs from the editor; it does
        /// nothing if the descriptor has no tariff list, and the list is cleared before the editor
        /// is checked, so a null editor leaves no tariffs.
        /// </summary>
        private void EditToParams(EditTariffList editPLCParams, ref PLCParams plcParams)
        {
            if (plcParams == null)
            {
                return;
            }
            if (plcParams.Config == null)    
            {
                return;
            }
            if (plcParams.Config.TARIFF_LIST == null)
            {
                return;
            }
            if (plcParams.Config.TARIFF_LIST.TariffsList == null)
            {
                return;
            }

            plcParams.Config.TARIFF_LIST.TariffsList.Clear();

            if (editPLCParams == null || editPLCParams.TariffList == null)
            {
                return;
            }

            for (int i = 0; i < editPLCParams.TariffList.Count; i++)
            {
                TARIFF_DESC.TARIFF tariff = new TARIFF_DESC.TARIFF()
                {
                    TariffID = editPLCParams.TariffList[i].TatiffID
                };

                if (editPLCParams.TariffList[i].TariffZoneList != null)
                {
                    for (int j = 0; j < editPLCParams.TariffList[i].TariffZoneList.Count; j++)
                    {
                        TARIFF_DESC.TARIFF_ZONE tariffZone = new TARIFF_DESC.TARIFF_ZONE()
                        {
                            TariffZoneNum = (byte)editPLCParams.TariffList[i].TariffZoneList[j].TariffNumber
                        };

                        EditToTariffPeriod(editPLCParams.TariffList[i].TariffZoneList[j].TariffPeriodList, out tariffZone.TariffZoneIntervals);

                        tariffZone.TariffZoneMonthsSet = editPLCParams.TariffList[i].TariffZoneList[j].TariffMonths;
                        // Choosing All overrides whatever months were ticked with the full set of
                        // defined flags.
                        if (editPLCParams.TariffList[i].TariffZoneList[j].TariffMonthsPeriod == EditTariffList.TariffMonthsPeriod.All)
                        {
                            tariffZone.TariffZoneMonthsSet = (ETariffMonths)Common.GetAllEnumValues(typeof(ETariffMonths));
                        }

                        tariffZone.TariffZoneDowSet = editPLCParams.TariffList[i].TariffZoneList[j].TariffDaysOfWeek;
                        // Likewise, All for days of week stores every defined day flag.
                        if (editPLCParams.TariffList[i].TariffZoneList[j].TariffDaysOfWeekPeriod == EditTariffList.TariffDaysOfWeekPeriod.All)
                        {
                            tariffZone.TariffZoneDowSet = (ETariffDaysOfWeek)Common.GetAllEnumValues(typeof(ETariffDaysOfWeek));
                        }

                        tariff.TariffZonesList.Add(tariffZone);
                    }
                }
                plcParams.Config.TARIFF_LIST.TariffsList.Add(tariff);
            }
        }
        
        /// <summary>
        /// Turns each run of consecutive set bits into one period whose end is the half-hour after
        /// the run's last bit: with bits 2, 3 and 4 set the result is Start (HalfHour)2 and End
        /// (HalfHour)5.
        /// </summary>
        private void TariffPeriodToEdit(long tariffPeriod, List<EditTariffList.EditTariffPeriod> editTariffPeriodList)
        {
            if (editTariffPeriodList == null)
            {
                return;
            }

            editTariffPeriodList.Clear();

            int i = -1;
            while (i < 64)
            {
                i++;
                if ((tariffPeriod & (1L << i)) != 0)
                {
                    EditTariffList.EditTariffPeriod editTariffPeriod = new EditTariffList.EditTariffPeriod();

                    // A period starts only where both the bit's half-hour and the next one are
                    // defined values of HalfHour.
                    if(Enum.IsDefined(typeof(HalfHour), i) && Enum.IsDefined(typeof(HalfHour), (i+1)))
                    {
                        editTariffPeriod.StartPeriod = (HalfHour)i;
                        editTariffPeriod.EndPeriod = (HalfHour)(i + 1);
                        while (i < 64)
                        {
                            i++;
                            if ((tariffPeriod & (1L << i)) == 0)
                            {
                                break;
                            }

                            // The end moves forward only while the following half-hour is defined;
                            // the inner loop stops at the first clear bit.
                            if (Enum.IsDefined(typeof(HalfHour), (i + 1)))
                            {
                                editTariffPeriod.EndPeriod = (HalfHour)(i + 1);
                            }
                        }
                        editTariffPeriodList.Add(editTariffPeriod);
                    }
                }
            }

        }

        /// <summary>
        /// Sets one bit per half-hour covered by any period, bit index being the half-hour's value.
        /// Start 3 and End 6 set bits 3, 4 and 5 (those values being defined), so End is exclusive
        /// and matches TariffPeriodToEdit; overlapping periods simply set the same bits again.
        /// </summary>
        private void EditToTariffPeriod(List<EditTariffList.EditTariffPeriod> editTariffPeriodList, out long tariffPeriod)
        {
            tariffPeriod = 0;

            if (editTariffPeriodList == null)
            {
                return;
            }


            Array values = System.Enum.GetValues(typeof(HalfHour));
            if (values == null)
            {
                return;
            }

            for (int i = 0; i < editTariffPeriodList.Count; i++)
            {
                for (int j = 0; j < values.Length; j++)
                {
                    HalfHour halfHour = (HalfHour)values.GetValue(j);

                    bool isSet;
                    if (editTariffPeriodList[i].StartPeriod <= editTariffPeriodList[i].EndPeriod)
                    {
                        isSet = (halfHour >= editTariffPeriodList[i].StartPeriod) && (halfHour < editTariffPeriodList[i].EndPeriod);
                    }
                    else
                    {
                        isSet = (halfHour >= editTariffPeriodList[i].StartPeriod) || (halfHour < editTariffPeriodList[i].EndPeriod);
                    }

                    if (isSet)
                    {
                         tariffPeriod = tariffPeriod | (1L << (byte)halfHour);
                    }
                }
            }
        }

        /// <summary>
        /// Log text such as "[2] InitResult=OK; InitResult=…", or empty for a null array.
        /// </summary>
        private string InitResultListToStr(InitResult[] initResult)
        {
            if (initResult == null)
            {
                return string.Empty;
            }

            string str = string.Format("[{0}] ", initResult.Length);
            for (int i = 0; i < initResult.Length; i++)
            {
                if (i > 0)
                {
                    str = str + "; ";
                }
                str = str + string.Format("InitResult={0}", Quarerio.Common.Shared.SettingsAttribute.EnumToStr(initResult[i]));
            }
            return str;
        }

        /// <summary>
        /// Rebuilds M225_LIST from the current device items under this module and refills each
        /// device's meter list from its meter items; the same descriptor object is changed in place
        /// and returned, unchanged when it, its list or the tree item is missing.
        /// </summary>
        private PLC_DESC GetConfig()
        {
            PLC_DESC config = _plcParams.Config;

            if (config == null || config.M225_LIST == null)
            {
                return config;
            }

            Item item = Common.GetChildItem(Config.Params.RootItem, _plcParams);
            if (item == null)
            {
                return config;
            }

            config.M225_LIST.Clear();

            for (int i = 0; i < item.Items.Count; i++)
            {
                Item itemDevice = item.Items[i];
                if (itemDevice.ItemType == ItemType.DevicePLC && itemDevice.ItemParams is DevicePLCParams)
                {
                    DevicePLCParams devParams = itemDevice.ItemParams as DevicePLCParams;
                    devParams.DeviceParams.MetersList.Clear();
                    config.M225_LIST.Add(devParams.DeviceParams);

                    for (int j = 0; j < itemDevice.Items.Count; j++)
                    {
                        Item itemMeter = itemDevice.Items[j];
                        if (itemMeter.ItemType == ItemType.MeterPLC && itemMeter.ItemParams is MeterPLCParams)
                        {
                            MeterPLCParams meterParams = itemMeter.ItemParams as MeterPLCParams;
                            devParams.DeviceParams.MetersList.Add(meterParams.DeviceParams);
                        }
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Common end of every operation: restores the buttons, detaches all three controller
        /// callbacks so later replies are not handled, and disconnects if still connected.
        /// </summary>
        private void Complete()
        {
            SetState(Config.Params.UserType);

            if (_controller != null)
            {
                _controller.OnReadConfigPLCHnd = null;
                _controller.OnWriteConfigPLCHnd = null;
                _controller.OnUpdateSessionIDPLCHnd = null;

                if (_controller.ClientManager.Connected)
                {
                    _controller.Disconnect();
                }
            }
        }

        /// <summary>
        /// Marshals to the UI thread; Read is always enabled, Write only for Admin or Support
        /// users.
        /// </summary>
        private void SetState(UserType userType)
        {
            if (InvokeRequired)
            {
                SetStateHandler hnd = new SetStateHandler(SetState);
                Invoke(hnd, new object[] { userType });
                return;
            }

            btnRead.Enabled = true;
            btnWrite.Enabled = (userType == UserType.Admin || userType == UserType.Support);
        }

        /// <summary>
        /// Must run before any button click, since the handlers use _controller without a null
        /// check.
        /// </summary>
        private void Init(ref PLCParams plcParams, IUpdateParams updateParams)
        {
            _plcParams = plcParams;
            _updateParams = updateParams;

            _controller = Common.GetController(_plcParams);

            SetState(Config.Params.UserType);

            ShowParamsPLC();
        }
    }
}
