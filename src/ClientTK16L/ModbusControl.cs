/*
 * Reads and writes the ModbusUniversal settings of a TK16L controller. A read pulls the device
 * list from the controller into the configuration tree. A write sends the tree's devices back,
 * then sends every device command one by one, and finally stamps a new session ID. Each step
 * assigns a reply handler on _controller, sends a request, arms tmTimeout and waits; the reply
 * handler moves onto the UI thread, stops the timer, and either starts the next step or calls
 * Complete. A chain ends by calling Complete from a failing step, from the timeout tick or from
 * the last reply, which re-enables the buttons, detaches handlers and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RemoteAdmin.Client;

namespace ClientTK16L
{
    public partial class ModbusControl : UserControl
    {
        /// <summary>
        /// Replaced by Init with the caller's params object; OnReadConfig stores the read devices
        /// in it and GetDevicesParams uses it to find its tree item.
        /// </summary>
        ModbusParams _modbusParams = new ModbusParams();
        /// <summary>
        /// Resolved from the params in Init; the click handlers dereference it without a null
        /// check, so they rely on Init having run first.
        /// </summary>
        ControllerBase _controller = null;
        /// <summary>
        /// Optional; after a successful read or write its UpdateParams is called, and it is skipped
        /// when null.
        /// </summary>
        IUpdateParams _updateParams = null;
        /// <summary>
        /// Success text built in OnWriteConfig and carried across the add-command and session-ID
        /// steps; it is shown only when the session ID update succeeds.
        /// </summary>
        private String _messageComplete = String.Empty;

        /// <summary>
        /// Matches OnReadConfig so the handler can re-invoke itself on the UI thread; the three
        /// delegates below play the same role for their handlers.
        /// </summary>
        private delegate void OnReadConfigHandler(Quarerio.Public.Exceptions.TMy_Exception exc, 
            Quarerio.Public.ErrorCode errorCode,
            Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams);
        private delegate void OnWriteConfigHandler(Quarerio.Public.Exceptions.TMy_Exception exc, 
            Quarerio.Public.ErrorCode errorCode,
            Quarerio.DM.ModbusUniversal.InitResultCode[] initResult);
        private delegate void OnAddCommandHandler(Quarerio.Public.Exceptions.TMy_Exception exc, 
            Quarerio.Public.ErrorCode errorCode);
        private delegate void OnSessionIdUpdateHandler(Quarerio.Public.Exceptions.TMy_Exception exc, 
            Quarerio.Public.ErrorCode errorCode);
        /// <summary>
        /// Queued Modbus commands still waiting for a reply: AddCommand counts up as it queues,
        /// each successful OnAddCommand counts down, and reaching zero moves on to the session ID
        /// step.
        /// </summary>
        int _countCommand = 0;
        /// <summary>
        /// Форма
        /// </summary>
        FrmProcessSplash _frmProcessSplash = null;
        /// <summary>
        /// Отмена операции?
        /// </summary>
        Boolean _isCancel = false;

        /// <summary>
        /// Строка заголовка процесса
        /// </summary>
        String _headerProcess = String.Empty;
        /// <summary>
        /// The control shown by ShowData; Init binds it to the given params and their controller.
        /// While it waits for a reply a new one is made, so the reply reaches its own params.
        /// </summary>
        private static ModbusControl _modbusControl = null;


        /// <summary>
        /// Конструктор
        /// </summary>
        public ModbusControl()
        {
            // Builds the buttons, the image list and the timeout timer declared in the designer
            // part.
            InitializeComponent();
        }

        /// <summary>
        /// Вывести параметры ModbusUniversal
        /// </summary>
        public static void ShowData(Control ownerControl, ref ModbusParams modbusParams, IUpdateParams updateParams)
        {
            // Without a host or params nothing changes and the host keeps its current controls.
            if (ownerControl == null || modbusParams == null)
                return;

            // The panel replaces whatever the host showed before.
            ownerControl.Controls.Clear();
            if (_modbusControl == null || _modbusControl.tmTimeout.Enabled)
                _modbusControl = new ModbusControl();
            ownerControl.Controls.Add(_modbusControl);
            _modbusControl.Dock = DockStyle.Fill;
            // Rebinds the reused or new control to these params and their controller and refreshes
            // the buttons.
            _modbusControl.Init(ref modbusParams, updateParams);
        }

        /// <summary>
        /// Вывести данные модуля
        /// </summary>
        /// <param name="modbusParams">Настройки</param>
        public void ShowData(ref ModbusParams modbusParams, IUpdateParams updateParams)
        {
            // Same binding as the static ShowData, but on this instance, without touching the host
            // or the shared instance.
            Init(ref modbusParams, updateParams);
        }
        /// <summary>
        /// Считать
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            // Stays false on every early return or exception, so the finally block runs Complete;
            // it turns true only once the request is sent and the reply handler owns completion.
            Boolean isProcessed = false;
            try
            {
                Common.Log(String.Format("Чтение конфигурации ModbusUniversal, LineInfoTK16L={0}, AnswerTimeout={1}, MaxPortionSize={2}", _controller.LineInfoTK16L, _controller.AnswerTimeout, Common.GetMaxPortionSize(_controller)));

                // Both buttons stay off until Complete or SetState, so a second operation cannot
                // be started while one is pending.
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnWrite, false);

                // If connecting fails the method returns here, and the finally block still runs
                // Complete.
                if (!_controller.Connected) //Нет подключения
                    if (!_controller.Connect(true)) //Попытка установить подключение
                        return;

                // Used as the caption of the progress form and of the version message.
                _headerProcess = "Чтение конфигурации ModbusUniversal";

                //Версия протокола
                if (!Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"))
                {
                    // The message says the read is supported only from protocol 1.30; returning
                    // here ends the operation through Complete.
                    MessageBoxLink.Show(String.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже {1}. Обновите ПО контроллера.", _headerProcess, "1.30"), _headerProcess, "http://www.vendor.example/support/download/");
                    return;
                }

                //Получение настроек ModbusUniversal
                _controller.OnReadConfigModbusHnd = OnReadConfig;
                // The reply handler is assigned just before the request. Each OnProgress callback
                // also re-arms the timeout, so a long transfer does not expire while data still
                // arrives.
                if (!_controller.ClientModbus.ReadConfig(Common.GetMaxPortionSize(_controller), OnProgress)) //Ошибка чтения
                {
                    Common.LogError("Ошибка чтения конфигурации ModbusUniversal");
                    return;
                }
                // Passing true opens the progress form with its cancel button; the timer now
                // guards the wait for OnReadConfig.
                RestartTimeout(true);
                isProcessed = true;
            }
            catch (Exception ex)
            {
                // Exceptions are shown, not rethrown; completion follows in the finally block.
                Common.ShowException("Чтение конфигурации ModbusUniversal", ex);
            }
            finally
            {
                if (!isProcessed)
                    Complete();
            }
        }
        /// <summary>
        /// Запись
        /// </summary>
        private void btnWrite_Click(object sender, EventArgs e)
        {
            // Only OK continues; cancelling leaves the buttons as they are, since they have not
            // been disabled yet.
            if(MessageBox.Show("Сохранить конфигурацию ModbusUniversal в TK16L ?", "Сохранение",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;
            Boolean isProcessed = false;
            try
            {
                Common.Log(String.Format("Сохранение конфигурации ModbusUniversal, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnWrite, false);

                // What gets written is the device list collected from the configuration tree, not
                // _modbusParams.DevicesParams.
                Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams = GetDevicesParams();

                // If connecting fails the method returns, and the finally block only restores the
                // buttons through SetState, without the handler clean-up that Complete does.
                if (!_controller.Connected) //Нет подключения
                    if (!_controller.Connect(true)) //Попытка установить подключение
                        return;

                //Сохранение настроек ModbusUniversal
                _controller.OnWriteConfigModbusHnd = OnWriteConfig;
                // The handler is assigned before the request so that OnWriteConfig receives the
                // reply.
                if (!_controller.ClientModbus.WriteConfig(devicesParams)) //Ошибка сохранения
                {
                    Common.LogError("Ошибка сохранения конфигурации ModbusUniversal");
                    return;
                }
                // A write shows no progress form; only the timer watches for OnWriteConfig.
                RestartTimeout(false);
                isProcessed = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Сохранение конфигурации ModbusUniversal", ex);
                // Disconnects here because on this path the finally block only calls SetState.
                _controller.Disconnect();
            }
            finally
            {
                if (!isProcessed)
                    SetState(Config.Params.UserType);
            }
        }

        #region Поток
        /// <summary>
        /// Прогресс выполнения процесса
        /// </summary>
        private void OnProgress(Int32 readed, Int32 total)
        {
            //Сброс таймаута
            RestartTimeout(false);

            //Отобразить прогресс
            Int32 procent = (readed * 100) / total;
            // Example: readed 30 of total 120 gives 3000 / 120 = 25; ProgressProcent then clamps
            // the value to 0..100 before showing it.
            ProgressProcent(procent);
        }

        /// <summary>
        /// Отменить операцию
        /// </summary>
        private void OnCancel()
        {
            // The flag lets a reply that still arrives after cancel be logged and dropped by
            // OnReadConfig; RestartTimeout(true) clears it for the next read.
            _isCancel = true;
            // Also closes the progress form; with the timer stopped, no "no answer" message
            // follows.
            StopTimeout();
            if (_controller.ClientManager.Connected) //Подключен
                _controller.Disconnect();
        }

        /// <summary>
        /// Обработчик получения параметров Modbus
        /// </summary>
        private void OnReadConfig(Quarerio.Public.Exceptions.TMy_Exception exc, 
            Quarerio.Public.ErrorCode errorCode,
            Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams)
        {
            // Replies can come from a non-UI thread; Invoke re-runs the handler on the UI thread
            // and blocks the caller until it finishes, so the body below touches controls only
            // there.
            if (InvokeRequired)
            {
                OnReadConfigHandler d = OnReadConfig;
                Invoke(d, new object[]{ exc, errorCode, devicesParams });
                return;
            }
            try
            {
                Common.Log(String.Format("Завершение чтения конфигурации ModbusUniversal, Exception={0}, ErrorCode={1}, DevicesParams=({2}), IsCancel={3}", exc != null ? exc.Message : "", (Int32)errorCode, ListDeviceParamsToStr(devicesParams), _isCancel));

                // Stopped first so the timeout tick cannot also end this operation.
                StopTimeout();

                // A cancelled read still reaches Complete through the finally block.
                if (_isCancel) //Отмена операции
                {
                    Common.Log("Чтение конфигурации ModbusUniversal - OK, Отмена операции");
                    return;
                }
                if (exc != null) //Исключение
                {
                    Common.ShowException("Чтение конфигурации ModbusUniversal", exc);
                    return;
                }
                if (errorCode != Quarerio.Public.ErrorCode.OK) //Ошибка выполнения операции
                {
                    Common.LogError(String.Format("Ошибка чтения конфигурации ModbusUniversal, ErrorCode={0}", (Int32)errorCode));
                    Common.ShowError(String.Format("Ошибка чтения конфигурации ModbusUniversal.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                // Only an OK reply gets here; the received array becomes the params' device list.
                _modbusParams.DevicesParams = devicesParams;

                // Rebuilds the tree's device items; later writes read the tree, so they send these
                // devices.
                FillDevicesModbus(devicesParams, _controller);
                Common.SetChangeParams(false, _modbusParams, ItemType.Modbus);
                if (_updateParams != null)
                    _updateParams.UpdateParams();

                Config.SaveEnabled = true;
                Int32 countModbus = 0;
                // A null array counts as zero devices.
                if(devicesParams != null)
                    countModbus = devicesParams.Length;
                Common.ShowInfo(String.Format("Чтение конфигурации ModbusUniversal - OK.\r\nКол-во Modbus устройств={0}", countModbus));
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение конфигурации ModbusUniversal", ex);
            }
            finally
            {
                // Runs on every outcome, including cancel and errors, so buttons and handlers are
                // reset once per read reply.
                Complete();
            }
        }

        /// <summary>
        /// Обработчик сохранения параметров Modbus
        /// </summary>
        public void OnWriteConfig(Quarerio.Public.Exceptions.TMy_Exception exc, 
            Quarerio.Public.ErrorCode errorCode,
            Quarerio.DM.ModbusUniversal.InitResultCode[] initResult)
        {
            // Same UI-thread marshalling as OnReadConfig.
            if (InvokeRequired)
            {
                OnWriteConfigHandler d = OnWriteConfig;
                Invoke(d, new object[] { exc, errorCode, initResult });
                return;
            }
            // Stays false on failure so the finally block calls Complete; once AddCommand takes
            // over, AddCommand or a later step ends the operation.
            Boolean isProcessed = false;
            try
            {
                Common.Log(String.Format("Завершение записи конфигурации ModbusUniversal, Exception={0}, ErrorCode={1}, InitResult=({2})", exc != null ? exc.Message : "", (Int32)errorCode, ListInitResultToStr(initResult)));
                StopTimeout();

                if (exc != null) //Исключение
                {
                    Common.ShowException("Запись конфигурации ModbusUniversal", exc);
                    return;
                }
                if (errorCode != Quarerio.Public.ErrorCode.OK) //Ошибка выполнения операции
                {
                    Common.LogError(String.Format("Ошибка записи конфигурации ModbusUniversal, ErrorCode={0}", (Int32)errorCode));
                    Common.ShowError(String.Format("Ошибка записи конфигурации ModbusUniversal.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                // A single non-OK code fails the whole write; a null array skips this check and
                // counts as zero below.
                if (initResult != null)
                {
                    //Анализ результата выполнения
                    for (int i = 0; i < initResult.Length; i++)
                        if (initResult[i] != Quarerio.DM.ModbusUniversal.InitResultCode.OK)
                        {
                            Common.ShowError("Ошибка записи конфигурации ModbusUniversal.\r\nНекорректный результат инициализации.");
                            return;
                        }
                }
                // Reached only when every init code is OK.
                Common.SetChangeParams(false, _modbusParams, ItemType.Modbus);
                if (_updateParams != null)
                    _updateParams.UpdateParams();
                Int32 countModbus = 0;
                if (initResult != null)
                    countModbus = initResult.Length;
                // Stored by AddCommand and shown only after the session ID update succeeds.
                String messageComplete = String.Format("Запись конфигурации ModbusUniversal - OK.\r\nКол-во ModbusUniversal={0}", countModbus);
                Common.Log(messageComplete);

                //Добавление команд
                AddCommand(messageComplete);
                // Set even when AddCommand failed, because AddCommand has then already called
                // Complete itself.
                isProcessed = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Запись конфигурации ModbusUniversal", ex);
            }
            finally
            {
                if (!isProcessed)
                    Complete();
            }
        }
        #endregion



        #region Обработчики событий
        /// <summary>
        /// Добавление команд для COM и UDP
        /// для завершения операции записи конфигурации
        /// </summary>
        private void AddCommand(String messageComplete)
        {
            // Same pattern: when false, the finally block ends the write through Complete.
            Boolean isProcessed = false;
            try
            {
                Common.Log(String.Format("Добавление Modbus команд, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));

                // Kept in the field because the text is needed after several asynchronous replies.
                _messageComplete = messageComplete;
                // Reads the tree again, so the commands belong to the devices that were just
                // written.
                Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams = GetDevicesParams();

                _controller.OnAddCommandModbusHnd = OnAddCommand;
                // Reset before queuing so that a count left from an earlier write does not carry
                // over.
                _countCommand = 0;
                // Example: two devices with 3 and 1 commands queue 4 requests and leave
                // _countCommand at 4.
                for (int i = 0; i < Quarerio.Common.Shared.DataUtils.Length(devicesParams); i++)
                {
                    for(int j = 0; j < devicesParams[i].Commands.Count; j++)
                    {
                        //Добавление команды
                        if (!_controller.ClientModbus.AddCommand(devicesParams[i].DeviceID, Quarerio.DM.ModbusUniversal.Common.CommandParamsToCmndParams(devicesParams[i].Commands[j])))
                        {
                            // A refused command stops queuing; Complete in the finally block ends
                            // the write without the session ID step.
                            Common.LogError("Ошибка добавления Modbus команды");
                            return;
                        }
                        _countCommand++;
                    }
                }
                // With no commands, no OnAddCommand reply will come, so the session ID step starts
                // at once.
                if (_countCommand > 0)
                {
                    // Armed once for the first reply; each later reply re-arms it.
                    RestartTimeout(false);
                }
                else
                {
                    SessionIdUpdate(_messageComplete);
                }
                isProcessed = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Добавление Modbus команд", ex);
            }
            finally
            {
                if (!isProcessed)
                    Complete();
            }
        }

        /// <summary>
        /// Обработчик добавления команды для всех УС
        /// </summary>
        private void OnAddCommand(Quarerio.Public.Exceptions.TMy_Exception exc, 
            Quarerio.Public.ErrorCode errorCode)
        {
            // Same UI-thread marshalling as the other reply handlers.
            if (InvokeRequired)
            {
                OnAddCommandHandler d = OnAddCommand;
                Invoke(d, new object[] { exc, errorCode });
                return;
            }
           
            Boolean isProcessed = false;
            try
            {
                Common.Log(String.Format("Завершение добавления Modbus команды, Exception={0}, ErrorCode={1}", exc != null ? exc.Message : "", (Int32)errorCode));
                // Stopped for this reply; it is re-armed below if more replies are due.
                StopTimeout();

                if (exc != null) //Исключение
                {
                    Common.ShowException("Добавление Modbus команды", exc);
                    return;
                }
                if (errorCode != Quarerio.Public.ErrorCode.OK) //Ошибка выполнения операции
                {
                    Common.LogError(String.Format("Ошибка добавления Modbus команды, ErrorCode={0}", (Int32)errorCode));
                    Common.ShowError(String.Format("Ошибка добавления Modbus команды.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                
                // Counts one reply. An error above ends the chain through Complete, so no further
                // replies are counted.
                _countCommand--;
                Common.Log(String.Format("Добавление Modbus команды - OK, CountCommands={0}", _countCommand));

                //Завершение
                if(_countCommand > 0)
                {
                    // More replies are due. Example: with 4 queued, the third OK reply leaves 1
                    // and waiting continues; the fourth brings it to 0.
                    RestartTimeout(false);
                }
                else
                {
                    // Last reply received: start the final step with the stored success text.
                    SessionIdUpdate(_messageComplete);
                }
                isProcessed = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Добавление Modbus команды", ex);
            }
            finally
            {
                if(!isProcessed)
                    Complete();
            }
        }

        /// <summary>
        /// Обновление идентификатора сессии
        /// </summary>
        private void SessionIdUpdate(String messageComplete)
        {
            Boolean isProcessed = false;
            try
            {
                // The session ID is a fixed prefix plus the current local time, given as day,
                // month and two-digit year, then hours, minutes, seconds and milliseconds.
                String sessionID = String.Format("ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}", DateTime.Now);
                Common.Log(String.Format("Обновление идентификатора сессии, LineInfoTK16L={0}, AnswerTimeout={1}, SessionID={2}", _controller.LineInfoTK16L, _controller.AnswerTimeout, sessionID));

                _messageComplete = messageComplete;


                // The handler is assigned before the request so that OnSessionIdUpdate receives
                // the reply.
                _controller.OnUpdateSessionIDModbusHnd = OnSessionIdUpdate;
                // A refused request ends the write through Complete in the finally block.
                if (!_controller.ClientModbus.UpdateSessionID(sessionID))
                {
                    Common.LogError("Ошибка обновления идентификатора сессии");
                    return;
                }
                // Waits for OnSessionIdUpdate under the timeout.
                RestartTimeout(false);
                isProcessed = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Обновление идентификатора сессии", ex);
            }
            finally
            {
                if(!isProcessed)
                    Complete();
            }
        }

        /// <summary>
        /// Обработчик обновления идентификатора сессии
        /// </summary>
        private void OnSessionIdUpdate(Quarerio.Public.Exceptions.TMy_Exception exc, Quarerio.Public.ErrorCode errorCode)
        {
            if (InvokeRequired)
            {
                OnSessionIdUpdateHandler d = OnSessionIdUpdate;
                Invoke(d, new object[] {exc, errorCode });
                return;
            }

            try
            {
                Common.Log(String.Format("Завершение обновления идентификатора сессии, Exception={0}, ErrorCode={1}", exc != null ? exc.Message : "", (Int32)errorCode));
                // Stopped so the tick cannot fire after the last reply.
                StopTimeout();

                if (exc != null) //Исключение
                {
                    Common.ShowException("Обновление идентификатора сессии", exc);
                    return;
                }
                if (errorCode != Quarerio.Public.ErrorCode.OK) //Ошибка выполнения операции
                {
                    Common.LogError(String.Format("Ошибка обновления идентификатора сессии, ErrorCode={0}", (Int32)errorCode));
                    Common.ShowError(String.Format("Ошибка обновления идентификатора сессии.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                Common.Log("Обновление идентификатора сессии - OK");
                // The success text of the whole write appears only here, after every step has
                // succeeded.
                Common.ShowInfo(_messageComplete);
            }
            catch (Exception ex)
            {
                Common.ShowException("Обновление идентификатора сессии", ex);
            }
            finally
            {
                // Final step of the write chain: Complete runs on every outcome.
                Complete();
            }
        }
        /// <summary>
        /// Таймаут
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            // Stops the timer so the tick fires only once, and closes any progress form.
            StopTimeout();
            // With no controller there is nothing to clean up, so no message is shown and Complete
            // is not called.
            if (_controller == null)
                return;
            Common.ShowError("Нет ответа");
            // Abandons the pending step: buttons come back, handlers are detached and the
            // connection is closed.
            Complete();
        }
        #endregion

        #region Заполнение данных
        /// <summary>
        /// Вывести Modbus
        /// </summary>
        public static void FillDevicesModbus(Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams, ControllerBase controller)
        {
            // Null input leaves the tree unchanged.
            if (devicesParams == null || controller == null)
                return;

            //Поиск модуля в актуальной конфигурации
            Item itemModule = Common.GetChildItem(Config.Params.RootItem, controller);
            // Goes from the root to the controller's node, then to its Modbus child; if that child
            // is not found, nothing changes.
            itemModule = Common.GetChildItem(itemModule, ItemType.Modbus);
            if (itemModule == null)
                return;

            //Заполнение данных
            itemModule.Items.Clear();
            // The old device items were cleared first, so the tree holds exactly the array read,
            // in its order; an empty array leaves no device items.
            for (int i = 0; i < devicesParams.Length; i++)
            {
                DeviceModbusParams deviceModbusParams = new DeviceModbusParams();
                deviceModbusParams.DeviceParams = devicesParams[i];
                // Each device is wrapped in its own DeviceModbusParams item, which
                // GetDevicesParams later unwraps.
                Common.AddItem(itemModule, ItemType.DeviceModbus, deviceModbusParams);
            }

            //Обновить конфигурацию
            Main.This.ShowConfig();
        }
        #endregion

        #region Вспомогательные функции
        /// <summary>
        /// Вывод прогресса выполнения процесса
        /// </summary>
        private void ProgressProcent(Int32 procent)
        {
            // Clamps to the 0..100 range before display.
            if (procent < 0) procent = 0;
            if (procent > 100) procent = 100;
            // Only a read creates the form, so progress is shown only during a read.
            if (_frmProcessSplash != null)
                _frmProcessSplash.ShowInfo(_headerProcess, procent);
        }

        /// <summary>
        /// Перезапуск таймаута таймера
        /// </summary>
        private void RestartTimeout(Boolean startProgress)
        {
            // Disabling before enabling restarts the countdown; the interval is the controller's
            // answer timeout plus one second, so 3000 ms gives 4000 ms.
            tmTimeout.Enabled = false;
            tmTimeout.Interval = _controller.AnswerTimeout + 1000;
            tmTimeout.Enabled = true;
            // Only the read passes true; that call opens a new progress form whose cancel button
            // calls OnCancel.
            if (startProgress)
            {
                //Сброс, отмена не выбрана
                _isCancel = false;

                //Закрыть старую
                if (_frmProcessSplash != null)
                    _frmProcessSplash.Dispose();
                //Создание новой
                _frmProcessSplash = new FrmProcessSplash(String.Empty, OnCancel);
                // The form starts at 0% under the current process header.
                _frmProcessSplash.ShowInfo(_headerProcess, 0);
                // Shown with the main window as owner.
                _frmProcessSplash.Show(Main.This, false);
            }
        }

        /// <summary>
        /// Остановка таймаута таймера 
        /// </summary>
        private void StopTimeout()
        {
            // Disposing the form also closes it.
            tmTimeout.Enabled = false;

            if (_frmProcessSplash != null)
                _frmProcessSplash.Dispose();
            // Nulled so that ProgressProcent and later StopTimeout calls skip it.
            _frmProcessSplash = null;
        }

        /// <summary>
        /// Массив InitResult в строку
        /// </summary> 
        private String ListInitResultToStr(Quarerio.DM.ModbusUniversal.InitResultCode[] initResult)
        {
            // Null gives an empty string, while ListDeviceParamsToStr gives "[0]" for null.
            if (initResult == null)
                return String.Empty;
            // Example: two codes give "[2] InitResult=x; InitResult=y", with each code's text
            // taken from EnumToStr.
            String str = String.Format("[{0}] ", initResult.Length);
            for (int i = 0; i < initResult.Length; i++)
            {
                if (i > 0)
                    str += "; ";
                str += String.Format("InitResult={0}", Quarerio.Common.Shared.SettingsAttribute.EnumToStr(initResult[i]));
            }
            return str;
        }

        /// <summary>
        /// Получить настройки Modbus
        /// </summary>
        private Quarerio.DM.ModbusUniversal.DeviceParams[] GetDevicesParams()
        {
            List<Quarerio.DM.ModbusUniversal.DeviceParams> devicesParamsList = new List<Quarerio.DM.ModbusUniversal.DeviceParams>();

            //Поиск актуальной конфигурации
            Item itemModbus = Common.GetChildItem(Config.Params.RootItem, _modbusParams);
            // A missing tree item gives an empty array, not null, so callers can loop over the
            // result without a null check.
            if (itemModbus == null)
                return devicesParamsList.ToArray();

            //DeviceModbus
            for (int i = 0; i < itemModbus.Items.Count; i++)
            {
                Item item = itemModbus.Items[i];
                // Children of another type, or carrying another params class, are skipped.
                if (item.ItemType == ItemType.DeviceModbus && item.ItemParams is DeviceModbusParams)
                {
                    DeviceModbusParams deviceModbusParams = item.ItemParams as DeviceModbusParams;
                    devicesParamsList.Add(deviceModbusParams.DeviceParams);
                }
            }

            return devicesParamsList.ToArray();
        }
        
        /// <summary>
        /// Массив DevicesParams в строку
        /// </summary> 
        private String ListDeviceParamsToStr(Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams)
        {
            // A null array is logged as "[0]".
            if (devicesParams == null)
                return "[0]";
            // Output has the same shape as ListInitResultToStr: the count in brackets, then the
            // entries separated by "; ".
            String str = String.Format("[{0}] ", devicesParams.Length);
            for (int i = 0; i < devicesParams.Length; i++)
            {
                if (i > 0)
                    str += "; ";
                str += Quarerio.DM.ModbusUniversal.LogHelper.DeviceParamsToStr(devicesParams[i]);
            }
            return str;
        }

        /// <summary>
        /// Завершение операции 
        /// </summary>
        private void Complete()
        {
            // Buttons come back according to the current user type.
            SetState(Config.Params.UserType);
            if (_controller != null)
            {
                // Sets four handler properties on the controller to null, then disconnects if
                // still connected, so the next operation connects afresh.
                _controller.OnReadInitHnd = null;
                _controller.OnWriteInitHnd = null;
                _controller.OnAddCommandModbusHnd = null;
                _controller.OnUpdateSessionIDModbusHnd = null;
                if (_controller.ClientManager.Connected)
                    _controller.Disconnect();
            }
        }

        /// <summary>
        /// Установка состояния кнопок
        /// </summary>
        private void SetState(Quarerio.Common.Shared.UserType userType)
        {
            // Marshals onto the UI thread, like the reply handlers.
            if (InvokeRequired)
            {
                SetStateHandler d = SetState;
                Invoke(d, new object[] { userType });
                return;
            }

            // Reading is always allowed; writing only for Admin or Support users.
            btnRead.Enabled = true;
            btnWrite.Enabled = (userType == Quarerio.Common.Shared.UserType.Admin || userType == Quarerio.Common.Shared.UserType.Support);
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        private void Init(ref ModbusParams modbusParams, IUpdateParams updateParams)
        {
            // Stores the caller's object itself, so read results land in the params that were
            // shown.
            _modbusParams = modbusParams;
            _updateParams = updateParams;
            // The controller is looked up from the params.
            _controller = Common.GetController(_modbusParams);
            // Sets the buttons for the current user type.
            SetState(Config.Params.UserType);
        }
        #endregion

    }

    /// <summary> 
    /// Параметры Modbus
    /// </summary>
    [Serializable]
    [Quarerio.Common.Shared.ExcludeObfuscation]
    [Data()]
    public class ModbusParams : IParams
    {
        /// <summary> 
        /// Параметры Modbus устройств
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public Quarerio.DM.ModbusUniversal.DeviceParams[] DevicesParams;

        /// <summary> 
        /// Данные модуля (для серии 16L)
        /// </summary>
        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // Goes through a local because this cannot be passed by ref in a class; ShowData
            // receives the same object.
            ModbusParams modbusParams = this;
            ModbusControl.ShowData(ownerControl, ref modbusParams, updateParams);
        }

        /// <summary>
        /// Наименование
        /// </summary>
        public String Name
        {
            get
            {
                // A fixed name, also used as the tooltip.
                return "ModbusUniversal";
            }
        }

        /// <summary>
        /// Назначение
        /// </summary>
        public String Tooltip
        {
            get
            {
                return "ModbusUniversal";
            }
        }

        /// <summary>
        /// Данные
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public System.Data.DataTable Data
        {
            get 
            {
                // No table data: the getter returns null and the setter ignores the value.
                return null;
            }
            set
            {
            }
        }
        /// <summary>
        /// Параметры изменены?
        /// </summary>
        private Boolean _isParamsChange = false;

        /// <summary>
        /// Параметры изменены?
        /// </summary>
        public Boolean IsParamsChange
        {
            get
            {
                // Plain backing field, with no side effects on get or set.
                return _isParamsChange;
            }
            set
            {
                _isParamsChange = value;
            }
        }
    }
}
