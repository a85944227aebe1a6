/*
 * Reads and writes the radio-port device configuration of a controller without blocking the UI.
 * The static ShowData docks one shared instance into an owner control, and Init binds it to a
 * RadioPortParams and its controller. Reading connects, checks the protocol version, registers
 * OnReadConfig, starts the request, and arms a timeout timer with a progress splash; the callback
 * stores the devices and rebuilds the config tree. Writing collects DeviceRP nodes from the tree
 * and sends them; OnWriteConfig then chains SessionIdUpdate, whose callback shows the saved
 * message. A callback, a cancel, a timeout tick or a failed start ends the operation by
 * re-enabling the buttons and disconnecting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Public;
using ConfigTK16L;
using Quarerio.DM.RadioPort;
using Quarerio.Public.Exceptions;
using Quarerio.Energy.TkClient;
using RemoteAdmin.Client;

namespace ClientTK16L
{
    public partial class RadioPortControl : UserControl
    {
        /// <summary>
        /// Single instance reused by the static ShowData, so its fields always belong to whichever
        /// params were shown last.
        /// </summary>
        private static readonly RadioPortControl _radioPortControl = new RadioPortControl();

        /// <summary>
        /// Null until Init runs; the button handlers and RestartTimeout dereference it without
        /// checks.
        /// </summary>
        private ControllerBase _controller;
        private RadioPortParams _radioPortParams = new RadioPortParams();
        private IUpdateParams _updateParams = null;
        private FrmProcessSplash _frmProcessSplash = null;
        /// <summary>
        /// Set by OnCancel and cleared when a read starts; OnReadConfig checks it so a reply after
        /// the user cancelled does not overwrite the tree.
        /// </summary>
        private bool _isCancel = false;
        /// <summary>
        /// Holds the write summary from OnWriteConfig until OnSessionIdUpdate shows it, so success
        /// is reported only after the session ID update also succeeds.
        /// </summary>
        private string _messageComplete = string.Empty;
        /// <summary>
        /// Splash caption; only the read path assigns it, so write progress reuses whatever the
        /// last read set.
        /// </summary>
        private string _headerProcess = string.Empty;

        /// <summary>
        /// Delegate types matching the controller callbacks, so each callback can re-invoke itself
        /// on the UI thread through Invoke.
        /// </summary>
        private delegate void OnReadConfigHandler(TMy_Exception exc, ErrorCode errorCode, DeviceParams[] devicesParams);
        private delegate void OnWriteConfigHandler(TMy_Exception exc, ErrorCode errorCode, InitResult[] initResult);
        private delegate void OnSessionIdUpdateHandler(TMy_Exception exc, ErrorCode errorCode);

        public RadioPortControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns silently if the owner or params are null; otherwise replaces the owner's
        /// children with the shared control filling it, then rebinds it via Init.
        /// </summary>
        public static void ShowData(Control ownerControl, ref RadioPortParams radioPortParams, IUpdateParams updateParams)
        {
            if (ownerControl == null || radioPortParams == null)
                return;

            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_radioPortControl);
            _radioPortControl.Dock = DockStyle.Fill;
            _radioPortControl.Init(ref radioPortParams, updateParams);
        }

        #region events

        /// <summary>
        /// Rebinds without reparenting, for a caller that already hosts this control.
        /// </summary>
        public void ShowData(ref RadioPortParams radioPortParams, IUpdateParams updateParams)
        {
            Init(ref radioPortParams, updateParams);
        }

        /// <summary>
        /// isComplete turns true only once the request is sent and the timer is armed; every
        /// earlier return or exception leaves it false, so finally runs Complete to restore the
        /// buttons and drop the connection.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            bool isComplete = false;
            try
            {
                Common.Log(string.Format("Чтение конфигурации РП, LineInfoTK16L={0}, AnswerTimeout={1}, MaxPortionSize={2}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout, Common.GetMaxPortionSize(_controller)));
                // Buttons are disabled before connecting so a second click cannot start an
                // overlapping request while this one is pending.
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnWrite, false);

                if (!_controller.Connected && !_controller.Connect(true))
                    return;

                _headerProcess = "Чтение конфигурации РП";

                // The version check runs after connecting because ProtocolVersion comes from the
                // connected controller; an older version ends the read before any handler is
                // registered.
                if (!Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"))
                {
                    MessageBoxLink.Show(string.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже {1}. Обновите ПО контроллера.",
                        _headerProcess, "1.30"), _headerProcess, "http://www.vendor.example/support/download/");
                    return;
                }

                // The handler is assigned before ReadConfig starts so a reply that arrives at once
                // still reaches OnReadConfig.
                _controller.OnReadConfigRPHnd = new ControllerBase.OnReadConfigRPHandler(OnReadConfig);
                if (!_controller.ClientRP.ReadConfig(Common.GetMaxPortionSize(_controller), new GetModuleDescProgressDelegate(OnProgress)))
                {
                    Common.LogError("Ошибка чтения конфигурации РП");
                    return;
                }

                // Passing true also resets the cancel flag and opens a fresh progress splash for
                // this read.
                RestartTimeout(true);
                isComplete = true;
            }
            catch (Exception exc)
            {
                Common.ShowException("Чтение конфигурации РП", exc);
            }
            finally
            {
                if (!isComplete)
                    Complete();
            }
        }

        /// <summary>
        /// Asks for confirmation first; the device list is gathered from the tree before
        /// connecting, so a failed connect leaves the tree untouched.
        /// </summary>
        private void btnWrite_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Сохранить конфигурацию РП в TK16L ?", "Сохранение", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            bool isComplete = false;
            try
            {
                Common.Log(string.Format("Сохранение конфигурации РП, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout));
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnWrite, false);

                DeviceParams[] devicesParams = GetDevicesParams();
                if (!_controller.Connected && !_controller.Connect(true))
                    return;

                _controller.OnWriteConfigRPHnd = new ControllerBase.OnWriteConfigRPHandler(OnWriteConfig);
                if (!_controller.ClientRP.WriteConfig(devicesParams))
                {
                    Common.LogError("Ошибка сохранения конфигурации РП");
                    return;
                }

                // Passing false arms the timer without opening a splash, so a write shows no
                // progress window.
                RestartTimeout(false);
                isComplete = true;
            }
            catch (Exception exc)
            {
                Common.ShowException("Сохранение конфигурации РП", exc);
                // Only the write path disconnects here; finally then just re-enables the buttons
                // through SetState.
                _controller.Disconnect();
            }
            finally
            {
                if (!isComplete)
                    SetState(Config.Params.UserType);
            }
        }

        /// <summary>
        /// Each progress report restarts the timer, so the timeout measures silence between
        /// portions, not the whole read. Example: readed=30, total=120 gives 3000/120 = 25 percent;
        /// multiplying before dividing keeps integer division from truncating to 0.
        /// </summary>
        private void OnProgress(int readed, int total)
        {
            if (InvokeRequired)
            {
                Invoke(new GetModuleDescProgressDelegate(OnProgress), new object[] { readed, total });
                return;
            }

            RestartTimeout(false);
            int procent = readed * 100 / total;
            ProgressProcent(procent);
        }

        /// <summary>
        /// Handed to the splash as its cancel handler: marks the operation cancelled, closes the
        /// splash, disconnects and restores the buttons.
        /// </summary>
        private void OnCancel()
        {
            _isCancel = true;
            StopTimeout();
            if (_controller.ClientManager.Connected)
                _controller.Disconnect();

            Complete();
        }

        /// <summary>
        /// Marshals to the UI thread, then logs, stops the timer, and keeps the result only if the
        /// read was not cancelled and neither an exception nor a non-OK code was reported; finally
        /// always runs Complete.
        /// </summary>
        private void OnReadConfig(TMy_Exception exc, ErrorCode errorCode, DeviceParams[] devicesParams)
        {
            if (InvokeRequired)
            {
                OnReadConfigHandler handler = new OnReadConfigHandler(OnReadConfig);
                Invoke(handler, new object[] { exc, errorCode, devicesParams });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение чтения конфигурации РП, Exception={0}, ErrorCode={1}, DevicesParams=({2})",
                    (exc == null) ? string.Empty : exc.Message, (int)errorCode, ListDeviceParamsToStr(devicesParams)));
                StopTimeout();

                // A cancelled read still reaches finally, so Complete runs a second time after
                // OnCancel already ran it.
                if (_isCancel)
                {
                    Common.Log("Чтение конфигурации РП - OK, Отмена операции");
                    return;
                }

                if (exc != null)
                {
                    Common.ShowException("Чтение конфигурации РП", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения конфигурации РП, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка чтения конфигурации РП.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // On success the devices replace both the params' array and the tree children, the
                // node is marked unchanged, the listener refreshes, and saving is enabled.
                _radioPortParams.DevicesParams = devicesParams;
                FillDevicesRP(devicesParams, _controller);

                Common.SetChangeParams(false, _radioPortParams, ItemType.RadioPort);
                if (_updateParams != null)
                    _updateParams.UpdateParams();
                Config.SaveEnabled = true;

                // A null array is reported as zero devices rather than failing.
                int count = 0;
                if (devicesParams != null)
                    count = devicesParams.Length;

                Common.ShowInfo(string.Format("Чтение конфигурации РП - OK.\r\nКол-во РП={0}", count));
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение конфигурации РП", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// Marshals to the UI thread, then rejects the write on an exception, a non-OK code or any
        /// InitResult other than OK. On success it sets isComplete before chaining to
        /// SessionIdUpdate, which then owns completion, so finally does not disconnect mid-chain.
        /// </summary>
        public void OnWriteConfig(TMy_Exception exc, ErrorCode errorCode, InitResult[] initResult)
        {
            if (InvokeRequired)
            {
                OnWriteConfigHandler handler = new OnWriteConfigHandler(OnWriteConfig);
                Invoke(handler, new object[] { exc, errorCode, initResult });
                return;
            }

            bool isComplete = false;
            try
            {
                Common.Log(string.Format("Завершение записи конфигурации РП, Exception={0}, ErrorCode={1}, InitResult=({2})",
                    (exc == null) ? string.Empty : exc.Message, (int)errorCode, ListInitResultToStr(initResult)));
                StopTimeout();

                if (exc != null)
                {
                    Common.ShowException("Запись конфигурации РП", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка записи конфигурации РП, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка записи конфигурации РП.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // A null result array skips this check and counts as zero devices below.
                if (initResult != null)
                    for (int i = 0; i < initResult.Length; i++)
                        if (initResult[i] != InitResult.OK)
                        {
                            Common.ShowError("Ошибка записи конфигурации РП.\r\nНекорректный результат инициализации.");
                            return;
                        }

                Common.SetChangeParams(false, _radioPortParams, ItemType.RadioPort);
                if (_updateParams != null)
                    _updateParams.UpdateParams();

                isComplete = true;
                int count = 0;
                if (initResult != null)
                    count = initResult.Length;
                string messageComplete = string.Format("Запись конфигурации РП - OK.\r\nКол-во РП={0}", count);
                Common.Log(messageComplete);

                SessionIdUpdate(messageComplete);
            }
            catch (Exception ex)
            {
                Common.ShowException("Запись конфигурации РП", ex);
            }
            finally
            {
                if (!isComplete)
                    Complete();
            }
        }

        /// <summary>
        /// Sends a session ID made of a fixed prefix and the local time to milliseconds. On a send
        /// failure or exception it completes here; otherwise it waits for OnSessionIdUpdate with
        /// the timer restarted and no splash.
        /// </summary>
        private void SessionIdUpdate(string messageComplete)
        {
            bool isComplete = false;
            try
            {
                string sessionID = string.Format("ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}", DateTime.Now);
                Common.Log(string.Format("Обновление идентификатора сессии, LineInfoTK16L={0}, AnswerTimeout={1}, SessionID={2}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout, sessionID));
                _messageComplete = messageComplete;

                _controller.OnUpdateSessionIDRPHnd = new ControllerBase.OnUpdateSessionIDRPHandler(OnSessionIdUpdate);
                if (!_controller.ClientRP.UpdateSessionID(sessionID))
                {
                    Common.LogError("Ошибка обновления идентификатора сессии");
                    return;
                }

                RestartTimeout(false);
                isComplete = true;
            }
            catch (Exception exc)
            {
                Common.ShowException("Обновление идентификатора сессии", exc);
            }
            finally
            {
                if (!isComplete)
                    Complete();
            }
        }

        /// <summary>
        /// Last step of a write: marshals to the UI thread, stops the timer, shows the stored
        /// summary only on success, and always completes in finally.
        /// </summary>
        private void OnSessionIdUpdate(TMy_Exception exc, ErrorCode errorCode)
        {
            if (InvokeRequired)
            {
                OnSessionIdUpdateHandler handler = new OnSessionIdUpdateHandler(OnSessionIdUpdate);
                Invoke(handler, new object[] { exc, errorCode });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение обновления идентификатора сессии, Exception={0}, ErrorCode={1}",
                    (exc == null) ? string.Empty : exc.Message, (int)errorCode));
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
                Common.ShowInfo(_messageComplete);
            }
            catch (Exception ex)
            {
                Common.ShowException("Обновление идентификатора сессии", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// Fires when no reply or progress arrives within the interval; it stops itself first so it
        /// cannot fire twice, and stays silent if the control was never bound.
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            StopTimeout();
            if (_controller == null)
                return;

            Common.ShowError("Нет ответа");

            Complete();
        }
        #endregion

        /// <summary>
        /// Static so other code can rebuild the tree: finds this controller's node under the root,
        /// then its RadioPort child, replaces all children with one DeviceRP item per entry in
        /// array order, and refreshes the main config view. Null input or a missing node changes
        /// nothing.
        /// </summary>
        public static void FillDevicesRP(DeviceParams[] devicesParams, ControllerBase controller)
        {
            if (devicesParams == null || controller == null)
                return;

            Item item = Common.GetChildItem(Config.Params.RootItem, controller);
            item = Common.GetChildItem(item, ItemType.RadioPort);
            if (item == null)
                return;

            item.Items.Clear();
            for (int i = 0; i < devicesParams.Length; i++)
            {
                DeviceRPParams deviceRPParams = new DeviceRPParams();
                deviceRPParams.DeviceParams = devicesParams[i];
                Common.AddItem(item, ItemType.DeviceRP, deviceRPParams);
            }
            Main.This.ShowConfig();
        }

        #region utils

        /// <summary>
        /// Clamps to 0..100 and does nothing when no splash is open, so progress during a write,
        /// which opens no splash, is not shown.
        /// </summary>
        private void ProgressProcent(int procent)
        {
            if (procent < 0)
                procent = 0;
            if (procent > 100)
                procent = 100;

            if (_frmProcessSplash != null)
                _frmProcessSplash.ShowInfo(_headerProcess, procent);
        }

        /// <summary>
        /// Interval is AnswerTimeout plus 1000 ms, e.g. 5000 gives 6000. Disabling before enabling
        /// restarts the countdown from zero instead of keeping the elapsed time.
        /// </summary>
        private void RestartTimeout(bool startProgress)
        {
            tmTimeout.Enabled = false;
            tmTimeout.Interval = _controller.AnswerTimeout + 1000;
            tmTimeout.Enabled = true;

            if (startProgress)
            {
                // Any earlier splash is disposed before a new one is opened, so only one progress
                // window exists; it is shown modeless, owned by the main form, at 0 percent.
                _isCancel = false;
                if (_frmProcessSplash != null)
                    _frmProcessSplash.Dispose();

                _frmProcessSplash = new FrmProcessSplash(string.Empty, new FrmProcessSplash.CompleteHandler(OnCancel));
                _frmProcessSplash.ShowInfo(_headerProcess, 0);
                _frmProcessSplash.Show(Main.This, false);
            }
        }

        /// <summary>
        /// Setting the field to null after Dispose keeps ProgressProcent and later disposals away
        /// from the closed form.
        /// </summary>
        private void StopTimeout()
        {
            tmTimeout.Enabled = false;
            if (_frmProcessSplash != null)
                _frmProcessSplash.Dispose();
            _frmProcessSplash = null;
        }

        /// <summary>
        /// Log text such as "[2] InitResult=A; InitResult=B"; null yields an empty string, unlike
        /// the "[0]" of ListDeviceParamsToStr.
        /// </summary>
        private string ListInitResultToStr(InitResult[] initResult)
        {
            if (initResult == null)
                return string.Empty;

            string str = string.Format("[{0}] ", initResult.Length);
            for (int i = 0; i < initResult.Length; i++)
            {
                if (i > 0)
                    str += "; ";
                str += string.Format("InitResult={0}", SettingsAttribute.EnumToStr(initResult[i]));
            }
            return str;
        }

        /// <summary>
        /// Collects DeviceParams from the DeviceRP children of this params' tree node, in tree
        /// order, skipping children without DeviceRPParams; returns an empty array if the node is
        /// not found.
        /// </summary>
        private DeviceParams[] GetDevicesParams()
        {
            List<DeviceParams> list = new List<DeviceParams>();
            Item item = Common.GetChildItem(Config.Params.RootItem, _radioPortParams);
            if (item == null)
                return list.ToArray();

            for (int i = 0; i < item.Items.Count; i++)
            {
                Item childItem = item.Items[i];
                if (childItem.ItemType == ItemType.DeviceRP && (childItem.ItemParams as DeviceRPParams) != null)
                {
                    DeviceRPParams deviceRPParams = childItem.ItemParams as DeviceRPParams;
                    list.Add(deviceRPParams.DeviceParams);
                }
            }

            return list.ToArray();
        }

        private string ListDeviceParamsToStr(DeviceParams[] devicesParams)
        {
            if (devicesParams == null)
                return "[0]";

            string str = string.Format("[{0}] ", devicesParams.Length);
            for (int i = 0; i < devicesParams.Length; i++)
            {
                if (i > 0)
                    str += "; ";
                str += Quarerio.DM.RadioPort.Common.DeviceParamsToStr(devicesParams[i]);
            }
            return str;
        }

        /// <summary>
        /// Restores the buttons for the current user type, clears the controller's callback
        /// handlers, and disconnects only if still connected, so repeated calls are harmless.
        /// </summary>
        private void Complete()
        {
            SetState(Config.Params.UserType);
            if (_controller != null)
            {
                _controller.OnReadInitHnd = null;
                _controller.OnWriteInitHnd = null;
                _controller.OnUpdateSessionIDRPHnd = null;
                if (_controller.ClientManager.Connected)
                    _controller.Disconnect();
            }
        }

        /// <summary>
        /// Marshals to the UI thread because it is reached from controller callbacks; reading is
        /// always allowed, writing only for Admin or Support users.
        /// </summary>
        private void SetState(UserType userType)
        {
            if (this.InvokeRequired)
            {
                SetStateHandler handler = new SetStateHandler(SetState);
                Invoke(handler, new object[] { userType });
                return;
            }
            btnRead.Enabled = true;

            btnWrite.Enabled = (userType == UserType.Admin || userType == UserType.Support);
        }

        /// <summary>
        /// Rebinds the shared instance to the given params and the controller looked up from them,
        /// then sets the buttons for the current user.
        /// </summary>
        private void Init(ref RadioPortParams radioPortParams, IUpdateParams updateParams)
        {
            _radioPortParams = radioPortParams;
            _updateParams = updateParams;
            _controller = Common.GetController(_radioPortParams);

            SetState(Config.Params.UserType);
        }
 
        #endregion
    }
}
